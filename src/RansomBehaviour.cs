/*
 * Runs a timed stillness check started by the P key. Once the check is active, any input reported
 * by InputHelper ends it as a failure, and lasting the full duration ends it as a success. An
 * on-screen box shows the frame count, whether a check is active and whether P is held.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace MyMonsterMod
{
    public class RansomBehaviour : MonoBehaviour
    {
        private bool jumpscareActive = false;
        private float freezeCheckDuration = 5f;
        private float freezeCheckTimer = 0f;
        private int frameCounter = 0;

        void Awake()
        {
        }

        void OnDestroy()
        {
			Plugin.Log.LogWarning("RansomBehaviour Destroy");
        }

        void Update()
        {
            frameCounter++;

            // wasPressedThisFrame fires once per press. The !jumpscareActive guard stops a press
            // during a check from restarting the timer.
            if (Keyboard.current != null && Keyboard.current.pKey.wasPressedThisFrame && !jumpscareActive)
                {
				StartJumpscareCheck();}

			if (!jumpscareActive) return;

            // Input is tested before the timer, so input on the final frame still counts as a
            // failure.
            if (IsPlayerGivingMovementInput())
            {
                OnPlayerFailedCheck();
                return;
            }

            // The timer counts down by frame time; at 60 fps the 5-second duration ends after
            // about 300 frames without input.
            freezeCheckTimer -= Time.deltaTime;
            if (freezeCheckTimer <= 0)
            {
                OnPlayerSucceededCheck();
            }
        }

        void OnGUI()
        {
            // The style is rebuilt on every call, and OnGUI can run several times per frame.
            GUIStyle style = new GUIStyle();
            style.fontSize = 24;
            style.normal.textColor = Color.red;

            GUI.Box(new Rect(5, 5, 420, 100), "");
            GUI.Label(new Rect(10, 10, 400, 30), "Frame: " + frameCounter, style);
            GUI.Label(new Rect(10, 40, 400, 30), "Jumpscare active: " + jumpscareActive, style);
            GUI.Label(new Rect(10, 70, 400, 30), "P key pressed: " + (Keyboard.current != null && Keyboard.current.pKey.isPressed), style);
        }

        bool IsPlayerGivingMovementInput()
        {
			return InputHelper.IsPlayerGivingInput();
        }

        void StartJumpscareCheck()
        {
            jumpscareActive = true;
            freezeCheckTimer = freezeCheckDuration;
        }

        void OnPlayerFailedCheck()
        {
            // Like OnPlayerSucceededCheck, this only clears the flag, so the next P press can
            // start a new check.
            jumpscareActive = false;
        }

        void OnPlayerSucceededCheck()
        {
            jumpscareActive = false;
        }
    }
}
