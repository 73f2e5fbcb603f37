/*
 * Runs the plug-in's jumpscare through TestGame's text commands. The tests check when a guaranteed
 * moon attacks, when J summons, what holding still or moving during an attack does to health and
 * infection, how a lethal hit ends, and how the P key's stillness check ends. Each test owns its
 * TestGame in a using block, so it is disposed when the test ends.
 */
using System.Linq;
using MyMonsterMod;
using UnityEngine;
using Xunit;

namespace Ransom.Tests
{
    public class AttackTests
    {
        [Fact]
        public void GuaranteedMoonAttacksOnlyOnceTheThresholdHourHasPassed()
        {
            using var game = new TestGame("[Moon Difficulties]\nTitan = Guaranteed\n[General Settings]\nAggressiveness = Angry\n");
            game.Run("seed 5", "scene SampleScene", "inside yes", "land Titan");
            RansomJumpscare jumpscare = TestGame.Find<RansomJumpscare>();

            // Before any hour is set, 60 seconds must pass with no attack; after "hour 20", an
            // attack must begin within 120 seconds.
            Assert.False(game.WaitUntil(() => jumpscare.IsActive, 60f));
            game.Run("hour 20");
            Assert.True(game.WaitUntil(() => jumpscare.IsActive, 120f));
        }

        [Fact]
        public void JKeySummonsOnlyWithSpawnRansomOnAndNotWhileTyping()
        {
            using var game = new TestGame();
            // With no config text the J press must do nothing. After SpawnRansom is set On, a
            // Restart, a fresh scene and a landing come before the next try.
            game.Run("scene SampleScene", "land Gordion", "press j", "wait 0.1", "release j");
            Assert.False(TestGame.Find<RansomJumpscare>().IsActive);

            game.Run("set SpawnRansom On");
            game.Restart();
            game.Run("scene SampleScene", "land Gordion");
            RansomJumpscare jumpscare = TestGame.Find<RansomJumpscare>();
            // The same press must do nothing while isTypingChat is true, and must start the attack
            // within 0.1 seconds once it is false.
            game.Host.Player.isTypingChat = true;
            game.Run("press j", "wait 0.1", "release j");
            Assert.False(jumpscare.IsActive);

            game.Host.Player.isTypingChat = false;
            game.Run("press j", "wait 0.1");
            Assert.True(jumpscare.IsActive);
        }

        [Fact]
        public void StayingStillThroughPhaseThreeSurvivesAndMovingInItHitsThenInfects()
        {
            using var game = new TestGame(TestGame.Summon);
            game.Run("scene SampleScene", "land Gordion", "press j", "wait 1.3", "release j");
            RansomJumpscare jumpscare = TestGame.Find<RansomJumpscare>();
            // Holding still for the 1.3 seconds after J lets the attack end with health still at
            // 100.
            Assert.False(jumpscare.IsActive);
            Assert.Equal(100, game.Host.Player.health);

            // Moving 1.06 seconds into a second attack must leave the face image at 1200 by 1000.
            // Two seconds later, health must be 70 and the infection active.
            game.Run("press j", "wait 1.06", "press w", "wait 0.1", "release w");
            Assert.Equal(new Vector2(1200, 1000), TestGame.Find<UnityEngine.UI.Image>(i => i.gameObject.name == "FaceImage").rectTransform.sizeDelta);
            game.Run("wait 2");
            Assert.Equal(70, game.Host.Player.health);
            Assert.True(TestGame.Find<RansomInfection>().IsInfectionActive);
        }

        [Fact]
        public void ALethalHitExplodesThroughTheNetworkingInsteadOfInfecting()
        {
            using var game = new TestGame(TestGame.Summon + "RansomDamage = Lethal\n");
            game.Infect();

            Assert.True(game.Host.Player.isPlayerDead);
            Assert.Contains("Explosion at", game.Log);
            Assert.False(TestGame.Find<RansomInfection>().IsInfectionActive);
            Assert.Equal(0, TestGame.Shown("Vignette"));
        }

        [Fact]
        public void StillnessCheckRunsFiveSecondsAndInputEndsIt()
        {
            using var game = new TestGame();
            // The label reads True 4.9 seconds after pressing P (0.1 held plus 4.8) and False by
            // 5.1, so the check lasts about five seconds.
            game.Run("scene SampleScene", "press p", "wait 0.1", "release p", "wait 4.8");
            Assert.Contains("Jumpscare active: True", GUI.drawnThisFrame);
            game.Run("wait 0.2");
            Assert.Contains("Jumpscare active: False", GUI.drawnThisFrame);

            game.Run("press p", "wait 0.1", "release p");
            Assert.Contains("Jumpscare active: True", GUI.drawnThisFrame);
            // Mouse movement ends a fresh check within one 0.02-second step.
            game.Run("mouse 5 0", "wait 0.02");
            Assert.Contains("Jumpscare active: False", GUI.drawnThisFrame);
        }
    }
}
