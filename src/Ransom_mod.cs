/*
 * Plays a timed, full-screen jumpscare for the local player and relays its fatal outcome to other
 * clients over Netcode RPCs. RansomJumpscare builds one overlay canvas in Awake, and each later
 * step reuses its background, noise and face images. Update runs the state machine. The first
 * phases play on timers, then a short window decides the outcome: any player input there leads to
 * the jumpscare, damage and either an explosion or infection, while staying still ends the
 * sequence quietly. The current state, the countdown timer, the base background colour and the
 * noise settings are shared by the Enter methods, Update and the coroutine, so every entry point
 * resets them before use. RansomNetworking relays explosion and infection requests from a client
 * through the server to every client.
 */
using BepInEx;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Networking;
using UnityEngine.UI;
using BepInEx.Logging;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using GameNetcodeStuff;
using Unity.Netcode;
using System;
using BepInEx.Configuration;
using LethalConfig;

namespace MyMonsterMod
{
    /// <summary>
    /// Keeps one canvas and one AudioSource for its whole life. Each Enter method sets the sprite,
    /// size, background and noise it needs, because the previous state leaves them changed.
    /// </summary>
    public class RansomJumpscare : MonoBehaviour
    {
        /// <summary>
        /// The normal run is Phase1, Phase2, Phase2_5, Phase3, then Inactive if the player
        /// survived, or Phase4, Phase5 and Inactive if not. DeathReplay and AbsoluteFlash start
        /// only from TriggerDeathJumpscare and the survival coroutine.
        /// </summary>
        private enum State
        {
            Inactive,
            Phase1,
            Phase2,
            Phase2_5,
            Phase3,
            Phase4,
            Phase5,
            DeathReplay,
            AbsoluteFlash
        }

        /// <summary>
        /// While Inactive, Update does nothing after its debug-key check.
        /// </summary>
        private State state = State.Inactive;
        /// <summary>
        /// Counts down by frame time. Each Enter method resets it to that state's duration, and the
        /// overshoot past zero is dropped.
        /// </summary>
        private float timer = 0f;

        /// <summary>
        /// The durations are public statics so they can be tuned from outside. With the defaults,
        /// the run reaches the Phase3 input window after 0.3 + 0.4 + 0.3 = 1.0 seconds, and the
        /// window lasts 0.2 seconds.
        /// </summary>
        public static float phase1Duration = 0.3f;
        public static float phase2Duration = 0.4f;
        public static float phase2_5Duration = 0.3f;
        public static float phase3Duration = 0.2f;
        private const float phase4Duration = 1f;
        private const float phase5Duration = 0.91f;
        /// <summary>
        /// Despite the name, this damage is applied when Phase5 ends, not in Phase4.
        /// </summary>
        public static int phase4DamageAmount = 30;

        private const float deathReplayDuration = 1.2f;

        private GameObject canvasObject;
        private Image backgroundOverlay;
        private Image noiseOverlay;
        private Image faceImage;
        private AudioSource audioSource;

        private Sprite sprite1, sprite2, sprite3, sprite4;
        private AudioClip approachSound, jumpscareSound, jumpscareSound2, stopSound;

        /// <summary>
        /// Compared against Random.value in OnSurvived, so the default of 0 never starts the flash.
        /// </summary>
        public static float absoluteRansomChance = 0.0f;
        private const float absoluteRansomDelay = 0.4f;
        private const float absoluteRansomDuration = 0.25f;

        private float loadingPopupTimer = 0f;
        /// <summary>
        /// Phase5 lasts 0.91 seconds and the popup timer starts at zero, so popups spawn at about
        /// 0, 0.15, ... 0.90 seconds, roughly seven in all, depending on frame timing.
        /// </summary>
        private const float loadingPopupInterval = 0.15f;

        public static bool debugSpawnKeyEnabled = false;

        /// <summary>
        /// Set only by TriggerDeathJumpscare, then invoked and cleared once when DeathReplay ends.
        /// </summary>
        private Action deathReplayCallback;

