/*
 * Shows up to two win markers per side; ShowMarkers(1, 2) turns on the first player marker and
 * both opponent markers. Each list needs at least two entries.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackFighter
{
  public class RoundMarkers : MonoBehaviour
  {
    public static RoundMarkers instance;

    [SerializeField]
    private List<SpriteRenderer> playerMarkers;
    [SerializeField]
    private List<SpriteRenderer> opponentMarkers;

    private void Awake()
    {
      instance = this;
    }

    public void ShowMarkers(int playerWins, int opponentWins)
    {
      for (int i = 0; i < 2; i++)
      {
        playerMarkers[i].enabled = playerWins > i;
        opponentMarkers[i].enabled = opponentWins > i;
      }
    }
  }
}
