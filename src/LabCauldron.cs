/*
 * Runs a three-step reagent puzzle. Once powered, it checks each frame whether the pipe joints sit
 * in the quadrants the current reagent needs. While they match and the fill button is held, a
 * ShapeRiser moves toward that reagent's tier and the reagent's vat drains. Finishing one reagent
 * moves on to the next, and after the last one the screen turns purple and the bench lights switch
 * on. Power and progress are saved in GameData under the object's name, and Awake restores a
 * completed puzzle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LabCauldron : MonoBehaviour
{
    /// <summary>
    /// Pairs a reagent with the quadrant that each listed pipe joint must be turned to.
    /// </summary>
    [System.Serializable]
    public class PipeConfig
    {
        [System.Serializable]
        public class Config
        {
            public PipeJointInteractable pipe;
            public int quadrant;
        }

        public Reagent reagent;
        public List<Config> configuration;

        /// <summary>
        /// True only when every listed pipe sits in its required quadrant; an empty configuration
        /// list counts as matching.
        /// </summary>
        public bool ConfigurationMatches()
        {
            foreach (var conn in configuration)
            {
                if (conn.pipe.quadrant != conn.quadrant)
                    return false;
            }
            return true;
        }
    }

    public enum Reagent
    {
        DragonBile,
        SphinxMilk,
        KrakenTears
    }

    [HideInInspector]
    public bool poweredOn;
    [HideInInspector]
    public bool completed;

    /// <summary>
    /// Indexes vatLiquids and picks the correctConfigs entry; adding one gives its ShapeRiser tier
    /// (DragonBile 1, SphinxMilk 2, KrakenTears 3).
    /// </summary>
    public Reagent currentReagent;

    [Header("Scene References")]
    [SerializeField]
    private List<Transform> vatLiquids;

    [Header("Pipe Configuration")]
    [SerializeField]
    private List<PipeConfig> correctConfigs;

    [Header("Object References")]
    [SerializeField]
    private GameObject screen;
    [SerializeField]
    private TMPro.TextMeshPro screenText;
    [SerializeField]
    private ShapeRiser liquidRiser;
    [SerializeField]
    private InteractableObject fillButton;
    [SerializeField]
    private Animator anim;
    [SerializeField]
    private AudioSource secondaryAudio;
    [SerializeField]
    private AudioClip fillAudio2;
    [SerializeField]
    private AudioClip fillAudio3;
    [SerializeField]
    private List<GameObject> benchLights;

    [Header("Sprites")]
    [SerializeField]
    private Sprite fillEnabled;
    [SerializeField]
    private Sprite fillDisabled;

    [Header("ScreenColors")]
    [SerializeField]
    private Color screenGreen;
    [SerializeField]
    private Color screenYellow;
    [SerializeField]
    private Color screenPurple;

    private bool liquidInitialized;
    /// <summary>
    /// Starts true, so the first powered frame with the pipes disconnected shows the connect
    /// prompt; a change from false to true triggers OnPipesConnect.
    /// </summary>
    private bool wasConnected = true;

    /// <summary>
    /// Also used as the gap in seconds between Flicker's screen toggles.
    /// </summary>
    private const float FILL_SPEED = 0.1f;

    private void Awake()
    {
        SetScreenVisible(false);
        fillButton.enabled = false;
        // Disabling the component keeps Update from running until OnPowerButton enables it.
        enabled = false;

        // boolVal records power; intVal records one more than the index of the last finished
        // reagent.
        var data = GameData.GetEnvironmentState(gameObject.name);
        if (data == null)
        {
            data = GameData.CreateEnvironmentState(gameObject.name);
            data.intVal = 0;
            data.boolVal = false;
        }

        if (data.boolVal) OnPowerButton();
        // Only the value 3, written after KrakenTears finishes, passes this check, so only a
        // completed puzzle is restored here.
        if (data.intVal > (int)Reagent.KrakenTears)
        {
            // Stepping back to KrakenTears lets NextReagent run its completion path.
            currentReagent = (Reagent)(data.intVal - 1);
            NextReagent();

            // Snaps the riser to its last tier (ShapeRiser clamps the index) and empties every
            // vat, showing the finished state without animation.
            liquidRiser.SetTier(data.intVal + 1, float.MaxValue, true);
            foreach (var vat in vatLiquids)
            {
                vat.transform.localScale = Vector2.zero;
            }
        }
    }

    private void Update()
    {
        if (InGameOptions.Paused)
            return;
        if (completed)
            return;

        if (ReagentIsConnected(currentReagent))
        {
            // On the first connection the riser is aimed at tier 1 but left disabled, so it only
            // moves while the fill button holds it enabled.
            if (!liquidInitialized)
            {
                liquidRiser.SetTier(1, FILL_SPEED, false);
                liquidRiser.enabled = false;
                liquidInitialized = true;
            }

            if (!wasConnected)
                OnPipesConnect();

            Transform currentLiquid = vatLiquids[(int)currentReagent];
            // The vat's height follows fillProgress, so it drains from full (1) to empty (0) as
            // the riser reaches its tier.
            currentLiquid.transform.localScale = new Vector2(currentLiquid.transform.localScale.x, liquidRiser.fillProgress);

            // Shows the filled share as a percentage: a fillProgress of 0.25 displays 75%.
            DisplayFillRequest(currentReagent, (1 - liquidRiser.fillProgress) * 100);
            if (liquidRiser.fillProgress <= 0)
            {
                // Saves progress before advancing; for example, finishing SphinxMilk (1) stores 2.
                GameData.GetEnvironmentState(this.gameObject.name).intVal = (int)currentReagent + 1;
                NextReagent();
            }
            wasConnected = true;
        }
        else
        {
            // Only the change from connected to disconnected shows the prompt and plays its sound,
            // not every disconnected frame.
            if (wasConnected)
                DisplayConnectRequest(currentReagent);
            wasConnected = false;
        }
    }

    public void OnPowerButton()
    {
        GameData.GetEnvironmentState(this.gameObject.name).boolVal = true;
        poweredOn = true;
        enabled = true;
        StartCoroutine(Flicker());

        // Clearing wasConnected makes the next Update treat pipes that already match as a new
        // connection, which enables the fill button.
        if (ReagentIsConnected(currentReagent))
            wasConnected = false;
    }

    private void DisplayFillRequest(Reagent reagent, float percent)
    {
        screen.GetComponent<SpriteRenderer>().color = screenGreen;
        screenText.text = Localization.LocalizeText("Fill", false) + "\n" + Localization.LocalizeText(CustomString.SpaceCamelCase($"{reagent}", false), false) + "\n" + percent.ToString("0") + "%";
    }

    private void DisplayConnectRequest(Reagent reagent)
    {
        AudioController.Instance.PlaySoundWithPitch($"Orb_Lofi {(int)reagent + 1}", 1, 0.3f);

        screen.GetComponent<SpriteRenderer>().color = screenYellow;
        screenText.text = string.Format(Localization.LocalizeText("Connect to {0}", false), Localization.LocalizeText(CustomString.SpaceCamelCase($"{reagent}", false), false));
    }

    private void DisplayComplete()
    {
        // Skips the chime in the first second after load, when Awake may be restoring a completed
        // puzzle.
        if (Time.timeSinceLevelLoad > 1)
        {
            AudioController.Instance.PlaySoundWithPitch($"Orb_Lofi All", 1, 0.3f);
        }
        screen.GetComponent<SpriteRenderer>().color = screenPurple;
        screenText.text = Localization.LocalizeText("Operating table is online.", false);
        foreach (GameObject light in benchLights)
        {
            light.SetActive(true);
        }
    }

    /// <summary>
    /// correctConfigs must hold an entry for the reagent; Find returns null otherwise, and the call
    /// throws.
    /// </summary>
    private bool ReagentIsConnected(Reagent reagent)
    {
        PipeConfig matchingConnection = correctConfigs.Find(x => x.reagent == reagent);
        return matchingConnection.ConfigurationMatches();
    }

    private void OnPipesConnect()
    {
        AudioController.Instance.PlaySoundWithPitch($"Orb_Lofi {(int)currentReagent + 1}", 1, 0.3f);

        fillButton.GetComponent<SpriteRenderer>().sprite = fillEnabled;
        fillButton.enabled = true;

        StartCoroutine(Flicker());
    }

    private void NextReagent()
    {
        StopFillAudio();

        // Completion is handled before the clamp, so KrakenTears stays current afterwards and
        // Update then stops on the completed flag.
        if (currentReagent == Reagent.KrakenTears)
        {
            completed = true;
            DisplayComplete();
        }

        // The clamp keeps the value a valid enum member after the last reagent.
        currentReagent = (Reagent)Mathf.Clamp((int)currentReagent + 1, 0, (int)Reagent.KrakenTears);
        // Aims at the next reagent's tier and keeps the riser stopped until the button is pressed
        // again; SetTier resets fillProgress to 1 when the tier changes.
        liquidRiser.SetTier((int)currentReagent + 1, FILL_SPEED, false);
        liquidRiser.enabled = false;

        StartCoroutine(Flicker());

        fillButton.enabled = false;
        fillButton.GetComponent<SpriteRenderer>().sprite = fillDisabled;
        anim.SetBool("filling", false);
    }

    private void OnFillButtonDown()
    {
        // Pressing does nothing unless the current reagent's pipes match.
        if (ReagentIsConnected(currentReagent))
        {
            liquidRiser.enabled = true;
            anim.SetBool("filling", true);

            PlayFillAudio();
        }
    }

    private void OnFillButtonUp()
    {
        liquidRiser.enabled = false;
        anim.SetBool("filling", false);

        StopFillAudio();
    }

    private void PlayFillAudio()
    {
        // The main AudioSource's volume works as the fill sound's switch; StopFillAudio sets it
        // back to 0 rather than stopping it.
        GetComponent<AudioSource>().volume = 0.6f;

        AudioClip secondaryClip = null;
        // DragonBile uses only the main source; the later reagents add a second clip.
        switch (currentReagent)
        {
            case Reagent.DragonBile:
                secondaryClip = null;
                break;
            case Reagent.SphinxMilk:
                secondaryClip = fillAudio2;
                break;
            case Reagent.KrakenTears:
                secondaryClip = fillAudio3;
                break;
        }

        if (secondaryClip != null)
        {
            secondaryAudio.clip = secondaryClip;
            secondaryAudio.Play();
            secondaryAudio.volume = 0.8f;
        }
    }

    private void StopFillAudio()
    {
        GetComponent<AudioSource>().volume = 0;

        secondaryAudio.Stop();

        // Silent during the first second after load, when Awake can reach this through
        // NextReagent.
        if (Time.timeSinceLevelLoad > 1)
        {
            AudioController.Instance.PlaySoundAtLimitedFrequency("PotionMachine_Off", 0.5f, 1, 1, "");
        }
    }

    private void SetScreenVisible(bool visible)
    {
        screen.SetActive(visible);
    }

    /// <summary>
    /// Waits 0.2 s, then toggles the screen off, on, off and on at FILL_SPEED (0.1 s) intervals,
    /// ending visible, about 0.5 s in all.
    /// </summary>
    private IEnumerator Flicker()
    {
        yield return new WaitForSeconds(0.2f);

        SetScreenVisible(false);
        yield return new WaitForSeconds(FILL_SPEED);

        SetScreenVisible(true);
        yield return new WaitForSeconds(FILL_SPEED);

        SetScreenVisible(false);
        yield return new WaitForSeconds(FILL_SPEED);

        SetScreenVisible(true);
    }
}