        private Texture2D noiseTexture;
        /// <summary>
        /// The low-resolution, point-filtered texture is stretched over the whole screen, so each
        /// pixel shows as a coarse block.
        /// </summary>
        private const int noiseTexW = 192;
        private const int noiseTexH = 108;
        private float noiseSpeckAlpha = 1f;
        private bool noiseActive = false;
        private float noiseDensity = 0f;
        private float noiseTimer = 0f;
        private const float noiseUpdateInterval = 0.05f;

        /// <summary>
        /// Holds the unjittered colour, so the per-frame red jitter always scales from this value
        /// and never compounds.
        /// </summary>
        private Color baseBackgroundColor = Color.clear;

        private float animTimer = 0f;
        private const float animInterval = 0.1f;
        /// <summary>
        /// Phase4 and DeathReplay swap between sprite3 and sprite4 every animInterval seconds.
        /// </summary>
        private bool showingSprite3 = true;

        /// <summary>
        /// Radius, in screen pixels, of the random offset applied around the screen centre.
        /// </summary>
        private const float shakeMagnitude = 15f;

        /// <summary>
        /// Audio is fully 2D (spatialBlend 0). The clips load asynchronously, so until each
        /// callback fires its field stays null and PlaySound skips it silently.
        /// </summary>
        private void Awake()
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.spatialBlend = 0f;
            SetupUI();
            LoadOrCreatePlaceholders();
            StartCoroutine(AssetLoader.LoadAudioClip("ransom.mp3", clip => approachSound = clip));
            StartCoroutine(AssetLoader.LoadAudioClip("jumpscare.mp3", clip => jumpscareSound = clip));
            StartCoroutine(AssetLoader.LoadAudioClip("stop.mp3", clip => stopSound = clip));
            StartCoroutine(AssetLoader.LoadAudioClip("jumpscare2.mp3", clip =>
            {
                // The jumpscare2 clip is amplified before it is stored, so nothing can play it
                // unamplified.
                AssetLoader.AmplifyClip(clip, 30f);
                jumpscareSound2 = clip;
            }));
        }

        /// <summary>
        /// Sorting order 999 puts the canvas above lower-ordered overlays. Children are added as
        /// background, then noise, then face, so later siblings draw on top. The canvas starts
        /// hidden.
        /// </summary>
        private void SetupUI()
        {
            canvasObject = new GameObject("RansomCanvas");
            var canvas = canvasObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 999;
            canvasObject.AddComponent<CanvasScaler>();
            canvasObject.AddComponent<GraphicRaycaster>();

            GameObject overlayObj = new GameObject("Background");
            overlayObj.transform.SetParent(canvasObject.transform, false);
            backgroundOverlay = overlayObj.AddComponent<Image>();
            backgroundOverlay.color = new Color(0, 0, 0, 0);
            SetFullScreen(backgroundOverlay.rectTransform);

            // The noise texture is created once here and rewritten in place by
            // GenerateNoiseTexture.
            noiseTexture = new Texture2D(noiseTexW, noiseTexH, TextureFormat.RGBA32, false);
            noiseTexture.filterMode = FilterMode.Point;
            noiseTexture.wrapMode = TextureWrapMode.Repeat;
            GameObject noiseObj = new GameObject("NoiseOverlay");
            noiseObj.transform.SetParent(canvasObject.transform, false);
            noiseOverlay = noiseObj.AddComponent<Image>();
            noiseOverlay.sprite = Sprite.Create(noiseTexture, new Rect(0, 0, noiseTexW, noiseTexH), new Vector2(0.5f, 0.5f));
            noiseOverlay.type = Image.Type.Simple;
            noiseOverlay.color = Color.white;
            SetFullScreen(noiseOverlay.rectTransform);

            GameObject faceObj = new GameObject("FaceImage");
            faceObj.transform.SetParent(canvasObject.transform, false);
            faceImage = faceObj.AddComponent<Image>();
            faceImage.rectTransform.sizeDelta = new Vector2(200, 200);

            canvasObject.SetActive(false);
        }

