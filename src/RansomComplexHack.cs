/*
 * Recolours facility lights while at least one player is infected and the ship has landed,
 * flickering between black and the target colour when switching on or off. Infection state is
 * shared through a static set of client ids. This set is filled by ReportLocalInfection or through
 * RansomNetworking, and it is cleared whenever the ship has not landed. Update decides each frame
 * whether the effect should be on; the Transition coroutine performs the switch, and the
 * transitioning flag blocks further decisions while it runs. LightEntry records each light's
 * original colour and the colour last assigned, so switching off restores only lights that still
 * show the effect's colour.
 */
using System.Collections;
using System.Collections.Generic;
using GameNetcodeStuff;
using UnityEngine;

namespace MyMonsterMod
{
    public class RansomComplexHack : MonoBehaviour
    {
        /// <summary>
        /// Lights above this height are treated as outside or on the ship and are skipped.
        /// </summary>
        private const float FacilityMaxY = -100f;
        private const float PartyHueSpeed = 0.15f;
        private const float FlickerDuration = 0.7f;
        private const float FlickerStepMin = 0.04f;
        private const float FlickerStepMax = 0.12f;
        private const string FlickerSoundName = "";
        private const float FlickerSoundVolume = 0.8f;

        /// <summary>
        /// Filled by CollectLights when the effect turns on, and cleared after it turns off.
        /// </summary>
        private readonly List<LightEntry> entries = new List<LightEntry>();
        private static readonly Color RedColor = new Color( 1.0f, 0.04f, 0.04f );
        /// <summary>
        /// Static, so every instance and the networking path share one set; adding an id twice
        /// keeps a single entry.
        /// </summary>
        private static readonly HashSet<int> infectedPlayerIds = new HashSet<int>();

        private RansomInfection infection;
        private AudioSource audioSource;
        private AudioClip flickerClip;
        /// <summary>
        /// Marks the search as done even when nothing is found, so the scan of all loaded clips
        /// runs at most once per component.
        /// </summary>
        private bool flickerClipSearched = false;
		// Config values
		public static bool enabledInConfig = false;
		public static bool partyModeInConfig = false;
        // Hack state
        private bool lastReportedInfected = false;
        private bool effectActive = false;
        private bool transitioning = false;

        private class LightEntry
        {
            public Light light;
            public Color original;
            public Color assigned;
            /// <summary>
            /// A value in [0, 1) that spreads lights around the hue wheel in party mode.
            /// </summary>
            public float hueOffset;
        }

        public static void SetPlayerInfected(int playerId, bool infected)
        {
            if (infected)
                infectedPlayerIds.Add(playerId);
            else
                infectedPlayerIds.Remove(playerId);
        }

        void Awake()
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.spatialBlend = 0f;
        }

        void Update()
        {
            // Retried each frame until RansomInfection is found on the same object.
            if (infection == null) infection = GetComponent<RansomInfection>();
            ReportLocalInfection();

            bool landed = StartOfRound.Instance != null && StartOfRound.Instance.shipHasLanded;
            // Clearing on every frame where the ship has not landed resets all infection when the
            // round ends, which turns the effect off.
            if (!landed) infectedPlayerIds.Clear();

            bool shouldBeActive = enabledInConfig && landed && infectedPlayerIds.Count > 0;

            // While a transition runs, neither a new transition nor a party colour update happens;
            // a change in shouldBeActive is picked up on the first frame after the transition
            // ends.
            if (transitioning) return;

            if (shouldBeActive != effectActive)
                StartCoroutine(Transition(shouldBeActive));
            else if (effectActive && partyModeInConfig)
                UpdatePartyColors();
        }

        /// <summary>Keeps the local player's infected flag replicated so clients can react.</summary>
        private void ReportLocalInfection()
        {
            bool infectedNow = infection != null && infection.IsInfectionActive;
            // Sends only when the state changes, not every frame.
            if (infectedNow == lastReportedInfected) return;
            lastReportedInfected = infectedNow;

            var local = GameNetworkManager.Instance?.localPlayerController;
            if (local == null) return;

            int id = (int)local.playerClientId;
            RansomNetworking networking = local.GetComponent<RansomNetworking>();
            // With RansomNetworking present, the server RPC spreads the flag to others; without
            // it, only this client's set is updated.
            if (networking != null)
                networking.SetInfectedServerRpc(id, infectedNow ? 1 : 0);
            else
                SetPlayerInfected(id, infectedNow);
        }

        // ---- visual transition -------------------------------------------------

