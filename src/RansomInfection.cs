/*
 * The ransom is computed from the loot that CaptureLootValue last summed, so that call should come
 * before StartInfection for the amount to reflect the ship. StartInfection arms the timer and
 * turns on the visual and audio effects. Each frame, Update then counts down, spawns popups at
 * shorter intervals as time runs low, and sells scrap the player let go of. It ends the infection
 * on a cure, on time-out, when the ship is not landed or when the player dies. EndInfection is the
 * single shutdown path: it clears the payment and turns the effects and sibling components back
 * off. The public static fields act as settings and are read when they are used, so changing them
 * mid-infection takes effect.
 */
using System.Collections.Generic;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.UI;

namespace MyMonsterMod
{
    /// <summary>
    /// The infection that follows a survived hit: a timer with music, popups and a vignette, and a
    /// ransom taken from the loot in the ship. Scrap the player drops is sold towards it; paying in
    /// full cures, running out of time ends in a death jumpscare.
    /// </summary>
    public class RansomInfection : MonoBehaviour
    {
        /// <summary>
        /// Share of the captured loot value owed; see RansomOwed for the floor.
        /// </summary>
        public static float ransomPercent = 0.17f;
        public static int ransomMinimum = 50;
        public static float microPopupLifetime = 8f;
        /// <summary>
        /// When true, Update spawns no timed popups; only direct calls to SpawnMicroPopup add any.
        /// </summary>
        public static bool popupSpawningDisabledAfterInitial = false;
        public static float microPopupSpawnInterval = 3f;
        public static float microPopupSpawnIntervalUrgent = 1.5f;
        public static float microPopupSpawnIntervalCritical = 0.5f;
        public static float infectionDuration = 90f;
        /// <summary>
        /// Index into musicClips, so it must be 0, 1 or 2, matching the three clips loaded in
        /// Awake.
        /// </summary>
        public static int infectionMusicVariant = 0;
        public static float stage2ThresholdSeconds = 30f;
        public static bool invertControlsEnabled = false;
        public static float sellValueMultiplier = 1f;
        public static bool vignetteEnabled = true;
        public static bool edgeNoiseEnabled = true;
        public static bool infectionMusicEnabled = true;
        public static float infectionMusicVolumeMultiplier = 1f;
        public static float sellSoundVolumeMultiplier = 1f;
        public static float popupSoundVolumeMultiplier = 1f;
        public static float cureSoundVolumeMultiplier = 1f;

        /// <summary>
        /// Below this many seconds left, popups use the critical interval. It is checked before
        /// stage2ThresholdSeconds, so it takes precedence.
        /// </summary>
        private const float criticalThresholdSeconds = 10f;

        private bool infectionActive = false;
        private float timeLeft = 0f;
        private float popupTimer = 0f;
        /// <summary>
        /// Set only by CaptureLootValue and kept until the next capture; RansomOwed reads it each
        /// time it is used.
        /// </summary>
        private int lootValue = 0;
        private int paid = 0;
        /// <summary>
        /// The object the player held on the previous frame. SellDroppedScrap compares it with the
        /// current one to spot a drop.
        /// </summary>
        private GrabbableObject lastHeldItem;

        private GameObject canvasObject;
        private Image vignetteImage;
        private readonly List<GameObject> popups = new List<GameObject>();
        private AudioSource musicSource;
        private AudioSource soundSource;

        private readonly AudioClip[] musicClips = new AudioClip[3];
        private AudioClip popupSound, sellSound, cureSound;

        public bool IsInfectionActive => infectionActive;

        /// <summary>
        /// The rounded share, with ransomMinimum as a floor. Loot 400 gives 68, loot 200 gives 34
        /// and so 50, and empty loot gives 50.
        /// </summary>
        private int RansomOwed => Mathf.Max(ransomMinimum, Mathf.RoundToInt(lootValue * ransomPercent));

        /// <summary>
        /// The clips load asynchronously and stay null until each finishes. StartInfection and
        /// PlaySound skip null clips, so sounds asked for before loading completes stay silent.
        /// </summary>
        private void Awake()
        {
            musicSource = gameObject.AddComponent<AudioSource>();
            musicSource.spatialBlend = 0f;
            musicSource.loop = true;
            soundSource = gameObject.AddComponent<AudioSource>();
            soundSource.spatialBlend = 0f;
            SetupUI();
            StartCoroutine(AssetLoader.LoadAudioClip("infection.mp3", clip => musicClips[0] = clip));
            StartCoroutine(AssetLoader.LoadAudioClip("infection2.mp3", clip => musicClips[1] = clip));
            StartCoroutine(AssetLoader.LoadAudioClip("infection3.mp3", clip => musicClips[2] = clip));
            StartCoroutine(AssetLoader.LoadAudioClip("popup.mp3", clip => popupSound = clip));
            StartCoroutine(AssetLoader.LoadAudioClip("sell.mp3", clip => sellSound = clip));
            StartCoroutine(AssetLoader.LoadAudioClip("cure.mp3", clip => cureSound = clip));
        }

