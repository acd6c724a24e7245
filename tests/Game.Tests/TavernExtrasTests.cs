using System;
using System.Collections.Generic;
using System.Reflection;
using SaveLoad;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>The tavern's extras: the oven's pie, the conditional objects, the cabin computer's sounds.</summary>
    public class TavernExtrasTests : StandInTest
    {
        private readonly Camera camera;

        public TavernExtrasTests()
        {
            SaveManager.saveFile = new SaveFile();
            InGameOptions.Paused = false;
            FlashbackManager.queuedScene = null;
            FlashbackManager.returningFromFlashback = false;
            FlashbackManager.startingFlashback = false;
            Player.OpenScene("scene1");
            camera = Build<Camera>("Main Camera", Vector2.zero);
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0f, 0f, -10f);
            AddCursor();
        }

        /// <summary>Adds a component to an inactive object, sets its serialized fields, then wakes it as a scene load would.</summary>
        private static T Build<T>(string name, Vector2 at, params object[] fields) where T : Component
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = at;
            T component = go.AddComponent<T>();
            for (int i = 0; i < fields.Length; i += 2)
            {
                Set(component, (string)fields[i], fields[i + 1]);
            }
            go.SetActive(true);
            return component;
        }

        private static GameObject Clickable(string name, Vector2 at)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = at;
            go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            go.AddComponent<SpriteRenderer>();
            return go;
        }

        private void Click(Vector2 world)
        {
            Mouse.Position = camera.WorldToScreenPoint(world);
            Player.Run(3);
            Buttons.Press("Confirm");
            Player.Run(2);
        }

        [Fact]
        public void CrankedOvenBakesTheUncookedPieThenBurnsIt()
        {
            GameData.SetFlagValue(GameData.MainProgressFlag.GameStarted);
            PoweredObject power = Build<PoweredObject>("OvenPower", new Vector2(0f, -30f), "powerLight", new GameObject("OvenLight").AddComponent<SpriteRenderer>());
            GameObject crank = Clickable("_OvenGenerator", new Vector2(-3f, 2f));
            Set(crank.AddComponent<PowerGeneratorInteractable>(), "poweredObjects", new List<GameObject> { power.gameObject });
            Set(crank.GetComponent<PowerGeneratorInteractable>(), "powerLight", crank.GetComponent<SpriteRenderer>());
            Set(crank.GetComponent<PowerGeneratorInteractable>(), "primingAnimation", crank.AddComponent<Animation>());
            crank.SetActive(true);

            ObjectSlot slot = Build<ObjectSlot>("OvenSlot", new Vector2(0f, -30f));
            GameObject pie = new GameObject("UncookedPie");
            pie.SetActive(false);
            slot.currentObject = pie.AddComponent<GrabbableObject>();
            Set(slot.currentObject, "sprite", pie.AddComponent<SpriteRenderer>());
            pie.SetActive(true);

            GameObject ovenObject = new GameObject("Oven");
            ovenObject.SetActive(false);
            ovenObject.AddComponent<AudioSource>();
            GameObject button = Clickable("BakeButton", new Vector2(3f, 2f));
            button.AddComponent<AnimatingSprite>();
            Set(button.AddComponent<GenericButtonInteractable>(), "messageReceiver", ovenObject);
            button.SetActive(true);
            Sprite cooked = new Sprite();
            Sprite burnt = new Sprite();
            TavernOven oven = ovenObject.AddComponent<TavernOven>();
            Set(oven, "bakeButton", button.GetComponent<GenericButtonInteractable>());
            Set(oven, "pieSlot", slot);
            Set(oven, "anim", ovenObject.AddComponent<Animator>());
            Set(oven, "doorAnim", ovenObject.AddComponent<Animation>());
            Set(oven, "cookedPieSprite", cooked);
            Set(oven, "burntPieSprite", burnt);
            Set(oven, "powerSource", power);
            ovenObject.SetActive(true);
            Player.Run(2);

            Click(new Vector2(3f, 2f));
            Player.Run(150);
            Assert.Equal("UncookedPie", pie.name);

            Click(new Vector2(-3f, 2f));
            Player.Run(90);
            Assert.True(power.PoweredOn);
            Click(new Vector2(3f, 2f));
            Player.Run(150);
            Assert.Equal("CookedPie", pie.name);
            Assert.Same(cooked, pie.GetComponent<SpriteRenderer>().sprite);

            Click(new Vector2(3f, 2f));
            Player.Run(150);
            Assert.Equal("BurntPie", pie.name);
            Assert.Same(burnt, pie.GetComponent<SpriteRenderer>().sprite);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void ConditionalHiddenObjectWithItsDefaultSettingShowsOnAStartedGame()
        {
            GameData.SetFlagValue(GameData.MainProgressFlag.GameStarted);
            GameObject hidden = new GameObject("Hidden");
            hidden.SetActive(false);
            Build<ConditionalHiddenObject>("Conditional", Vector2.zero, "hiddenObject", hidden);
            Player.Run(2);

            Assert.True(hidden.activeSelf);
            Assert.Empty(Player.Errors);
        }

        [Fact]
        public void CabinComputerPlaysItsSwitchSoundWhenPoweredOff()
        {
            CabinPoweredNode computer = Build<CabinPoweredNode>("ComputerNode", Vector2.zero);
            GameObject screenPC = new GameObject("ScreenPC");
            Build<Cabin>("Cabin", Vector2.zero, "fireplaceNode", Build<CabinPoweredNode>("FireplaceNode", Vector2.zero), "computerNode", computer,
                "screenPC", screenPC, "lampOn", new GameObject("LampOn"), "lampOff", new GameObject("LampOff"));
            computer.Powered = true;
            Player.Run(90);
            computer.Powered = false;
            Player.Run(2);

            Assert.False(screenPC.activeSelf);
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<AudioSource>(), a => a.isPlaying && a.clip != null && a.clip.name.EndsWith("Breaker_Flip 2"));
        }
    }
}