        /// <summary>
        /// Flicker away from the light's current color and land on the target.
        /// Turning on recolors every facility light; turning off restores only
        /// the lights that still show what this effect assigned them.
        /// </summary>
        private IEnumerator Transition(bool toActive)
        {
            transitioning = true;
            PlayFlickerSound();

            List<LightEntry> targets;
            if (toActive)
            {
                CollectLights();
                targets = entries;
            }
            else
            {
                // When turning off, only lights still within ColorsClose of their assigned colour
                // are restored; lights the game has changed in the meantime are left alone.
                targets = new List<LightEntry>();
                foreach (LightEntry e in entries)
                    if (e.light != null && ColorsClose( e.light.color, e.assigned ))
                        targets.Add( e );
            }

            // The flicker lasts about 0.7 seconds in random steps of 0.04 to 0.12 seconds, which
            // gives roughly 6 to 18 colour changes.
            float end = Time.time + FlickerDuration;
            while (Time.time < end)
            {
                foreach (LightEntry e in targets)
                {
                    if (e.light == null) continue;
                    // Each light flips its own coin at each step, so lights flicker out of sync.
                    e.light.color = Random.value > 0.5f ? TargetColor( e, toActive ) : Color.black;
                }
                yield return new WaitForSeconds( Random.Range( FlickerStepMin, FlickerStepMax ) );
            }

            foreach (LightEntry e in targets)
            {
                if (e.light == null) continue;
                Color target = TargetColor( e, toActive );
                e.light.color = target;
                // Recording the assigned colour lets a later turn-off recognise which lights still
                // show it.
                e.assigned = target;
            }

            // Clearing after a restore makes the next turn-on collect lights again.
            if (!toActive) entries.Clear();

            effectActive = toActive;
            transitioning = false;
        }

        private void CollectLights()
        {
            entries.Clear();
            foreach (Light light in FindObjectsOfType<Light>())
            {
                if (light == null) continue;
                if (light.type == LightType.Directional) continue; // never the sun
                if (light.transform.position.y > FacilityMaxY) continue; // airship and outside

                PlayerControllerB holder = light.GetComponentInParent<PlayerControllerB>();
                if (holder != null) continue; // flashlights / headlamps
                GrabbableObject grabbed = light.GetComponentInParent<GrabbableObject>();
                if (grabbed != null) continue; // anything being held

                var entry = new LightEntry();
                entry.light = light;
                entry.original = light.color;
                entry.assigned = light.color;
                // Each light gets its own random starting hue.
                entry.hueOffset = Random.value;
                entries.Add( entry );
            }

            if (entries.Count == 0)
                Plugin.Log.LogWarning( "Ransom: ComplexHack found no facility lights to recolor" );
        }

        private Color TargetColor(LightEntry e, bool toActive)
        {
            if (!toActive) return e.original;
            if (partyModeInConfig)
                return Color.HSVToRGB( Mathf.Repeat( Time.time * PartyHueSpeed + e.hueOffset, 1f ), 1f, 1f );
            return RedColor;
        }

        private void UpdatePartyColors()
        {
            float t = Time.time * PartyHueSpeed;
            foreach (LightEntry e in entries)
            {
                if (e.light == null) continue;
                Color c = Color.HSVToRGB( Mathf.Repeat( t + e.hueOffset, 1f ), 1f, 1f );
                // Updating assigned together with the colour keeps ColorsClose matching during
                // party mode, so turning off still restores these lights.
                e.light.color = c;
                e.assigned = c;
            }
        }

        private static bool ColorsClose(Color a, Color b)
        {
            // Sums the absolute RGB differences and ignores alpha; (1, 0.04, 0.04) against (0.99,
            // 0.05, 0.04) sums to 0.02, which counts as close.
            return Mathf.Abs( a.r - b.r ) + Mathf.Abs( a.g - b.g ) + Mathf.Abs( a.b - b.b ) < 0.03f;
        }

        // ---- sound -------------------------------------------------------------

        /// <summary>Plays the flicker sound found in the game resources, if any.</summary>
        private void PlayFlickerSound()
        {
            AudioClip clip = FindFlickerClip();
            // Played as a one-shot at volume 0.8 through the source created in Awake; spatialBlend
            // 0 makes it non-positional.
            if (clip != null) audioSource.PlayOneShot( clip, FlickerSoundVolume );
        }

        private AudioClip FindFlickerClip()
        {
            if (flickerClipSearched) return flickerClip;
            flickerClipSearched = true;

            // FindObjectsOfTypeAll also returns loaded assets that are not in a scene.
            AudioClip[] clips = Resources.FindObjectsOfTypeAll<AudioClip>();
            // Prefer an exact configured name, then anything called "flicker".
            foreach (AudioClip c in clips)
            {
                if (c == null) continue;
                string n = c.name.ToLowerInvariant();
                // Only one test can apply, depending on whether FlickerSoundName is set: a set
                // name needs an exact case-sensitive match, and an unset name accepts any clip
                // whose name contains "flicker" in any case.
                bool exact = !string.IsNullOrEmpty( FlickerSoundName ) && c.name == FlickerSoundName;
                bool flicker = string.IsNullOrEmpty( FlickerSoundName ) && n.Contains( "flicker" );
                if (exact || flicker)
                {
                    flickerClip = c;
                    Plugin.Log.LogInfo( "Ransom: flicker sound = " + c.name );
                    return c;
                }
            }

            // When nothing matches, related-looking names are only logged as candidates, and
            // nothing plays. Because the result is cached, later calls return null without
            // searching again.
            foreach (AudioClip c in clips)
            {
                if (c == null) continue;
                string n = c.name.ToLowerInvariant();
                if (n.Contains( "breaker" ) || n.Contains( "power" ) || n.Contains( "lights" ) || n.Contains( "lamp" ))
                    Plugin.Log.LogInfo( "Ransom: flicker sound candidate: " + c.name );
            }
            return null;
        }
    }
}
