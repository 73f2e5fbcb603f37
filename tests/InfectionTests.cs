/*
 * Drives the example host through a Ransom infection and checks what the player sees, hears and
 * controls until the infection ends. Most tests start from Summon, so that Infect summons Ransom
 * with J and is hit on Titan with 1000 in loot. Each later "wait" advances the host in game
 * seconds. Settings changed with "set" take effect only after Restart, so tests that change a
 * preset halfway restart before infecting again.
 */
using System.Linq;
using MyMonsterMod;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Ransom.Tests
{
    public class InfectionTests
    {
        /// <summary>
        /// Effective paths include any binding override, so these arrays show what each binding
        /// slot really does.
        /// </summary>
        private static string[] Paths(InputAction action) => action.bindings.Select(b => b.effectivePath).ToArray();

        [Fact]
        public void DroppedScrapPaysTheRansomFromTheLootAndCuresWithAFullHealWhenGambling()
        {
            // Gambling lowers the ransom to 12% of the loot and the damage to 15, so 1000 in loot
            // asks for 120 and health falls from 100 to 85.
            using var game = new TestGame(TestGame.Summon + "[Modifiers]\nAfterShock = On\nLetsGoGambling = On\n");
            game.Infect();
            RansomInfection infection = TestGame.Find<RansomInfection>();
            Assert.True(infection.IsInfectionActive);
            Assert.Equal(85, game.Host.Player.health);
            Assert.Equal(1, TestGame.Shown("Vignette"));
            Assert.Contains("PAY 120 SCRAP", TestGame.Find<UnityEngine.UI.Text>().text);
            game.Run("set InfectionMusicVolume Quieter", "wait 0.02");
            // Quieter halves the infection music, so it is expected at volume 0.5 once the setting
            // has had a frame to apply.
            Assert.Contains(("infection", 0.5f), TestGame.Sounds());

            game.Run("hold 100", "wait 0.1");
            GrabbableObject sold = game.Host.Held;
            // Dropping the held item sells it: its scrap value goes to zero, and the 125 it
            // fetched covers the 120 asked, which ends the infection with a full heal.
            game.Run("drop", "wait 0.02");
            Assert.Equal(0, sold.scrapValue);
            Assert.Contains("sold for 125, 125/120 paid", game.Log);
            Assert.False(infection.IsInfectionActive);
            Assert.Equal(100, game.Host.Player.health);
            Assert.Contains(("cure", 1f), TestGame.Sounds());
            Assert.DoesNotContain(TestGame.Sounds(), s => s.clip == "infection");
            Assert.Equal(0, TestGame.Shown("Vignette") + TestGame.Shown("RansomPopup"));
        }

        [Fact]
        public void RunningOutOfTimeEndsInTheDeathJumpscareAndThenDeath()
        {
            // Keys added after Summon fall under its last section, General Settings, so
            // InfectionTimer needs no header while ScreenEdgeNoise needs [Visual].
            using var game = new TestGame(TestGame.Summon + "InfectionTimer = ThinkFaster\n[Visual]\nScreenEdgeNoise = Off\n");
            game.Infect();
            RansomInfection infection = TestGame.Find<RansomInfection>();
            game.Run("wait 44");
            Assert.True(infection.IsInfectionActive);

            // Still active after 44 seconds but over within two more, which places the ThinkFaster
            // timer between 44 and 46 seconds.
            Assert.True(game.WaitUntil(() => !infection.IsInfectionActive, 2f));
            Assert.True(TestGame.Find<RansomJumpscare>().IsActive);
            Assert.False(game.Host.Player.isPlayerDead);
            game.Run("wait 1.3");
            Assert.True(game.Host.Player.isPlayerDead);
        }

        [Fact]
        public void PopupsComeAtTheUrgentIntervalUnderTheThresholdAndNotAtAllWhenDisabled()
        {
            using var game = new TestGame(TestGame.Summon + "InfectionTimer = ThinkFaster\n");
            game.Infect();
            game.Run("wait 9");
            // Shown counts popups visible at that moment, so these are snapshots after 9 and then
            // 26.5 seconds, not running totals.
            Assert.Equal(3, TestGame.Shown("RansomPopup"));
            game.Run("wait 17.5");
            Assert.Equal(5, TestGame.Shown("RansomPopup"));

            game.Run("set PopupTiming Disabled");
            // PopupTiming is read at start, so Disabled takes effect only after the restart.
            game.Restart();
            game.Infect();
            Assert.True(TestGame.Shown("RansomPopup") > 0);
            game.Run("wait 24");
            Assert.Equal(0, TestGame.Shown("RansomPopup"));
        }

        [Fact]
        public void ControlHackSwapsMovementInvertsLookKeepsStaminaFullAndIsUndoneWhenTheShipLeaves()
        {
            using var game = new TestGame(TestGame.Summon + "[Modifiers]\nControlHack = On\n");
            // Overriding the up key and the gamepad stick first checks that the hack works from
            // the player's own bindings and restores them afterwards.
            game.Host.Move.ApplyBindingOverride(1, new InputBinding { overridePath = "<Keyboard>/upArrow" });
            game.Host.Move.ApplyBindingOverride(5, new InputBinding { overridePath = "<Gamepad>/rightStick" });
            string[] own = Paths(game.Host.Move);
            InputAction look = game.Host.Player.playerActions.Movement.Look;
            game.Infect();

            // Slot 0 is the composite. Slots 1 to 4 now hold s, upArrow, d and a: the player's own
            // up key has moved to the down slot, and left and right are swapped. The stick keeps
            // its path and is inverted instead.
            Assert.Equal(new[] { "2DVector", "<Keyboard>/s", "<Keyboard>/upArrow", "<Keyboard>/d", "<Keyboard>/a", "<Gamepad>/rightStick" }, Paths(game.Host.Move));
            Assert.Equal("invertVector2", game.Host.Move.bindings[5].overrideProcessors);
            Assert.Equal("invertVector2", look.bindings[0].overrideProcessors);
            game.Host.Player.sprintMeter = 0.2f;
            game.Run("wait 0.02");
            Assert.Equal(1f, game.Host.Player.sprintMeter);

            game.Run("leave", "wait 0.02");
            Assert.False(TestGame.Find<RansomInfection>().IsInfectionActive);
            // Leaving the moon must give back the player's own overrides, not the defaults, and
            // remove the look inversion.
            Assert.Equal(own, Paths(game.Host.Move));
            Assert.Null(look.bindings[0].overrideProcessors);
        }

        [Fact]
        public void ControlHackAskedForBeforeThePlayerExistsIsAppliedByTheNextCall()
        {
            using var game = new TestGame();
            game.Run("scene SampleScene");
            RansomControlHack hack = TestGame.Find<RansomControlHack>();
            GameNetworkManager.Instance.localPlayerController = null;
            hack.SetInverted(true);
            Assert.Equal("<Keyboard>/w", game.Host.Move.bindings[1].effectivePath);

            GameNetworkManager.Instance.localPlayerController = game.Host.Player;
            // The same request repeated once the player exists must still apply, so the earlier
            // call, skipped for lack of a player, does not count as done.
            hack.SetInverted(true);
            Assert.Equal("<Keyboard>/s", game.Host.Move.bindings[1].effectivePath);
        }

        [Fact]
        public void ComplexHackTurnsOnlyFacilityLightsRedWhileInfectedAndBackAfter()
        {
            using var game = new TestGame(TestGame.Summon);
            game.Infect();
            game.Run("wait 1");
            Light[] lights = UnityEngine.Object.FindObjectsOfType<Light>();
            // Lights below y -100 count as the facility; after a second of infection all of them
            // are red, while the outside light stays white.
            Assert.All(lights.Where(l => l.transform.position.y < -100f), l => Assert.Equal(new Color(1f, 0.04f, 0.04f), l.color));
            Assert.Equal(Color.white, lights.Single(l => l.gameObject.name == "OutsideLight").color);

            game.Run("leave", "wait 1");
            Assert.All(lights.Where(l => l.transform.position.y < -100f), l => Assert.Equal(new Color(1f, 0.9f, 0.7f), l.color));
        }

        [Fact]
        public void EdgeNoiseShowsDuringTheInfectionOnlyWithScreenEdgeNoiseOn()
        {
            using var game = new TestGame(TestGame.Summon);
            game.Infect();
            Assert.Equal(1, TestGame.Shown("RansomEdgeNoiseCanvas"));
            game.Run("leave", "wait 0.02");
            Assert.Equal(0, TestGame.Shown("RansomEdgeNoiseCanvas"));

            game.Run("set ScreenEdgeNoise Off");
            game.Restart();
            game.Infect();
            // The infection is active, so the missing canvas comes from the setting and not from a
            // failed infection.
            Assert.True(TestGame.Find<RansomInfection>().IsInfectionActive);
            Assert.Equal(0, TestGame.Shown("RansomEdgeNoiseCanvas"));
        }
    }
}
