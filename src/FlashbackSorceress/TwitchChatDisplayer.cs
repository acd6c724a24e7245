/*
 * Runs a fake stream chat window. Event methods build pools of candidate lines from localized text
 * and inline emote sprite tags, then hand them to the DisplayLines coroutine. DisplayLines opens
 * the window with a glitch flash if it is closed, posts random lines from the pool at random
 * intervals for a set time, and then closes the window. Each posted line goes through AddMessage,
 * which prefixes a viewer name in bold colored markup and keeps the text under a character cap.
 * Start fixes the viewer names and their colors, and on Steam builds it first swaps default names
 * for friends' names. The displaying flag is shared by the open, close and display coroutines so
 * that overlapping shows don't reopen the window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Steamworks;

namespace FlashbackSorceress
{
    public class TwitchChatDisplayer : MonoBehaviour
    {
        // Fields
        public static TwitchChatDisplayer instance;
        /// <summary>
        /// True from the moment DoOpenChat starts until DoCloseChat has hidden the window.
        /// DisplayLines reads it to skip opening when the chat is already up.
        /// </summary>
        [HideInInspector]
        public bool displaying;
        [SerializeField]
        private GameObject window;
        [SerializeField]
        private GameObject glitchEffect;
        [SerializeField]
        private TextMeshPro textMesh;
        [SerializeField]
        private Color linkColor;
        /// <summary>
        /// Must hold at least one color. Random.Range(0, 0) returns 0, and indexing an empty list
        /// throws in Start and in UsernameCode.
        /// </summary>
        [SerializeField]
        private List<Color> userNameColors = new List<Color>();
        /// <summary>
        /// Default viewer names. On Steam builds AddSteamUserNames overwrites them by position
        /// before colors are assigned.
        /// </summary>
        private List<string> userNames = new List<string>{
            "pixelgrump",
            "night owl",
            "MrTeapot",
            "wobblecat",
            "Lampshade",
            "Zephyrine",
            "Turnip",
            "Quillby",
            "DIYConfetti",
            "RustyKettle",
            "TheGloomster",
            "snorkel",
            "Vexwind",
            "CaptainMarmalade",
        };
        /// <summary>
        /// Keeps one color per name so a viewer keeps the same color in every message. Filled in
        /// Start and lazily by UsernameCode.
        /// </summary>
        private Dictionary<string,Color> userNameColorAssignments = new Dictionary<string, Color>();
        /// <summary>
        /// Cap on the whole chat text, markup included. AddMessage drops the oldest characters
        /// beyond it.
        /// </summary>
        private const int MAX_LENGTH = 5000;

        // Methods
        private void Awake()
        {
            // Each Awake overwrites the static handle, so the instance that awakened last is the
            // one other scripts reach.
            instance = this;
        }
        private void Start()
        {
            this.window.SetActive(false);
            // Names are swapped before the color loop below so that friends' names get their
            // colors here rather than lazily in UsernameCode.
            if (ScriptDefines.STEAM_BUILD) {
                AddSteamUserNames();
            }
            foreach (string userName in userNames) {
                // Skips names that are already present, for example two friends with the same
                // display name, because Dictionary.Add throws on a duplicate key.
                if (!this.userNameColorAssignments.ContainsKey(userName)) {
                    this.userNameColorAssignments.Add(userName, this.userNameColors[UnityEngine.Random.Range(0, this.userNameColors.Count)]);
                }
            }
            // Both scene checks can pass in the same load, for example when returning from the
            // cabin after the flag is set. In that case two DisplayLines runs post into the same
            // chat at once.
            if (SceneLoader.CurrentScene == "flashback_sorceress_1" && SceneLoader.LastScene == "flashback_sorceress_1_cabin") {
                CustomCoroutine.WaitThenExecute(0.5f, new Action(ShowExitCabin));
            }
            if (SceneLoader.CurrentScene == "flashback_sorceress_1" && GameData.SorceressData.HasFlag("VallamirReleased")) {
                CustomCoroutine.WaitThenExecute(0.5f, new Action(ShowVallamirReleased));
            }
        }
        public void OpenChat()
        {
            StartCoroutine(DoOpenChat());
        }
        public void CancelChat()
        {
            // Stops every coroutine on this component, including endless shows started with a
            // float.MaxValue length and any half-finished open or close, then starts a fresh
            // close.
            StopAllCoroutines();
            CloseChat();
        }
        public void CloseChat()
        {
            StartCoroutine(DoCloseChat());
        }
        public void AddMessage(string message, string username = "")
        {
            string text = this.textMesh.text;
            // A null or empty username picks a random viewer, which is what every event show
            // relies on.
            string str = string.IsNullOrEmpty(username) ? this.userNames[UnityEngine.Random.Range(0, this.userNames.Count)] : username;
            string text2 = text;
            text = text2 + "\n" + this.UsernameCode(str) + " " + message;
            // Example: the appended text is 5030 characters, so the first 30 are dropped. The text
            // is then cut again up to the first remaining bold tag so that it starts at a whole
            // message rather than mid-name or mid-tag. If no bold tag survives, the shortened text
            // is kept as it is.
            if (text.Length > MAX_LENGTH) {
                text = text.Remove(0, text.Length - MAX_LENGTH);
                if (text.Contains("<b>")) {
                    int index = text.IndexOf("<b>");
                    text = text.Remove(0, index);
                }
            }
            this.textMesh.text = text;
        }
        private void AddSteamUserNames() {
            // Friends replace names by index. With 3 friends only the first 3 default names
            // change, and friends beyond the name count are ignored.
            List<CSteamID> steamFriends = SteamLoader.GetSteamFriends(false);
            for (int i = 0; i < this.userNames.Count; i++) {
                if (i < steamFriends.Count) {
                    this.userNames[i] = SteamLoader.GetSteamFriendName(steamFriends[i]);
                }
            }
        }
        private void ShowExitCabin() {
            List<string> lines = new List<string>{
                Localization.LocalizeText("what's taking so long?", false),
                IconCode(ChatIcon.SLEEPER),
                (IconCode(ChatIcon.SLEEPER) + "   " + IconCode(ChatIcon.SLEEPER) + "   " + IconCode(ChatIcon.SLEEPER)),
                (Localization.LocalizeText("boring", false) + " " + IconCode(ChatIcon.SLEEPER))
            };
            // 0.4 s base gap plus up to 0.3 s of random extra, for 3 s. Only 6 messages are posted
            // at once before the gaps start (see DisplayLines).
            StartCoroutine(DisplayLines(lines, 0.4f, 0.3f, 3f, 5));
        }
        private void ShowVallamirReleased() {
            List<string> lines = new List<string>{
                Localization.LocalizeText("WTF?", false),
                (Localization.LocalizeText("WTF?", false) + " " + IconCode(ChatIcon.DANSGAME)),
                IconCode(ChatIcon.DANSGAME),
                (IconCode(ChatIcon.DANSGAME) + "  " + IconCode(ChatIcon.DANSGAME) + "  " + IconCode(ChatIcon.DANSGAME)),
                IconCode(ChatIcon.FACEPALM),
                Localization.LocalizeText("bless this mess", false),
                Localization.LocalizeText("mess this bless", false),
                (Localization.LocalizeText("WHO MADE THIS?", false) + "  " + IconCode(ChatIcon.WEASELKID)),
                "*****!",
                (Localization.LocalizeText("****ing ****", false) + " " + IconCode(ChatIcon.FACEPALM)),
                Localization.LocalizeText("fuck this game", false),
                Localization.LocalizeText("is it broken?", false),
                IconCode(ChatIcon.BIBLETHUMP),
                IconCode(ChatIcon.BIBLETHUMP),
                IconCode(ChatIcon.RAGE),
                (Localization.LocalizeText("WHAT AM I WATCHING?", false) + " " + IconCode(ChatIcon.RAGE)),
                Localization.LocalizeText("mess this mess", false),
                (Localization.LocalizeText("WHATA MESS GUYS!", false) + " " + IconCode(ChatIcon.FACEPALM)),
                (IconCode(ChatIcon.FACEPALM) + "  " + IconCode(ChatIcon.FACEPALM) + "  " + IconCode(ChatIcon.FACEPALM)),
                (Localization.LocalizeText("TURN DOWN THE **** VOLUME!!", false) + " " + IconCode(ChatIcon.RAGE)),
                Localization.LocalizeText("who would pay for this lol", false),
                Localization.LocalizeText("get rekt devs", false),
                Localization.LocalizeText("TURN DOWN THE VOLUME! TURN DOWN THE VOLUME! TURN DOWN THE VOLUME!", false),
                (Localization.LocalizeText("fail", false) + IconCode(ChatIcon.FACEPALM)),
                (Localization.LocalizeText("MAKE IT STOOOOP!", false) + " " + IconCode(ChatIcon.RAGE)),
                (Localization.LocalizeText("failfailfailfailfailfailfailfailfailfailfailfailfailfailfailfailfailfailfailfail", false)),
                IconCode(ChatIcon.DANSGAME),
                Localization.LocalizeText("get a refund?", false)
            };
            // A length of float.MaxValue keeps this show running until CancelChat stops it. The
            // gaps are a flat 0.1 s with no random part.
            StartCoroutine(DisplayLines(lines, 0.1f, 0f, float.MaxValue, enableTrending: true));
        }
        public void ShowTappingSun() {
            List<string> lines = new List<string>{
                "stahp",
                "hey stop that",
                IconCode(ChatIcon.DANSGAME),
                "give it a rest",
                IconCode(ChatIcon.WEASELKID)
            };
            // Runs for 2.5 s with one message every 0.1 to 0.2 s, and with trending repeats turned
            // on.
            StartCoroutine(DisplayLines(lines, 0.1f, 0.1f, 2.5f, enableTrending: true));
        }
        public void ShowCheating()
        {
            List<string> lines = new List<string>{
                Localization.LocalizeText("HACKS!", false),
                Localization.LocalizeText("This is the HACKS police. You have the right to remain silent.", false),
                IconCode(ChatIcon.DANSGAME),
                (IconCode(ChatIcon.POGCHAMP) + " " + Localization.LocalizeText("speedrun!", false)),
                IconCode(ChatIcon.WEASELKID),
                (IconCode(ChatIcon.DANSGAME) + " " + Localization.LocalizeText("cheater", false) + " " + IconCode(ChatIcon.DANSGAME)),
                Localization.LocalizeText("WTF?", false),
                Localization.LocalizeText("wow lol", false),
                Localization.LocalizeText("bless this mess", false)
            };
            StartCoroutine(DisplayLines(lines, 0.1f, 0.1f, 5f, enableTrending: true));
        }
        public void ShowCrit()
        {
            List<string> lines = new List<string>{
                Localization.LocalizeText("C R I T B O Y S", false),
                IconCode(ChatIcon.POGCHAMP),
                ("Go to " + LinkCode("critcritcrit.crit") + " for more crits"),
                Localization.LocalizeText("LUL", false),
                (IconCode(ChatIcon.POGCHAMP) + " " + Localization.LocalizeText("CRITICAL", false) + " " + IconCode(ChatIcon.POGCHAMP) + " " + Localization.LocalizeText("CRITICAL", false) + " " + IconCode(ChatIcon.POGCHAMP)),
                Localization.LocalizeText("can't stand the heat? stay out of the KRITCHEN", false),
                (Localization.LocalizeText("git rekt!", false) + " " + IconCode(ChatIcon.POGCHAMP))
            };
            StartCoroutine(DisplayLines(lines, 0.1f, 0f, 2f, enableTrending: true));
        }
        public void ShowDeath()
        {
            List<string> lines = new List<string>{
                Localization.LocalizeText("R.I.P.", false),
                IconCode(ChatIcon.POGCHAMP),
                IconCode(ChatIcon.POGCHAMP),
                (Localization.LocalizeText("rekt", false) + IconCode(ChatIcon.POGCHAMP)),
                (Localization.LocalizeText("rest in pieces", false) + " " + IconCode(ChatIcon.KAPPA)),
                Localization.LocalizeText("good night sweet prince", false),
                (Localization.LocalizeText("git rekt!", false) + " " + IconCode(ChatIcon.POGCHAMP)),
                Localization.LocalizeText("OVERCONFIDENCE IS A SLOW AND INSIDIOUS KILLER", false)
            };
            StartCoroutine(DisplayLines(lines, 0.1f, 0f, 2f));
        }
        public void ShowHelperDead()
        {
            List<string> lines = new List<string>{
                Localization.LocalizeText("R.I.P.", false),
                IconCode(ChatIcon.BIBLETHUMP),
                IconCode(ChatIcon.BIBLETHUMP),
                Localization.LocalizeText("good night sweet prince", false),
                (IconCode(ChatIcon.DANSGAME) + " " + Localization.LocalizeText("YOU KILLED HIM", false) + " " + IconCode(ChatIcon.DANSGAME))
            };
            // A slow show: the first 3 messages appear at once, then one message per second for 10
            // seconds.
            StartCoroutine(DisplayLines(lines, 1f, 0f, 10f, 2));
        }
        public void ShowPlayerDead()
        {
            List<string> lines = new List<string>{
                Localization.LocalizeText("R.I.P.", false),
                IconCode(ChatIcon.BIBLETHUMP),
                IconCode(ChatIcon.SALT)
            };
            StartCoroutine(DisplayLines(lines, 0.1f, 0f, 2f));
        }
        public void ShowBikeGet()
        {
            List<string> lines = new List<string> {
                Localization.LocalizeText("all aboard the salt-cycle", false),
                IconCode(ChatIcon.POGCHAMP),
                (IconCode(ChatIcon.POGCHAMP) + " " + Localization.LocalizeText("nice ride", false) + " " + IconCode(ChatIcon.POGCHAMP))
            };
            StartCoroutine(DisplayLines(lines, 0.1f, 0f, 1.5f));
        }
        public void ShowTalentChoice(Talent t1, Talent t2) {
            List<string> lines = new List<string>();
            lines.AddRange(GetLinesForTalent(t1));
            lines.AddRange(GetLinesForTalent(t2));
            // Mixes the lines for both offered talents into one pool and runs until CancelChat
            // stops it.
            StartCoroutine(DisplayLines(lines, 0.15f, 0, float.MaxValue));
        }
        /// <summary>
        /// Returns the line pool for the talent's type. Unknown types give a single empty string,
        /// so the pool is never empty, which matters because DisplayLines indexes it at random. An
        /// empty line posts just the viewer name.
        /// </summary>
        private List<string> GetLinesForTalent(Talent talent) {
            switch (talent.type) {
                case TalentType.Damage: return new List<string>(){
                    (Localization.LocalizeText("PICK DAMAGE", false) + " " + IconCode(ChatIcon.DANSGAME)),
                    (IconCode(ChatIcon.DANSGAME) + " FULL DAMAGE " + IconCode(ChatIcon.DANSGAME)),
                    (IconCode(ChatIcon.POGCHAMP) + " Increased base damage"),
                    Localization.LocalizeText("damage damage damage", false),
                    Localization.LocalizeText("damage damage damage", false),
                    ("da mage " + IconCode(ChatIcon.KAPPA)),
                    Localization.LocalizeText("damage is 4 NOOBS!", false),
                    Localization.LocalizeText("choose damage", false)
                };
                case TalentType.CritAmount: return new List<string>(){
                    Localization.LocalizeText("C R I T B O Y S", false),
                    Localization.LocalizeText("p i c k. t h e. M E G A C R I T S", false),
                    Localization.LocalizeText("choose crit", false),
                    (Localization.LocalizeText("PICK CRIT", false) + " " + IconCode(ChatIcon.DANSGAME)),
                    (Localization.LocalizeText("crit damage not as good as it looks", false) + " " + IconCode(ChatIcon.FACEPALM)),
                    (IconCode(ChatIcon.POGCHAMP) + Localization.LocalizeText("crit damage!", false)),
                    (Localization.LocalizeText("CRIT BUILD!", false) + " " + IconCode(ChatIcon.DANSGAME)),
                };
                case TalentType.CritChance: return new List<string>(){
                    Localization.LocalizeText("C R I T B O Y S", false),
                    ("Go to " + LinkCode("critcritcrit.crit") + " for more crits"),
                    Localization.LocalizeText("today's forecast: a high chance of CRITS", false),
                    Localization.LocalizeText("critchance is a good choice", false),
                    (IconCode(ChatIcon.DOGGER) + " " + Localization.LocalizeText("pick critz", false) + " " + IconCode(ChatIcon.DOGGER)),
                    (Localization.LocalizeText("CRIT BUILD!", false) + " " + IconCode(ChatIcon.DANSGAME)),
                };
                case TalentType.HealingReceived: return new List<string>(){
                    Localization.LocalizeText("healing for BABIES", false) + " " + IconCode(ChatIcon.BIBLETHUMP),
                    Localization.LocalizeText("healing build IS OP, PICK HEALING RECEIVED", false),
                    Localization.LocalizeText("healing received can combo", false),
                    Localization.LocalizeText("pick healing received!", false),
                    Localization.LocalizeText("choose that one!", false)
                };
                case TalentType.Health: return new List<string>(){
                    (Localization.LocalizeText("healing for BABIES", false) + " " + IconCode(ChatIcon.BIBLETHUMP)),
                    Localization.LocalizeText("base health sucks", false),
                    (Localization.LocalizeText("base health is BAD CHOICE", false) + " " + IconCode(ChatIcon.SALT)),
                    (Localization.LocalizeText("basic health is basic", false) + " " + IconCode(ChatIcon.BIBLETHUMP)),
                    Localization.LocalizeText("PICK HP!", false),
                    (Localization.LocalizeText("pick health. Fuck the h8ers", false) + " " + IconCode(ChatIcon.WEASELKID)),
                    (IconCode(ChatIcon.SALT) + " " + Localization.LocalizeText("shitty level up choices", false) + " " + IconCode(ChatIcon.SALT))
                };
                case TalentType.Mana: return new List<string>(){
                    Localization.LocalizeText("manamanamanamanamana", false),
                    Localization.LocalizeText("pick mana", false),
                    Localization.LocalizeText("pick mana MAAN", false),
                    Localization.LocalizeText("pick manananana", false),
                    Localization.LocalizeText("banananana", false),
                    (Localization.LocalizeText("mana SUCKS pick the other one", false) + " " + IconCode(ChatIcon.WEASELKID)),
                    (Localization.LocalizeText("pick banana", false) + " " + IconCode(ChatIcon.KAPPAPRIDE))
                };
                case TalentType.ManaCost: return new List<string>(){
                    (IconCode(ChatIcon.POGCHAMP) + " " + Localization.LocalizeText("lower mana cost", false)),
                    Localization.LocalizeText("low mana cost OP", false),
                    Localization.LocalizeText("pick mana cost reduction", false),
                    Localization.LocalizeText("pick mana cost", false),
                    Localization.LocalizeText("manamanamanamanamana", false),
                    (Localization.LocalizeText("mana is WEAK", false) + " " + IconCode(ChatIcon.DANSGAME))
                };
                case TalentType.StunChance: return new List<string>(){
                    "STUN?!?!",
                    "STUN CHANCE OP",
                    (IconCode(ChatIcon.POGCHAMP) + " stun chance"),
                    ("pick stun"),
                    ("stun build is insane"),
                    ("stun SUCKS " + IconCode(ChatIcon.WEASELKID)),
                    ("No stun. No stun"),
                    (IconCode(ChatIcon.DANSGAME) + " ALL FOR STUN AND STUN FOR ALL " + IconCode(ChatIcon.DANSGAME))
                };
                default: return new List<string>(){string.Empty};
            }
        }
        public string IconCode(ChatIcon icon)
        {
            // Builds a TextMesh Pro sprite tag whose index is the enum's integer value, so each
            // ChatIcon picks a sprite by its position in the named sprite asset.
            return "<sprite=\"" + "twitch_icons_1\" index=" + ((int)icon).ToString() + ">";
        }
        private string UsernameCode(string username)
        {
            // Names not colored in Start, such as a username passed to AddMessage, get a random
            // color on first use and keep it afterwards.
            if (!this.userNameColorAssignments.ContainsKey(username))
            {
                this.userNameColorAssignments.Add(username, this.userNameColors[UnityEngine.Random.Range(0, this.userNameColors.Count)]);
            }
            Color color = this.userNameColorAssignments[username];
            // Every message starts with this bold tag, and AddMessage's trimming searches for it
            // to find where a message begins.
            return "<b>" + TextColorUtil.ColorString(username, color) + "</b> : ";
        }
        private string LinkCode(string link)
        {
            // Only the middle part gets the link color. The fixed prefix and the trailing slash
            // stay in the default text color.
            return "http://www." + TextColorUtil.ColorString(link, this.linkColor) + "/";
        }
        private IEnumerator DoOpenChat()
        {
            // Set before the first wait, so a DisplayLines started during the 0.15 s flash sees
            // the chat as open and doesn't start a second open.
            this.displaying = true;
            AudioController.Instance.PlaySound("glitch");
            this.glitchEffect.SetActive(true);
            this.window.SetActive(true);
            yield return new WaitForSeconds(0.15f);
            this.glitchEffect.SetActive(false);
            // Clearing happens after the flash, so any message another show adds during those 0.15
            // s is wiped. DisplayLines waits for this coroutine before its own first post.
            this.textMesh.text = string.Empty;
            yield break;
        }
        private IEnumerator DoCloseChat()
        {
            this.glitchEffect.SetActive(true);
            yield return new WaitForSeconds(0.15f);
            this.window.SetActive(false);
            this.glitchEffect.SetActive(false);
            // Cleared only after the window is hidden, so displaying stays true through the whole
            // closing flash.
            this.displaying = false;
            yield break;
        }
        /// <summary>
        /// messageFrequency is the base gap in seconds and messageVolatility is the largest extra
        /// random gap. length is the run time in real seconds, and prefill sets how many messages
        /// post before any gap.
        /// </summary>
        private IEnumerator DisplayLines(List<string> lines, float messageFrequency, float messageVolatility, float length, int prefill = 30, bool enableTrending = false)
        {
            if (!displaying)
            {
                yield return StartCoroutine(DoOpenChat());
            }
            // The run time is measured in unscaled real time, while the gaps below use
            // WaitForSeconds, which follows Time.timeScale.
            float timeOfStart = Time.realtimeSinceStartup;
            int numMessages = 0;
            string trend = string.Empty;
            while (Time.realtimeSinceStartup - timeOfStart < length)
            {
                // The int overload of Random.Range excludes the upper bound, so every index can be
                // picked. The list must not be empty.
                string text1 = lines[UnityEngine.Random.Range(0, lines.Count)];
                string text2 = text1;
                if(enableTrending)
                {
                    string text3 = text1;
                    // Removes the span from the first '<' up to, but not including, the first '>',
                    // so emote markup counts little toward the length test below.
                    if (text1.Contains("<") && text1.Contains(">"))
                    {
                        int startIndex = text1.IndexOf("<"[0]);
                        text3 = text1.Remove(startIndex, text1.IndexOf(">"[0]) - startIndex);
                    }
                    // Each line longer than 12 characters after that stripping has a 5% chance to
                    // become the trend, replacing any earlier trend.
                    if (text3.Length > 12 && UnityEngine.Random.value > 0.95f)
                    {
                        trend = text1;
                    }
                    // Once a trend exists, about half of all later messages repeat it instead of
                    // the line picked above.
                    if (!string.IsNullOrEmpty(trend) && UnityEngine.Random.value > 0.5f)
                    {
                        text2 = trend;
                    }
                }
                this.AddMessage(text2);
                // numMessages is incremented after this check, so prefill + 1 messages post
                // without waiting. With prefill 30, 31 messages land in the same frame before the
                // gaps begin.
                if (numMessages > prefill)
                {
                    // Example with 0.4 and 0.3: each wait lasts between 0.4 and 0.7 seconds.
                    yield return new WaitForSeconds(messageFrequency + messageVolatility * UnityEngine.Random.value);
                }
                numMessages += 1;
            }
            // Closing is part of every finite run, so a show that ends hides the chat even if
            // another show is still posting.
            yield return StartCoroutine(DoCloseChat());
            yield break;
        }
    }
}
