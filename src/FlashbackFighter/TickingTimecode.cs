/*
 * Shows a clock counting up from startTime while the game isn't paused, next to a fixed length, as
 * mm:ss / mm:ss.
 */
using UnityEngine;
using TMPro;

namespace FlashbackFighter
{
  public class TickingTimecode : MonoBehaviour
  {
    public float startTime;
    public float length;
    private TextMeshPro text;
    private float time;

    void Start()
    {
      time = startTime;
      text = GetComponent<TextMeshPro>();
    }

    void Update()
    {
      if (InGameOptions.Paused)
        return;
      time += Time.deltaTime;
      text.text = ToTimecode(time) + " / " + ToTimecode(length);
    }

    private string ToTimecode(float time)
    {
      // Rounds to whole seconds first, e.g. 125.6 becomes 126, shown as 02:06.
      int progress = Mathf.RoundToInt(time);
      int minutes = progress / 60;
      int seconds = progress % 60;
      return minutes.ToString("00") + ":" + seconds.ToString("00");
    }
  }
}
