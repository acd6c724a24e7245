using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    public class ComponentTests : StandInTest
    {
        /// <summary>A timed behaviour that counts its ticks.</summary>
        private class CountingTimer : TimedBehaviour
        {
            public int ticks;

            protected override void OnTimerReached()
            {
                ticks++;
            }
        }

        /// <summary>Stands where a Unit would: records the attack's completion message.</summary>
        private class AttackReceiver : MonoBehaviour
        {
            /// <summary>
            /// -1 marks "never called", since Time.time is never negative.
            /// </summary>
            public float completedAt = -1f;

            /// <summary>
            /// Private and never called here: only a message sent to this object by name can reach
            /// it.
            /// </summary>
            private void AttackAnimationComplete()
            {
                completedAt = Time.time;
            }
        }

        public ComponentTests()
        {
            Player.OpenScene("scene1");
        }

        [Fact]
        public void EasedAlphaReachesItsTargetAndStops()
        {
            SpriteRenderer sprite = new GameObject("fade").AddComponent<SpriteRenderer>();
            LerpAlpha fade = sprite.gameObject.AddComponent<LerpAlpha>();

            fade.intendedAlpha = 0f;
            Player.Run(10);
            // After 10 frames the alpha is between its start and its target; after 120 it is
            // exactly 0, so the eased fade finishes instead of only approaching it.
            Assert.InRange(sprite.color.a, 0.01f, 0.99f);
            Player.Run(110);
            Assert.Equal(0f, sprite.color.a);
        }

        [Fact]
        public void LinearAlphaAtMaxSpeedIsSetAtOnceEvenWhenTimeStands()
        {
            SpriteRenderer sprite = new GameObject("overlay").AddComponent<SpriteRenderer>();
            LinearLerpAlpha fade = sprite.gameObject.AddComponent<LinearLerpAlpha>();
            // With time stopped, only a change that skips scaled time can show within one frame.
            Time.timeScale = 0f;

            fade.LerpTo(0.25f, float.MaxValue);
            Player.Frame();

            Assert.Equal(0.25f, sprite.color.a);
        }

        [Fact]
        public void SecondaryPositionGoesOutAndComesBack()
        {
            GameObject panel = new GameObject("panel");
            panel.transform.position = new Vector3(1f, 2f, 0f);
            SecondaryPosition secondary = panel.AddComponent<SecondaryPosition>();
            typeof(SecondaryPosition).GetField("secondaryOffset", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(secondary, new Vector2(0f, -5f));
            Player.Frame();

            secondary.GoToSecondaryPosition();
            Player.Run(180);
            // The original (1, 2) plus the offset (0, -5) gives (1, -3).
            Assert.Equal(new Vector3(1f, -3f, 0f), panel.transform.position);

            secondary.GoToOriginalPosition(true);
            // Passing true returns the panel at once, with no frame run.
            Assert.Equal(new Vector3(1f, 2f, 0f), panel.transform.position);
        }

        [Fact]
        public void TimedBehaviourTicksAtItsInterval()
        {
            GameObject spawner = new GameObject("timer");
            spawner.SetActive(false);
            CountingTimer timer = spawner.AddComponent<CountingTimer>();
            // Set while the object is inactive so the timer starts with the 0.5 interval.
            timer.originalFrequency = 0.5f;
            spawner.SetActive(true);

            // 29 frames fall before the first interval ends; by 121 frames four ticks have come.
            Player.Run(29);
            Assert.Equal(0, timer.ticks);
            Player.Run(92);
            Assert.Equal(4, timer.ticks);
        }

        [Fact]
        public void RecursiveSortingOrderKeepsTheRelativeOrder()
        {
            GameObject root = new GameObject("root");
            SpriteRenderer back = new GameObject("back").AddComponent<SpriteRenderer>();
            SpriteRenderer front = new GameObject("front").AddComponent<SpriteRenderer>();
            back.transform.SetParent(root.transform);
            front.transform.SetParent(back.transform);
            back.sortingOrder = 3;
            front.sortingOrder = 7;
            RecursiveSortingOrder sorting = root.AddComponent<RecursiveSortingOrder>();

            sorting.SetSortingOrder(20, "UI");

            Assert.Equal(20, back.sortingOrder);
            // back goes from 3 to 20 and front keeps its gap of 4: 7 - 3 = 4, so 20 + 4 = 24; the
            // layer is applied down the hierarchy as well.
            Assert.Equal(24, front.sortingOrder);
            Assert.Equal("UI", front.sortingLayerName);
        }

        [Fact]
        public void SurvivorAttackAnimationSendsItsCompletionToTheUnit()
        {
            AttackReceiver unit = new GameObject("unit").AddComponent<AttackReceiver>();
            GameObject body = new GameObject("body");
            body.transform.SetParent(unit.transform);
            FlashbackSurvivor.SurvivorAnimationController anim = body.AddComponent<FlashbackSurvivor.SurvivorAnimationController>();
            FlashbackSurvivor.GridSpace target = new GameObject("[ 1, 0 ]").AddComponent<FlashbackSurvivor.GridSpace>();
            target.transform.position = new Vector3(1f, 0f, 0f);

            anim.Attack(target, false);
            Player.Run(20);
            Assert.Equal(-1f, unit.completedAt);
            Player.Run(40);

            // The message reaches the parent unit about half a second after the attack began, and
            // not within the first 20 frames.
            Assert.InRange(unit.completedAt, 0.49f, 0.52f);
        }

        [Fact]
        public void HeadRotatorTurnsTowardItsTarget()
        {
            HeadRotator head = new GameObject("head").AddComponent<HeadRotator>();

            head.TrackPoint(new Vector2(10f, 2f));
            Player.Run(120);

            // atan2(2, 10) is about 11.31 degrees; after 120 frames the head's z angle must match
            // to two decimal places.
            Assert.Equal(Mathf.Atan2(2f, 10f) * Mathf.Rad2Deg, head.transform.localEulerAngles.z, 2);
        }
    }
}
