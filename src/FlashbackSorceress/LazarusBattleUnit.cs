/*
 * Player unit whose sword sprite and particle effect follow the saved LazarusDarkSword flag,
 * applied once in Start after the base setup.
 */
using UnityEngine;

namespace FlashbackSorceress {
public class LazarusBattleUnit : PlayerBattleUnit {

	[Header("Lazarus")]
	[SerializeField] private ParticleSystem darkSwordParticles;
	[SerializeField] private SpriteRenderer sword;
	[SerializeField] private Sprite basicSwordSprite;
	[SerializeField] private Sprite darkSwordSprite;

	protected override void Start() {
		base.Start();
		bool hasDarkSword = GameData.SorceressData.HasFlag("LazarusDarkSword");
		sword.sprite = hasDarkSword ? darkSwordSprite : basicSwordSprite;
		// Particles show only with the dark sword.
		darkSwordParticles.gameObject.SetActive(hasDarkSword);
	}
}
}