        private void SetupUI()
        {
            canvasObject = new GameObject("RansomInfectionCanvas");
            var canvas = canvasObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Draws this canvas above overlay canvases with a lower sorting order.
            canvas.sortingOrder = 998;
            canvasObject.AddComponent<CanvasScaler>();

            GameObject vignetteObj = new GameObject("Vignette");
            vignetteObj.transform.SetParent(canvasObject.transform, false);
            vignetteImage = vignetteObj.AddComponent<Image>();
            vignetteImage.raycastTarget = false;
            vignetteImage.sprite = AssetLoader.LoadSprite("vignette.png");
            // Without the sprite, the vignette falls back to a plain translucent red tint.
            if (vignetteImage.sprite == null)
                vignetteImage.color = new Color(1f, 0f, 0f, 0.25f);
            // Full-stretch anchors with zero offsets make the vignette cover the whole screen at
            // any resolution.
            RectTransform rt = vignetteImage.rectTransform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            vignetteObj.SetActive(false);
        }

        /// <summary>
        /// Sums the scrap marked as in the ship room. Held scrap made outside the ship does not
        /// count. Two items of 120 and 80 give 200, so the ransom is the 50 minimum.
        /// </summary>
        public void CaptureLootValue()
        {
            lootValue = 0;
            foreach (GrabbableObject item in FindObjectsOfType<GrabbableObject>())
            {
                if (item.itemProperties != null && item.itemProperties.isScrap && item.isInShipRoom)
                    lootValue += item.scrapValue;
            }
            Plugin.Log.LogInfo($"Ransom: loot in ship {lootValue}, ransom {RansomOwed}");
        }

        public void SpawnMicroPopup(bool playSound)
        {
            GameObject popup = new GameObject("RansomPopup");
            popup.transform.SetParent(canvasObject.transform, false);
            Image window = popup.AddComponent<Image>();
            window.color = new Color(0.08f, 0.08f, 0.08f, 0.95f);
            window.rectTransform.sizeDelta = new Vector2(260, 90);
            // The 130 and 45 margins are half the 260×90 window. The window's centre stays that
            // far from each edge, so the whole popup is on screen.
            float x = UnityEngine.Random.Range(130f, UnityEngine.Screen.width - 130f);
            float y = UnityEngine.Random.Range(45f, UnityEngine.Screen.height - 45f);
            window.rectTransform.position = new Vector3(x, y, 0f);

            GameObject textObj = new GameObject("PopupText");
            textObj.transform.SetParent(popup.transform, false);
            Text text = textObj.AddComponent<Text>();
            text.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            text.fontSize = 22;
            text.alignment = TextAnchor.MiddleCenter;
            text.color = Color.red;
            // The amount is fixed when the popup is made and is not refreshed. With 68 owed and 40
            // paid it reads "PAY 28 SCRAP".
            text.text = $"PAY {RansomOwed - paid} SCRAP";
            text.rectTransform.sizeDelta = new Vector2(260, 90);

            popups.Add(popup);
            // Each popup destroys itself after microPopupLifetime seconds; StopMicroPopups removes
            // the rest early.
            Destroy(popup, microPopupLifetime);
            if (playSound)
                PlaySound(popupSound, popupSoundVolumeMultiplier);
        }

        public void StopMicroPopups()
        {
            foreach (GameObject popup in popups)
                Destroy(popup);
            popups.Clear();
        }

        public void ShowVignette()
        {
            // vignetteEnabled is read only here; HideVignette hides the vignette regardless.
            if (vignetteEnabled)
                vignetteImage.gameObject.SetActive(true);
        }

        public void HideVignette()
        {
            vignetteImage.gameObject.SetActive(false);
        }

        public void StartInfection()
        {
            // A hit during a running infection neither restarts the timer nor recaptures the held
            // item.
            if (infectionActive) return;

            infectionActive = true;
            timeLeft = infectionDuration;
            // The first popup comes after the normal interval, whatever time remains.
            popupTimer = microPopupSpawnInterval;
            // Seeds drop detection with what is in hand now. Without it, an item left over from an
            // earlier infection could be treated as dropped on the first frame.
            lastHeldItem = GameNetworkManager.Instance?.localPlayerController?.currentlyHeldObjectServer;
            Plugin.Log.LogInfo($"Ransom: infected, {RansomOwed} owed within {infectionDuration:0}s");

            ShowVignette();
            if (edgeNoiseEnabled)
                GetComponent<RansomEdgeNoise>()?.SetVisible(true);
            if (invertControlsEnabled)
                GetComponent<RansomControlHack>()?.SetInverted(true);

            AudioClip music = musicClips[infectionMusicVariant];
            if (infectionMusicEnabled && music != null)
            {
                musicSource.clip = music;
                musicSource.volume = infectionMusicVolumeMultiplier;
                musicSource.Play();
            }
        }

