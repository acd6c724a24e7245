using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.Utility;

/// <summary>
/// Spawns one debris piece each time the inherited timer fires, alternating between a large bright
/// piece in front and a small dark piece behind.
/// </summary>
public class StartScreenDebrisSpawner : TimedBehaviour
{
	[SerializeField]
	List<GameObject> spawnableDebris = null;

	[SerializeField]
	Color lightColor = Color.white;

	[SerializeField]
	Color darkColor = Color.gray;

	int lastIndex = 0;

	bool behindInn = false;

	void Start()
	{
		// Seeds the last index randomly so the first back piece avoids a random choice rather than
		// always index 0.
		lastIndex = Random.Range( 0, spawnableDebris.Count );
	}

	protected override void OnTimerReached()
	{
		SpawnDebris();
	}

	void SpawnDebris()
	{
		behindInn = !behindInn;

		int index = lastIndex;
		if ( behindInn )
		{
			// Only back pieces reroll to avoid repeating the previous back piece; front pieces
			// reuse that same index. With a single entry in the list that entry is reused.
			while ( index == lastIndex && spawnableDebris.Count > 1 )
				index = Random.Range( 0, spawnableDebris.Count );

			lastIndex = index;
		}

		GameObject debris = Instantiate( spawnableDebris[index] );

		debris.SetActive( true );

		// Back pieces enter from the right at x=12 moving left, front pieces from x=-12 moving
		// right, so the two layers cross.
		debris.transform.position = new Vector2( behindInn ? 12 : -12, CustomRandom.RandomBetween( -2.5f, 3.5f ) );

		// set up movement
		AutoMoveAndRotate move = debris.GetComponent<AutoMoveAndRotate>();
		move.moveUnitsPerSecond.value = new Vector2( CustomRandom.RandomBetween( 6f, 10f ) * ( behindInn ? -1 : 1 ), CustomRandom.RandomBetween( -1, 1.5f ) );
		move.rotateDegreesPerSecond.value = new Vector3( 0, 0, CustomRandom.RandomBetween( 100f, 200f ) * ( CustomRandom.Bool() ? -1 : 1 ) );

		// set up appearance
		foreach ( SpriteRenderer renderer in debris.GetComponentsInChildren<SpriteRenderer>() )
		{
			renderer.color = behindInn ? darkColor : lightColor;
			// Back pieces go on the Character sorting layer so they draw behind the inn rather
			// than in front.
			renderer.sortingLayerName = behindInn ? "Character" : "Default";
		}

		if ( behindInn )
			debris.transform.localScale = Vector2.one * 0.4f;

		// Destroyed after 5 seconds; at the slowest 6 units per second that covers 30 units, past
		// the far edge from either spawn point.
		Destroy( debris, 5 );
	}
}
