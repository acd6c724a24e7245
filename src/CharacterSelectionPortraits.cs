using UnityEngine;

/// <summary>
/// The HUD row of character portraits: the selected character's portrait grows to full colour
/// while the others shrink and dim. The portraits ease toward that look while this is enabled.
/// </summary>
public class CharacterSelectionPortraits : MonoBehaviour
{
	public static CharacterSelectionPortraits instance;

	/// <summary>
	/// One portrait per playable character, in Character.Type order.
	/// </summary>
	[SerializeField]
	private SpriteRenderer[] portraits;

	[SerializeField]
	private float selectedScale = 1.2f;
	[SerializeField]
	private float unselectedScale = 0.8f;
	[SerializeField]
	private Color unselectedColor = new Color(0.5f, 0.5f, 0.5f, 1f);
	[SerializeField]
	private float speed = 8f;

	private Character.Type selected;

	private void Awake()
	{
		instance = this;
	}

	private void Update()
	{
		float t = speed * Time.deltaTime;
		for (int i = 0; i < portraits.Length; i++)
		{
			bool isSelected = i == (int)selected;
			Transform portrait = portraits[i].transform;
			portrait.localScale = Vector3.Lerp(portrait.localScale, Vector3.one * (isSelected ? selectedScale : unselectedScale), t);
			portraits[i].color = Color.Lerp(portraits[i].color, isSelected ? Color.white : unselectedColor, t);
		}
	}

	/// <summary>
	/// Highlights the portrait of that character type.
	/// </summary>
	public void OnSelectCharacter(Character.Type type)
	{
		selected = type;
	}
}
