/// <summary>
/// Holds the static table of achievement definitions, each built with a display name and
/// description passed through localization when the table is first initialized. Unlocking casts the
/// Achievement enum to an int and uses it as the array index, skipping ids at or beyond the array's
/// length. When stats arrive from Steam, every entry's achieved flag, name and description are
/// overwritten from there. Entries are grouped as character memories and side quests, per-mode
/// skill and secret tasks, forced crashes, and vending machines.
/// </summary>
public class AchievementsList
{
	/// <summary>
	/// Empty constructor; all data is read through the static array without an instance.
	/// </summary>
	public AchievementsList()
	{
	}

	/// <summary>
	/// Entry order is the lookup key: position i must hold the definition whose enum value is i, so
	/// adding or reordering entries without matching the enum would unlock the wrong entry. Each
	/// entry's m_bAchieved flag acts as the cached unlocked state that makes repeat unlock calls do
	/// nothing, and the enum value's name, not the display name, is what gets sent to Steam.
	/// </summary>
	public static Achievement_t[] m_Achievements = new Achievement_t[]
		{
            // ==========SECRET CHARACTERS ==========

            new Achievement_t(
				Achievement.ACH_FLASHBACK_PLATFORMER,
				"Childhood Ruined",
				"Completed Super Weasel Kid's memory."
            ),

            new Achievement_t(
				Achievement.ACH_FLASHBACK_FIGHTER,
				"Overdone",
				"Completed Bryce's memory."
            ),
			
            new Achievement_t(
				Achievement.ACH_FLASHBACK_SORCERESS,
				"Lousy Tenant",
				"Completed Chandrelle's memory."
            ),

            new Achievement_t(
				Achievement.ACH_FLASHBACK_SURVIVOR,
				"Rocky Road",
				"Completed Rust's memory."
            ),

            new Achievement_t(
				Achievement.ACH_FLASHBACK_SPACEMARINE,
				"Pyrrhic Victory",
				"Completed Lazarus' memory."
            ),

            new Achievement_t(
				Achievement.ACH_FLASHBACK_FPP,
				"That Was Lionel Snill",
				"Completed ???'s memory."
            ),
			
			new Achievement_t(
				Achievement.ACH_PROGRESS_FINAL,
				"The Hex",
				"Opened The Hex."
            ),

			new Achievement_t(
				Achievement.ACH_SIDEQUEST_SQUARREL,
				"Shrewd Awakening",
				"Discovered the truth about Mr. Shrewd."
            ),

			new Achievement_t(
				Achievement.ACH_SIDEQUEST_VALLAMIR,
				"Heheh",
				"Free Vallamir."
            ),
			
			// ==========SECRET MODES ==========
				
			new Achievement_t(
				Achievement.ACH_FLASHBACK_FIGHTER_SKILL,
				"OK, now 1000!",
				"Score a 1000 hit combo in Combat Arena X."
            ),

			new Achievement_t(
				Achievement.ACH_FLASHBACK_FIGHTER_SECRET, 
				"we ain't m8's",
				"Score a true KO on Alley Gator in Combat Arena X."
            ),
				
			new Achievement_t(
				Achievement.ACH_PLATFORMER_SKILL,
				"No Thanks, Mr. Shrewd!",
				"Complete the original Super Weasel Kid without any help from Mr. Shrewd."
            ),
				
			new Achievement_t(
				Achievement.ACH_PLATFORMER_SECRET,
				"The Full Truth",
				"Learn all of Catarina's secrets in Super Weasel Kid."
            ),
				
			new Achievement_t(
				Achievement.ACH_SURVIVOR_SKILL,
				"Beginning To Feel Like A Scrap God",
				"Buy 10 upgrades from the Scrap Shop in Waste World."
            ),

			new Achievement_t(
				Achievement.ACH_SURVIVOR_SECRET,
				"M0RE_FRI#NDLY(C0NTENT)",
				"Activate a gated mod in Waste World."
            ),

			new Achievement_t(
				Achievement.ACH_SORCERESS_SKILL,
				"For 'Mir's Sake",
				"Deal at least 500 damage in a single strike in Secrets of Legendaria."
            ),

			new Achievement_t(
				Achievement.ACH_SORCERESS_SECRET,
				"Got To Catch Them All",
				"Find Missing No. in Secrets of Legendaria."
            ),
				
			new Achievement_t(
				Achievement.ACH_SPACEMARINE_SKILL,
				"360 No Scope",
				"Perform a 360 No Scope with the sniper rifle."
            ),

			new Achievement_t(
				Achievement.ACH_SPACEMARINE_SECRET,
				"What's Kraken",
				"Wooed a Great Kraken."
            ),
			
			new Achievement_t(
				Achievement.ACH_FPP_SKILL,
				"Master Mechanic",
				"Help Rebecha survive the first wave in Walk."
            ),

			new Achievement_t(
				Achievement.ACH_FPP_SECRET,
				"Card Captive",
				"Receive 4 card readings from Catarina in Walk."
            ),

			// ==========GLITCH ACHIEVEMENTS ==========

			new Achievement_t(
				Achievement.ACH_SUPERSECRET_1, 
				"ERROR 57",
				"Crashed Secrets of Legendaria."
            ),

			new Achievement_t(
				Achievement.ACH_SUPERSECRET_2, 
				"ERROR 2X",
				"Crashed Combat Arena X."
            ),

			new Achievement_t(
				Achievement.ACH_SUPERSECRET_3, 
				"ERROR 33",
				"Crashed Waste World."
            ),

			new Achievement_t(
				Achievement.ACH_SUPERSECRET_4, 
				"ERROR 09",
				"Crashed Super Weasel Kid '09."
            ),

			new Achievement_t(
				Achievement.ACH_SUPERSECRET_5, 
				"ERROR 3",
				"Crashed Walk."
            ),

			// ========== OTHER ==========
				
			new Achievement_t(
				Achievement.ACH_TOKENS_1, 
				"Insert Coin",
				"Crack a soda vending machine at The Six Pint."
            ),

			new Achievement_t(
				Achievement.ACH_TOKENS_2, 
				"Ice Cold",
				"Crack all the vending machines at The Six Pint."
            ),
		};
}