        /// <summary>
        /// Stretches the rect to fill its parent by anchoring it to all four corners with zero
        /// offsets.
        /// </summary>
        private void SetFullScreen(RectTransform rt)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }

        /// <summary>
        /// Each of the 192 × 108 = 20736 pixels independently becomes a red speck with probability
        /// density, with brightness between 0.25 and 1; the rest are transparent. At density 0.75
        /// that is about 15552 specks per refresh.
        /// </summary>
        private void GenerateNoiseTexture(float density, float speckAlpha)
        {
            Color[] pixels = new Color[noiseTexW * noiseTexH];
            for (int i = 0; i < pixels.Length; i++)
            {
                if (UnityEngine.Random.value < density)
                {
                    float v = UnityEngine.Random.Range(0.25f, 1.0f);
                    pixels[i] = new Color(v, 0, 0, speckAlpha);
                }
                else
                    pixels[i] = new Color(0, 0, 0, 0);
            }
            noiseTexture.SetPixels(pixels);
            noiseTexture.Apply();
        }

        /// <summary>
        /// Only stores the parameters and toggles the image. Update regenerates the texture on its
        /// own interval.
        /// </summary>
        private void SetNoise(bool active, float density, float speckAlpha)
        {
            noiseActive = active;
            noiseDensity = density;
            noiseSpeckAlpha = speckAlpha;
            noiseOverlay.enabled = active;
            if (!active)
                noiseOverlay.rectTransform.anchoredPosition = Vector2.zero;
        }

        /// <summary>
        /// A missing PNG falls back to a solid-colour sprite, so every state still shows something.
        /// </summary>
        private void LoadOrCreatePlaceholders()
        {
            sprite1 = AssetLoader.LoadSprite("sprite1.png");
            if (sprite1 == null) sprite1 = CreateColorSprite(Color.yellow);
            sprite2 = AssetLoader.LoadSprite("sprite2.png");
            if (sprite2 == null) sprite2 = CreateColorSprite(Color.white);
            sprite3 = AssetLoader.LoadSprite("sprite3.png");
            if (sprite3 == null) sprite3 = CreateColorSprite(Color.red);
            sprite4 = AssetLoader.LoadSprite("sprite4.png");
            if (sprite4 == null) sprite4 = CreateColorSprite(Color.magenta);
        }

        private Sprite CreateColorSprite(Color color)
        {
            var tex = new Texture2D(2, 2);
            var pixels = new Color[] { color, color, color, color };
            tex.SetPixels(pixels);
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
        }

        private void Update()
        {
            var localPlayer = GameNetworkManager.Instance?.localPlayerController;
            // Typing in chat or using the terminal blocks the debug key, so pressing J there does
            // not start a sequence.
            bool isChatting = localPlayer != null && (localPlayer.isTypingChat || localPlayer.inTerminalMenu);

            if (debugSpawnKeyEnabled && !isChatting && Keyboard.current != null && Keyboard.current.jKey.wasPressedThisFrame && state == State.Inactive)
                StartSequence();

            if (state == State.Inactive)
                return;

            // When a round exists but the ship has not landed, any running sequence is cut off at
            // once. With no StartOfRound instance, the check is skipped.
            if (StartOfRound.Instance != null && !StartOfRound.Instance.shipHasLanded)
            {
                state = State.Inactive;
                SetNoise(false, 0, 0);
                canvasObject.SetActive(false);
                audioSource.Stop();
                return;
            }

            timer -= Time.deltaTime;

            // The noise refreshes at most every 0.05 seconds, about 20 times per second. The
            // background jitter changes every frame.
            if (noiseActive)
            {
                noiseTimer -= Time.deltaTime;
                if (noiseTimer <= 0f)
                {
                    GenerateNoiseTexture(noiseDensity, noiseSpeckAlpha);
                    noiseTimer = noiseUpdateInterval;
                }

                // Red is scaled by 0.7–1.0 from the base. With a base red of 0.5, the shown red
                // varies between 0.35 and 0.5 while alpha stays fixed.
                if (baseBackgroundColor.a > 0f)
                {
                    float jitter = UnityEngine.Random.Range(0.7f, 1.0f);
                    backgroundOverlay.color = new Color(baseBackgroundColor.r * jitter, 0, 0, baseBackgroundColor.a);
                }
            }

            // Inactive and AbsoluteFlash have no case here, because the AbsoluteRansomFlash
            // coroutine drives the flash itself.
            switch (state)
            {
                case State.Phase1:
                    if (timer <= 0f) EnterPhase2();
                    break;
                case State.Phase2:
                    if (timer <= 0f) EnterPhase2_5();
                    break;
                case State.Phase2_5:
                    if (timer <= 0f) EnterPhase3();
                    break;
                case State.Phase3:
                    // Input is checked before the timer, so input on the frame the window expires
                    // still triggers Phase4.
                    if (InputHelper.IsPlayerGivingInput())
                    {
                        EnterPhase4();
                        break;
                    }
                    if (timer <= 0f) OnSurvived();
                    break;
                case State.Phase4:
                    animTimer -= Time.deltaTime;
                    if (animTimer <= 0f)
                    {
                        showingSprite3 = !showingSprite3;
                        faceImage.sprite = showingSprite3 ? sprite3 : sprite4;
                        animTimer = animInterval;
                    }
                    ApplyScreenShake();
                    // If the player already died during the jumpscare, the sequence ends without
                    // Phase5, damage or infection.
                    if (timer <= 0f)
                    {
                        var player = GameNetworkManager.Instance?.localPlayerController;
                        if (player != null && player.isPlayerDead)
                        {
                            state = State.Inactive;
                            SetNoise(false, 0, 0);
                            canvasObject.SetActive(false);
                        }
                        else
                            EnterPhase5();
                    }
                    break;
                case State.Phase5:
                    loadingPopupTimer -= Time.deltaTime;
                    if (loadingPopupTimer <= 0f)
                    {
                        GetComponent<RansomInfection>()?.SpawnMicroPopup(false);
                        loadingPopupTimer = loadingPopupInterval;
                    }
                    if (timer <= 0f)
                    {
                        // The state becomes Inactive before the damage and outcome handling, so
                        // this branch runs only once.
                        state = State.Inactive;
                        var player = GameNetworkManager.Instance?.localPlayerController;
                        if (player != null)
                            player.DamagePlayer(phase4DamageAmount);
                        // Death is detected either by the dead flag or by health at or below zero
                        // after the damage.
                        if (player != null && (player.isPlayerDead || player.health <= 0))
                        {
                            GetComponent<RansomInfection>()?.StopMicroPopups();
                            GetComponent<RansomInfection>()?.HideVignette();
                            // With the networking component, the explosion goes through the server
                            // so every client spawns it. Without it, the explosion spawns only
                            // locally and with different arguments.
                            var net = player.GetComponent<RansomNetworking>();
                            if (net != null)
                            {
                                Plugin.Log.LogInfo("Ransom DEBUG: сетевой компонент найден, вызываю RPC");
                                Vector3 pos = player.transform.position;
                                net.TriggerExplosionServerRpc(pos.x, pos.y, pos.z);
                            }
                            else
                            {
                                Plugin.Log.LogWarning("Ransom DEBUG: сетевой компонент НЕ найден, локальный взрыв без сети");
                                Landmine.SpawnExplosion(player.transform.position, true, 0f, 0f, 0, 0f, null, false);
                            }
                        }
                        else
                            GetComponent<RansomInfection>()?.StartInfection();
                    }
                    break;
                // Uses the same flicker and shake as Phase4, but ends by hiding the canvas and
                // running the stored callback.
                case State.DeathReplay:
                    animTimer -= Time.deltaTime;
                    if (animTimer <= 0f)
                    {
                        showingSprite3 = !showingSprite3;
                        faceImage.sprite = showingSprite3 ? sprite3 : sprite4;
                        animTimer = animInterval;
                    }
                    ApplyScreenShake();
                    if (timer <= 0f)
                    {
                        state = State.Inactive;
                        SetNoise(false, 0, 0);
                        canvasObject.SetActive(false);
                        deathReplayCallback?.Invoke();
                        deathReplayCallback = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// The shake position is recomputed from the screen centre every frame, so offsets never
        /// accumulate and the face stays within 15 pixels of the centre.
        /// </summary>
        private void ApplyScreenShake()
        {
            Vector3 offset = UnityEngine.Random.insideUnitCircle * shakeMagnitude;
            faceImage.rectTransform.position = new Vector3(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f, 0f) + offset;
        }

        /// <summary>
        /// True in every non-Inactive state, including DeathReplay and AbsoluteFlash.
        /// </summary>
        public bool IsActive => state != State.Inactive;

        /// <summary>
        /// Calls made while any state is running are ignored, not queued.
        /// </summary>
        public void TriggerAttack()
        {
            if (state == State.Inactive)
                StartSequence();
        }

        /// <summary>
        /// Does not start while RansomInfection reports an active infection.
        /// </summary>
        private void StartSequence()
        {
            var infection = GetComponent<RansomInfection>();
            if (infection != null && infection.IsInfectionActive) return;

            state = State.Phase1;
            timer = phase1Duration;
            canvasObject.SetActive(true);
            faceImage.rectTransform.rotation = Quaternion.identity;
            baseBackgroundColor = new Color(0, 0, 0, 0);
            backgroundOverlay.color = baseBackgroundColor;
            SetNoise(false, 0, 0);

            faceImage.sprite = sprite1;
            faceImage.rectTransform.sizeDelta = new Vector2(400, 400);

            // Keeps the face centre at least 150 pixels from each edge. On a 1920-wide screen, x
            // is drawn from 150 to 1770, and the 400-pixel face can still hang partly off-screen.
            float x = UnityEngine.Random.Range(150f, UnityEngine.Screen.width - 150f);
            float y = UnityEngine.Random.Range(150f, UnityEngine.Screen.height - 150f);
            faceImage.rectTransform.position = new Vector3(x, y, 0f);

            PlaySound(approachSound);
        }

        private void EnterPhase2()
        {
            state = State.Phase2;
            timer = phase2Duration;
            baseBackgroundColor = new Color(0, 0, 0, 1);
            backgroundOverlay.color = baseBackgroundColor;
            faceImage.sprite = sprite1;
            faceImage.rectTransform.sizeDelta = new Vector2(400, 400);
            // Centres the face. Phase2_5 and Phase3 do not set a position, so they keep this one.
            faceImage.rectTransform.position = new Vector3(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f, 0f);
        }

        private void EnterPhase2_5()
        {
            state = State.Phase2_5;
            timer = phase2_5Duration;
            baseBackgroundColor = new Color(0.5f, 0, 0, 1);
            backgroundOverlay.color = baseBackgroundColor;
            SetNoise(true, 0.75f, 0.35f);
            faceImage.sprite = sprite2;
            faceImage.rectTransform.sizeDelta = new Vector2(400, 400);
        }

        private void EnterPhase3()
        {
            state = State.Phase3;
            timer = phase3Duration;
            baseBackgroundColor = new Color(0.5f, 0, 0, 1);
            backgroundOverlay.color = baseBackgroundColor;
            SetNoise(true, 0.75f, 0.35f);
            faceImage.sprite = sprite1;
            faceImage.rectTransform.sizeDelta = new Vector2(400, 400);
        }

        /// <summary>
        /// Reached from the Phase3 window or from the AbsoluteFlash window. The enlarged face is
        /// positioned by the shake on each later frame.
        /// </summary>
        private void EnterPhase4()
        {
            state = State.Phase4;
            timer = phase4Duration;
            baseBackgroundColor = new Color(0.5f, 0, 0, 1);
            backgroundOverlay.color = baseBackgroundColor;
            SetNoise(true, 0.8f, 0.4f);
            showingSprite3 = true;
            animTimer = animInterval;
            faceImage.sprite = sprite3;
            faceImage.rectTransform.sizeDelta = new Vector2(1200, 1000);
            PlaySound(jumpscareSound);
        }

        /// <summary>
        /// Hides the canvas and hands the visuals over to the RansomInfection vignette. The popup
        /// timer starts at zero so the first popup appears on the next frame.
        /// </summary>
        private void EnterPhase5()
        {
            state = State.Phase5;
            timer = phase5Duration;
            loadingPopupTimer = 0f;
            SetNoise(false, 0, 0);
            canvasObject.SetActive(false);
            GetComponent<RansomInfection>()?.ShowVignette();
        }

        /// <summary>
        /// Overrides whatever state is running, without checking, and replaces any earlier
        /// callback. A pending AbsoluteRansomFlash sees a non-Inactive state and aborts.
        /// </summary>
        public void TriggerDeathJumpscare(Action onComplete)
        {
            state = State.DeathReplay;
            timer = deathReplayDuration;
            deathReplayCallback = onComplete;

            canvasObject.SetActive(true);
            faceImage.rectTransform.rotation = Quaternion.identity;
            baseBackgroundColor = new Color(0.5f, 0, 0, 1);
            backgroundOverlay.color = baseBackgroundColor;
            SetNoise(true, 0.8f, 0.4f);
            showingSprite3 = true;
            animTimer = animInterval;
            faceImage.sprite = sprite3;
            faceImage.rectTransform.sizeDelta = new Vector2(1200, 1000);
            faceImage.rectTransform.position = new Vector3(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f, 0f);
            PlaySound(jumpscareSound2);
        }

        /// <summary>
        /// Reached only when the Phase3 window expires without input.
        /// </summary>
        private void OnSurvived()
        {
            state = State.Inactive;
            SetNoise(false, 0, 0);
            canvasObject.SetActive(false);
            if (UnityEngine.Random.value < absoluteRansomChance)
                StartCoroutine(AbsoluteRansomFlash());
        }

        /// <summary>
        /// Waits absoluteRansomDelay seconds, and gives up if another sequence started meanwhile.
        /// It then opens a 0.25-second window where any input jumps to Phase4, after which Update's
        /// Phase4 case takes over.
        /// </summary>
        private IEnumerator AbsoluteRansomFlash()
        {
            yield return new WaitForSeconds(absoluteRansomDelay);
            if (state != State.Inactive) yield break;

            state = State.AbsoluteFlash;
            canvasObject.SetActive(true);
            faceImage.rectTransform.rotation = Quaternion.identity;
            baseBackgroundColor = new Color(0.5f, 0, 0, 1);
            backgroundOverlay.color = baseBackgroundColor;
            SetNoise(true, 0.75f, 0.35f);
            faceImage.sprite = sprite1;
            faceImage.rectTransform.sizeDelta = new Vector2(400, 400);
            faceImage.rectTransform.position = new Vector3(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f, 0f);
            PlaySound(stopSound);
            float t = 0f;
            while (t < absoluteRansomDuration)
            {
                t += Time.deltaTime;
                if (InputHelper.IsPlayerGivingInput())
                {
                    EnterPhase4();
                    yield break;
                }
                yield return null;
            }
            state = State.Inactive;
            SetNoise(false, 0, 0);
            canvasObject.SetActive(false);
        }

        /// <summary>
        /// Stops the current clip first, so only one sound from this source plays at a time.
        /// </summary>
        private void PlaySound(AudioClip clip)
        {
            if (clip == null) return;
            audioSource.Stop();
            audioSource.clip = clip;
            audioSource.Play();
        }
    }

    /// <summary>
    /// Relays requests through the server to all clients. RequireOwnership = false lets any client
    /// call the server RPCs, not just the object's owner.
    /// </summary>
    public class RansomNetworking : NetworkBehaviour
    {
        [ServerRpc(RequireOwnership = false)]
        public void TriggerExplosionServerRpc(float x, float y, float z)
        {
            TriggerExplosionClientRpc(x, y, z);
        }

        [ClientRpc]
        public void TriggerExplosionClientRpc(float x, float y, float z)
        {
            // Each client spawns the explosion locally at the position the caller sent.
            Landmine.SpawnExplosion(new Vector3(x, y, z), true, 5.7f, 6.0f, 50, 0f, null, false);
        }

        /// <summary>
        /// The flag travels as an int. The client side treats only 1 as infected, and any other
        /// value as not infected.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        public void SetInfectedServerRpc(int playerId, int infected)
        {
            SetInfectedClientRpc(playerId, infected);
        }

        [ClientRpc]
        public void SetInfectedClientRpc(int playerId, int infected)
        {
            RansomComplexHack.SetPlayerInfected(playerId, infected == 1);
        }
    }
}
