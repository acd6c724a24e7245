/*
 * Fights the Vurm boss battle to its end and checks what showed up along the way. Each turn the
 * test waits for control, records the head's phase, any gas on the grid, the midriffs and the
 * named adds, then plays the turn. When the battle is over it checks the collected values.
 * PlayTurn relies on Target to find an enemy with a free neighbouring space and on PlayerTurn to
 * stop sending input once control passes away. If nothing can be struck, it ends the turn by
 * clicking the spot the test gives the end-turn button.
 */
using System.Collections.Generic;
using System.Reflection;
using FlashbackSurvivor;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>The burrowing boss of the boss rush, fought through its four phases.</summary>
    public class SurvivorVurmTests : SurvivorTest
    {
        /// <summary>
        /// Stops at the first cell with gas; a grid with no gas anywhere returns false only after
        /// every cell is checked.
        /// </summary>
        private static bool HasGas(GridManager g)
        {
            for (int x = 0; x < g.width; x++)
            {
                for (int y = 0; y < g.height; y++)
                {
                    if (g.grid[x, y].HasGas)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private bool PlayerTurn()
        {
            // True only when the battle is running, no enemy turn or dialogue is under way, and at
            // least one living survivor still has orders.
            return units.BattleStarted && !units.BattleEnded && !units.IsEnemyTurn && !DialogueHandler.instance.interactionOccurring
                && units.team.Exists(u => u != null && !u.IsDead && !u.CompletedOrders);
        }

        /// <summary>An enemy the player may strike (the head only once it stays up), with a free space beside it.</summary>
        private EnemyUnit Target(out GridSpace stand)
        {
            // Stays null when no enemy qualifies, so callers must check the returned enemy before
            // using stand.
            stand = null;
            foreach (EnemyUnit enemy in units.enemyTeam)
            {
                if (enemy == null || enemy.IsDead || !enemy.gameObject.activeInHierarchy || !enemy.CanTarget() || enemy.currentSpace == null)
                {
                    continue;
                }
                // The first space one step away in the cross pattern that is empty and has no
                // spikes; an enemy with no such space is skipped, not returned.
                stand = grid.GetSpacesInCross(enemy.currentSpace, 1).Find(s => s.occupyingUnit == null && !s.hasSpikes);
                if (stand != null)
                {
                    return enemy;
                }
            }
            return null;
        }

        /// <summary>Each survivor walks up to an enemy and strikes it; with nothing to strike the turn is ended.</summary>
        private void PlayTurn()
        {
            // Loops over a copy, so changes to units.team during the turn do not disturb the loop.
            foreach (Unit unit in new List<Unit>(units.team))
            {
                // PlayerTurn is checked again for each unit, because an earlier strike can end the
                // battle or hand the turn away.
                if (unit == null || unit.IsDead || unit.CompletedOrders || !PlayerTurn())
                {
                    continue;
                }
                EnemyUnit target = Target(out GridSpace stand);
                if (target == null)
                {
                    // With nothing to strike, the survivors still waiting are left for the
                    // end-turn click below.
                    break;
                }
                Click(unit.transform.position);
                Click(stand.transform.position);
                // Waits until both the grid cell and the drawn position match the chosen space, so
                // the attack click does not land mid-walk.
                Player.RunUntil(() => unit.currentSpace == stand && (Vector2)unit.transform.position == (Vector2)stand.transform.position, 300);
                Player.Run(10);
                Click(target.transform.position);
                // The strike is done when the unit has no orders left, or the battle ends at once.
                Player.RunUntil(() => unit.CompletedOrders || units.BattleEnded, 900);
                Player.Run(20);
            }
            if (PlayerTurn())
            {
                // Same point the test gives EndTurnButtonAt, so this click ends the turn.
                Click(new Vector2(-3f, 3f));
            }
        }

        [Fact]
        public void VurmRisesInFourPhasesOfGasMidriffsAndAddsThenFallsAndTheBossRushMovesOn()
        {
            Begin("flashback_survivor_6", 16, 11);
            List<Unit> team = new List<Unit>();
            string[] names = { "Survivor", "Rocky", "Scout", "Ranger" };
            for (int i = 0; i < names.Length; i++)
            {
                team.Add(MakeUnit<Unit>(names[i], names[i].ToLower(), true, 2 + i, 5, 40, 1, 99, 9999));
            }
            VurmHeadEnemy head = MakeUnit<VurmHeadEnemy>("Vurm", "vurm", false, 7, 5, 0, 1, 1, 50);
            VurmTailEnemy tail = MakeUnit<VurmTailEnemy>("VurmTail", "vurm_tail", false, 12, 5, 6, 1, 1, 1,
                t => Set(t, "snoutParticles", new GameObject("Snout").AddComponent<ParticleSystem>()));
            GameObject panel = new GameObject("UnitPanel");
            Start<Scene6Sequencer>("flashback_survivor_7", team, new List<EnemyUnit> { head, tail }, new List<string> { "Survivor", "Rocky" }, scene =>
            {
                Set(scene, "unitPanel", panel);
                Set(scene, "initialMidriffSpaces", new List<GridSpace>());
            });
            // Puts the end-turn button where PlayTurn clicks when no target is left.
            EndTurnButtonAt(new Vector2(-3f, 3f));
            Assert.True(Player.RunUntil(() => units.BattleStarted, 1200), Errors());

            HashSet<VurmMidriffEnemy> midriffs = new HashSet<VurmMidriffEnemy>();
            bool gasSeen = false;
            HashSet<string> adds = new HashSet<string>();
            List<int> phases = new List<int>();
            // Caps the loop at 40 turns and leaves it as soon as the next scene has loaded.
            for (int turn = 0; turn < 40 && SceneLoader.CurrentScene != "flashback_survivor_7"; turn++)
            {
                Assert.True(Player.RunUntil(() => PlayerTurn() || units.BattleEnded, 6000), "turn " + turn + ": " + Errors());
                if (units.BattleEnded)
                {
                    break;
                }
                Player.Run(30);
                // Phases are stored in the order first seen, so the final equality checks the
                // sequence 0 to 4 as well as the set.
                if (!phases.Contains(head.Phase))
                {
                    phases.Add(head.Phase);
                }
                // Once gas has been seen, the flag stays true for the rest of the loop.
                gasSeen |= HasGas(grid);
                foreach (EnemyUnit e in units.enemyTeam)
                {
                    if (e is VurmMidriffEnemy midriff)
                    {
                        // The HashSet counts a midriff once, even though it is seen over many
                        // turns.
                        midriffs.Add(midriff);
                    }
                    else if (e is RadRatEnemy || e is GunbotEnemy)
                    {
                        // Adds are collected by name, and the name is what the assertions below
                        // match.
                        adds.Add(e.name);
                    }
                }
                PlayTurn();
            }
            // The battle ending and the next scene loading are separate steps, so the test waits
            // for the scene.
            Assert.True(Player.RunUntil(() => SceneLoader.CurrentScene == "flashback_survivor_7", 4000), Errors());
            Assert.Equal(new List<int> { 0, 1, 2, 3, 4 }, phases);
            Assert.True(gasSeen);
            // A midriff rose in each of the first three phases and fell with its other half.
            Assert.Equal(3, midriffs.Count);
            Assert.All(midriffs, m => Assert.True(m.IsDead && m.otherPiece == null));
            Assert.Contains("Radder Rat", adds);
            Assert.Contains("RadBot", adds);
            Assert.True(head.IsDead);
            // The tail is checked as disabled, not dead.
            Assert.False(tail.enabled);
            Assert.True(Player.Errors.Count == 0, Errors());
            Assert.Contains("flashback_survivor_6", GameData.SurvivorData.progressFlags);
        }
    }
}
