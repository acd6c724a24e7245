/*
 * Scripts map-level story beats from progress flags and the saved node. Awake moves a save sitting
 * on the end node of a finished part to the start node of the next part. Start launches intro
 * dialogue when the scene loads at certain nodes. OnMovingToNode, run through
 * MapNodeManager.RunMapSequencesForNode, plays node-specific sequences. OnMovingToNode and both
 * dialogue sequences turn node selection off while they run and back on at the end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSurvivor
{
	public class MapSequences : MonoBehaviour
	{
		[SerializeField]
		private PlayerMapMovement player;
		[SerializeField]
		private AutoScrollText modWindow;

		[Header("Node References")]
		[SerializeField]
		private MapNode part1StartNode;
		[SerializeField]
		private MapNode part1EndNode;
		[SerializeField]
		private MapNode part2StartNode;
		[SerializeField]
		private MapNode part2EndNode;
		[SerializeField]
		private MapNode aliensNode1;
		[SerializeField]
		private MapNode bossRushStartNode;
		[SerializeField]
		private MapNode bossRushEndNode;
		[SerializeField]
		private MapNode hardcoreStartNode;

		private void Awake()
		{
			// Runs in Awake so the rewritten overworldNodeId and facing are in place before any
			// Start in the scene runs.
			player.startNode = part1StartNode;
			// Each redirect needs the finishing flag set, the next part's flag unset and the save
			// on the end node. For example, Part1Complete without flashback_survivor_3 at
			// part1EndNode moves the save to part2StartNode, facing down.
			if (GameData.SurvivorData.progressFlags.Contains("Part1Complete") &&
				!GameData.SurvivorData.progressFlags.Contains("flashback_survivor_3") &&
				GameData.SurvivorData.overworldNodeId == part1EndNode.saveLoadID)
			{
				GameData.SurvivorData.overworldNodeId = part2StartNode.saveLoadID;
				GameData.SurvivorData.overworldFacing = Facing.Down;
			}

			if (GameData.SurvivorData.progressFlags.Contains("flashback_survivor_4") &&
				!GameData.SurvivorData.progressFlags.Contains("flashback_survivor_6") &&
				GameData.SurvivorData.overworldNodeId == part2EndNode.saveLoadID)
			{
				GameData.SurvivorData.overworldNodeId = bossRushStartNode.saveLoadID;
				GameData.SurvivorData.overworldFacing = Facing.Up;
			}

			if (GameData.SurvivorData.progressFlags.Contains("flashback_survivor_7") &&
				!GameData.SurvivorData.progressFlags.Contains("flashback_survivor_9") &&
				GameData.SurvivorData.overworldNodeId == bossRushEndNode.saveLoadID)
			{
				GameData.SurvivorData.overworldNodeId = hardcoreStartNode.saveLoadID;
				GameData.SurvivorData.overworldFacing = Facing.Up;
			}
		}

		private void Start()
		{
			// These checks read the node that Awake may have rewritten, so a redirect to
			// part2StartNode leads straight into the part 2 dialogue.
			if (GameData.SurvivorData.progressFlags.Contains("Part1Complete") &&
				GameData.SurvivorData.overworldNodeId == part2StartNode.saveLoadID)
			{
				StartCoroutine(StartPart2Sequence());
			}

			if (GameData.SurvivorData.progressFlags.Contains("flashback_survivor_3") &&
				GameData.SurvivorData.overworldNodeId == aliensNode1.saveLoadID)
			{
				StartCoroutine(PostAliensEncounterSequence());
			}
		}

		public IEnumerator OnMovingToNode(MapNode node)
		{
            MapController.instance.nodeSelectionEnabled = false;
            // Dispatch is by the node's GameObject name; nodes without a case just pass through
            // and re-enable selection.
            switch (node.name)
            {
                case "AliensEncounter1":
					string localizedUnpackingAssets = Localization.LocalizeText("Unpacking assets");
					string localizedDownloadingUpdate = Localization.LocalizeText("Downloading update");
					// The fake download log appears only before the flashback_survivor_3 flag is
					// recorded. The two prefixes are localized once and reused for every
					// percentage line.
					if (!GameData.SurvivorData.progressFlags.Contains("flashback_survivor_3"))
					{
						List<string> fakeLoadingText = new List<string>()
						{
							"Loading mod assets for 'the_crypton_invasion.mod'",
							localizedDownloadingUpdate + " 1.1 0%",
							localizedDownloadingUpdate + " 1.1 1%",
							localizedDownloadingUpdate + " 1.1 2%",
							localizedDownloadingUpdate + " 1.1 4%",
							localizedDownloadingUpdate + " 1.1 10%",
							localizedDownloadingUpdate + " 1.1 26%",
							localizedDownloadingUpdate + " 1.1 51%",
							localizedDownloadingUpdate + " 1.1 99%",
							localizedDownloadingUpdate + " 1.1 100%",
							localizedUnpackingAssets + " 0%",
							localizedUnpackingAssets + " 1%",
							localizedUnpackingAssets + " 4%",
							"dialog.txt",
							localizedUnpackingAssets + " 6%",
							"crypton_spacship.model",
							localizedUnpackingAssets + " 10%",
							localizedUnpackingAssets + " 25%",
							"crypton.stats",
							localizedUnpackingAssets + " 31%",
							localizedUnpackingAssets + " 49%",
							localizedUnpackingAssets + " 60%",
							"bridge.scene",
							localizedUnpackingAssets + " 64%",
							localizedUnpackingAssets + " 65%",
							"crypton.npc",
							localizedUnpackingAssets + " 79%",
							localizedUnpackingAssets + " 100%",
						};
						yield return StartCoroutine(ModWindowSequence(fakeLoadingText));
					}
					break;
				default:
					break;
            }

            MapController.instance.nodeSelectionEnabled = true;
		}

		public IEnumerator ModWindowSequence(List<string> loadingText)
		{
			AudioController.Instance.PlaySound("Load_Mod");
			modWindow.gameObject.SetActive(true);
			modWindow.StartScroll(loadingText);
			// Blocks the caller until AutoScrollText stops scrolling, then hides the window.
			yield return new WaitUntil(() => !modWindow.scrolling);
			modWindow.gameObject.SetActive(false);
		}

		private IEnumerator StartPart2Sequence()
		{
			// Selection stays off through the delay and through the dialogue, whose only speaker
			// is the player, and returns once DialogueHandler finishes.
			MapController.instance.nodeSelectionEnabled = false;
			yield return new WaitForSeconds(2);
			DialogueHandler.instance.RunEventById("FlashbackPart2Start", new List<DialogueSpeaker>() { player.GetComponentInChildren<DialogueSpeaker>() });
			yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);
			MapController.instance.nodeSelectionEnabled = true;
		}

		private IEnumerator PostAliensEncounterSequence()
		{
			// Same pattern as the part 2 intro, with a one-second delay and a different dialogue
			// event.
			MapController.instance.nodeSelectionEnabled = false;
			yield return new WaitForSeconds(1);
			DialogueHandler.instance.RunEventById("FlashbackPart2MapAliens", new List<DialogueSpeaker>() { player.GetComponentInChildren<DialogueSpeaker>() });
			yield return new WaitUntil(() => !DialogueHandler.instance.interactionOccurring);
			MapController.instance.nodeSelectionEnabled = true;
		}
	}
}
