/// <summary>
/// The kinds of splash shown, covering damage, healing, buffed damage, mana and affection changes.
/// </summary>
public enum SplashType {
	Damage,
	Heal,
	DamageBuff,
	Mana,
	Affection,
	AffectionDown
}