        private void Update()
        {
            if (!infectionActive) return;

            var player = GameNetworkManager.Instance?.localPlayerController;
            // Ship departure or death cancels the infection quietly, with no cure and no
            // jumpscare. A missing round or player skips that part of the check.
            if ((StartOfRound.Instance != null && !StartOfRound.Instance.shipHasLanded) || (player != null && player.isPlayerDead))
            {
                EndInfection();
                return;
            }

            timeLeft -= Time.deltaTime;
            // Reapplied every frame, so toggling the music setting mid-infection mutes or restores
            // it.
            musicSource.volume = infectionMusicEnabled ? infectionMusicVolumeMultiplier : 0f;

            if (!popupSpawningDisabledAfterInitial)
            {
                popupTimer -= Time.deltaTime;
                if (popupTimer <= 0f)
                {
                    SpawnMicroPopup(true);
                    // With the defaults (90 s duration, stage 2 at 30 s), a popup spawned with 50
                    // s left schedules the next in 3 s. At 20 s left the next comes in 1.5 s, and
                    // at 5 s left in 0.5 s.
                    if (timeLeft <= criticalThresholdSeconds) popupTimer = microPopupSpawnIntervalCritical;
                    else if (timeLeft <= stage2ThresholdSeconds) popupTimer = microPopupSpawnIntervalUrgent;
                    else popupTimer = microPopupSpawnInterval;
                }
            }

            if (player != null)
            {
                if (invertControlsEnabled)
                    player.sprintMeter = 1f;
                SellDroppedScrap(player);
            }

            // The cure is checked before the time-out, so a sale in the last frame still saves the
            // player. EndInfection resets paid, so it runs after this comparison.
            if (paid >= RansomOwed)
            {
                EndInfection();
                Plugin.Log.LogInfo("Ransom: ransom paid, cured");
                PlaySound(cureSound, cureSoundVolumeMultiplier);
                // Paying off a ransom fully heals you while LetsGoGambling is on.
                if (RansomSpawner.gamblingModeEnabled && player != null)
                    player.health = RansomSpawner.observedMaxHealth;
            }
            else if (timeLeft <= 0f)
            {
                EndInfection();
                Plugin.Log.LogInfo("Ransom: time is up");
                // The kill runs only as the jumpscare's callback. Without a RansomJumpscare on
                // this object the callback never runs and the player survives.
                GetComponent<RansomJumpscare>()?.TriggerDeathJumpscare(() => player?.KillPlayer(Vector3.zero));
            }
        }

        /// <summary>
        /// An item is sold when it was in hand last frame and is no longer held. Switching items
        /// therefore sells the one let go. Zeroing its value afterwards stops it being sold again.
        /// </summary>
        private void SellDroppedScrap(PlayerControllerB player)
        {
            GrabbableObject item = lastHeldItem;
            lastHeldItem = player.currentlyHeldObjectServer;
            if (item == null || item.isHeld || item.scrapValue <= 0) return;

            // The sale value is rounded after the multiplier: 25 scrap at 1.5 pays 38, since 37.5
            // rounds to the even integer.
            int value = Mathf.RoundToInt(item.scrapValue * sellValueMultiplier);
            paid += value;
            item.SetScrapValue(0);
            Plugin.Log.LogInfo($"Ransom: sold for {value}, {paid}/{RansomOwed} paid");
            PlaySound(sellSound, sellSoundVolumeMultiplier);
        }

        /// <summary>
        /// Shared by the cure, the time-out, the ship leaving and death, so all four leave the same
        /// state.
        /// </summary>
        private void EndInfection()
        {
            infectionActive = false;
            // Cleared here rather than at the start, so the loading popups of the next hit already
            // show the whole ransom.
            paid = 0;
            musicSource.Stop();
            StopMicroPopups();
            HideVignette();
            GetComponent<RansomEdgeNoise>()?.SetVisible(false);
            GetComponent<RansomControlHack>()?.SetInverted(false);
        }

        private void PlaySound(AudioClip clip, float volume)
        {
            // Skips clips that are still loading or failed to load.
            if (clip == null) return;
            soundSource.PlayOneShot(clip, volume);
        }
    }
}
