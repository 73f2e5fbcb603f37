// The example host: does the loader's and the game's part for the plug-in on the stand-ins in
// stubs/. It builds the scene, creates the plug-in as BepInEx does, and runs commands given one a
// line (see README.md).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using GameNetcodeStuff;
using LethalConfig;
using LethalConfig.ConfigItems;
using MyMonsterMod;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace ExampleHost
{
    public class GameHost
    {
        /// <summary>
        /// Length of one simulated frame in seconds. Wait turns a duration into whole frames of
        /// this size, so "wait 1" runs 50 engine steps.
        /// </summary>
        public const float FrameTime = 0.02f;

        public readonly PlayerControllerB Player;
        public readonly StartOfRound Round;
        public readonly TimeOfDay Clock = new TimeOfDay();
        public readonly InputAction Move;
        /// <summary>
        /// The scrap the player holds right now. Hold sets it and Drop clears it, so there is at
        /// most one at a time.
        /// </summary>
        public GrabbableObject Held;

        /// <summary>A fresh scene: the local player, the moons, the time, lights; then the plug-in.</summary>
        public GameHost()
        {
            StandInEngine.Reset();
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
            // The first binding is the composite head and the next four are its parts. Show skips
            // bindings flagged isComposite, so it prints the four keys and the gamepad stick but
            // not the head.
            Move = new InputAction("Move",
                new InputBinding { name = "WASD", path = "2DVector", isComposite = true },
                new InputBinding { name = "up", path = "<Keyboard>/w", isPartOfComposite = true },
                new InputBinding { name = "down", path = "<Keyboard>/s", isPartOfComposite = true },
                new InputBinding { name = "left", path = "<Keyboard>/a", isPartOfComposite = true },
                new InputBinding { name = "right", path = "<Keyboard>/d", isPartOfComposite = true },
                new InputBinding { path = "<Gamepad>/leftStick" });
            // Registers the asset as the project-wide actions, so code that looks actions up
            // through InputSystem.actions finds Move.
            InputSystem.actions = new InputActionAsset(Move);

            Player = new GameObject("Player").AddComponent<PlayerControllerB>();
            Player.playerActions = new PlayerActions
            {
                Movement = new PlayerActions.MovementActions { Look = new InputAction("Look", new InputBinding { path = "<Mouse>/delta" }) }
            };
            // RansomInfection reaches the player through this chain
            // (GameNetworkManager.Instance.localPlayerController). That is how it reads the held
            // object and whether the player is dead.
            GameNetworkManager.Instance = new GameNetworkManager { localPlayerController = Player };

            string[] moons = { "41 Experimentation", "220 Assurance", "8 Titan", "71 Gordion", "21 Offense" };
            // The names keep their leading numbers here. Land strips them, so "land titan" finds
            // "8 Titan".
            Round = new StartOfRound { levels = moons.Select(name => new SelectableLevel { PlanetName = name }).ToArray() };
            StartOfRound.Instance = Round;
            TimeOfDay.Instance = Clock;

            for (int i = 0; i < 4; i++)
                AddLight($"FacilityLight{i}", new Vector3(i * 10f, -150f, 0f), new Color(1f, 0.9f, 0.7f));
            AddLight("OutsideLight", new Vector3(0f, 20f, 0f), Color.white);

            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        }

        private static void AddLight(string name, Vector3 position, Color color)
        {
            Light light = new GameObject(name).AddComponent<Light>();
            light.transform.position = position;
            light.color = color;
        }

        public void Run(string line)
        {
            // Empty entries are dropped, so repeated spaces do not shift the arguments. A blank
            // line does nothing.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            try
            {
                // A missing argument indexes past the end of words and a malformed number fails to
                // parse. The catch below reports both; for example "hour" with no value prints
                // "bad command".
                switch (words[0])
                {
                    case "scene": SceneManager.LoadScene(words[1]); break;
                    case "seed": UnityEngine.Random.InitState(int.Parse(words[1])); break;
                    case "land": Land(words[1], words.Length > 2 && words[2] == "eclipsed"); break;
                    // RansomInfection ends a running infection on its next Update while the ship
                    // is not landed. That ending gives no cure and no jumpscare.
                    case "leave": Round.shipHasLanded = false; break;
                    case "hour": Clock.hour = int.Parse(words[1]); break;
                    // Loot is marked as in the ship room, so CaptureLootValue counts it towards
                    // the ransom base. Scrap made by Hold is not.
                    case "loot": AddScrap(int.Parse(words[1])).isInShipRoom = true; break;
                    case "hold": Hold(int.Parse(words[1])); break;
                    case "drop": Drop(); break;
                    // Any word other than "yes" puts the player outside.
                    case "inside": Player.isInsideFactory = words[1] == "yes"; break;
                    // Key returns null for an unknown name, so the press is skipped after the
                    // message.
                    case "press": Key(words[1])?.Press(); break;
                    case "release": Key(words[1])?.Release(); break;
                    case "mouse": Mouse.current.delta.Set(new Vector2(Number(words[1]), Number(words[2]))); break;
                    case "wait": Wait(Number(words[1])); break;
                    case "menu": Menu(); break;
                    case "set": Set(words[1], words[2]); break;
                    case "show": Show(); break;
                    default: Console.WriteLine($"unknown command: {line}"); break;
                }
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
            {
                // Only these three exception types are turned into a message. Anything else thrown
                // by a command, including from the plug-in during a wait, leaves Run and ends the
                // input loop in Main.
                Console.WriteLine($"bad command: {line} ({e.Message})");
            }
        }

        /// <summary>
        /// The invariant culture makes "0.5" parse with a dot whatever the machine's locale is.
        /// </summary>
        private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

        public void Wait(float seconds)
        {
            // The frame count is the rounded ratio: 1 second gives 50 steps. A zero or negative
            // duration gives no steps.
            for (int frames = (int)Math.Round(seconds / FrameTime); frames > 0; frames--)
                StandInEngine.Step(FrameTime);
        }

        private void Land(string moon, bool eclipsed)
        {
            // Leading digits and spaces are trimmed before a case-insensitive compare, so "220
            // Assurance" matches "assurance". The first match in levels wins.
            SelectableLevel level = Round.levels.FirstOrDefault(l =>
                l.PlanetName.TrimStart("0123456789 ".ToCharArray()).Equals(moon, StringComparison.OrdinalIgnoreCase));
            if (level == null)
            {
                Console.WriteLine($"no moon named {moon}");
                return;
            }
            // Any third word other than "eclipsed" lands with no weather.
            level.currentWeather = eclipsed ? LevelWeatherType.Eclipsed : LevelWeatherType.None;
            Round.currentLevel = level;
            Round.shipHasLanded = true;
        }

        /// <summary>
        /// The new scrap is neither held nor in the ship room; callers set those flags themselves.
        /// </summary>
        private static GrabbableObject AddScrap(int value)
        {
            GrabbableObject item = new GameObject("Scrap").AddComponent<GrabbableObject>();
            item.itemProperties = new Item { isScrap = true };
            item.scrapValue = value;
            return item;
        }

        /// <summary>
        /// Dropping first keeps one held item. The old item stays in the scene with isHeld false,
        /// which is what RansomInfection looks for when it sells dropped scrap. For example, "hold
        /// 40" then "drop" during an infection pays 40 times the sell multiplier on the next frame.
        /// </summary>
        private void Hold(int value)
        {
            Drop();
            Held = AddScrap(value);
            Held.isHeld = true;
            Player.currentlyHeldObjectServer = Held;
        }

        private void Drop()
        {
            if (Held == null) return;
            Held.isHeld = false;
            Player.currentlyHeldObjectServer = null;
            Held = null;
        }

        /// <summary>
        /// Looks up the Keyboard property named after the word plus "Key" by reflection: "w" reads
        /// wKey and "space" reads spaceKey. The match is case-sensitive, so "W" finds nothing.
        /// </summary>
        private static ButtonControl Key(string name)
        {
            PropertyInfo key = typeof(Keyboard).GetProperty(name + "Key");
            if (key == null) Console.WriteLine($"no key named {name}");
            return (ButtonControl)key?.GetValue(Keyboard.current);
        }

        private static void Menu()
        {
            // Entries print in the order the plug-in added them to the menu.
            foreach (BaseConfigItem item in LethalConfigManager.Items)
            {
                ConfigEntryBase entry = item.BaseConfigEntry;
                Console.WriteLine($"{entry.Definition.Section} / {entry.Definition.Key} = {entry.BoxedValue}");
            }
        }

        private static void Set(string key, string value)
        {
            // The first entry whose key matches exactly is taken, whatever its section.
            ConfigEntryBase entry = LethalConfigManager.Items.Select(i => i.BaseConfigEntry).FirstOrDefault(e => e.Definition.Key == key);
            if (entry == null)
            {
                Console.WriteLine($"no setting named {key}");
                return;
            }
            // Enum.Parse accepts a member name (case-sensitive) or a number. An unknown name, or a
            // setting that is not an enum, throws ArgumentException, which Run reports. Assigning
            // a different value through BoxedValue saves the config file and raises
            // SettingChanged.
            entry.BoxedValue = Enum.Parse(entry.SettingType, value);
            Console.WriteLine($"{entry.Definition.Section} / {key} = {entry.BoxedValue}");
        }

        private void Show()
        {
            Console.WriteLine($"player: health {Player.health}, dead {Player.isPlayerDead}, sprint {Player.sprintMeter:0.00}");
            if (GUI.drawnThisFrame.Count > 0)
                Console.WriteLine("gui: " + string.Join(" | ", GUI.drawnThisFrame));
            foreach (Canvas canvas in UnityEngine.Object.FindObjectsOfType<Canvas>())
            {
                // Only enabled graphics on active objects are listed. A canvas with none prints
                // nothing, so a hidden vignette does not show up.
                string shown = string.Join(", ", canvas.transform.GetComponentsInChildren<Graphic>()
                    .Where(g => g.enabled && g.gameObject.activeInHierarchy).Select(Describe));
                if (shown.Length > 0) Console.WriteLine($"overlay {canvas.gameObject.name}: {shown}");
            }
            foreach (Light light in UnityEngine.Object.FindObjectsOfType<Light>())
                Console.WriteLine($"light {light.gameObject.name}: {light.color}");
            // The Look binding has no name, so it prints as "-".
            foreach (InputAction action in new[] { Move, Player.playerActions.Movement.Look })
                foreach (InputBinding binding in action.bindings.Where(b => !b.isComposite))
                    Console.WriteLine($"binding {action.name} {binding.name ?? "-"}: {binding.effectivePath} processors '{binding.overrideProcessors}'");
            foreach (AudioSource source in UnityEngine.Object.FindObjectsOfType<AudioSource>())
                foreach (var (clip, volume) in source.PlayingNow())
                    Console.WriteLine($"sound {clip.name}: volume {volume:0.00}");
        }

        /// <summary>
        /// A Text prints as its quoted text. Any other graphic prints its object name, its size
        /// when non-zero and its sprite's texture size. A popup window prints as "RansomPopup
        /// 260x90".
        /// </summary>
        private static string Describe(Graphic graphic)
        {
            if (graphic is Text label) return $"\"{label.text}\"";
            string sprite = graphic is Image image && image.sprite != null ? $" sprite {image.sprite.texture.width}x{image.sprite.texture.height}" : "";
            Vector2 size = graphic.rectTransform.sizeDelta;
            return graphic.gameObject.name + (size.sqrMagnitude > 0f ? $" {size.x}x{size.y}" : "") + sprite;
        }
    }
}
