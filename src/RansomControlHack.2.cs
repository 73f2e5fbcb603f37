using GameNetcodeStuff;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace MyMonsterMod
{
    /// <summary>
    /// Swaps the local player's movement directions and inverts look through binding overrides, and
    /// puts back the overrides they had before to restore them.
    /// </summary>
    public class RansomControlHack : MonoBehaviour
    {
        private bool inverted;

        // The composite parts' override paths from before the swap (a rebind, or null).
        private readonly Dictionary<int, string> savedOverridePaths = new Dictionary<int, string>();

        public void SetInverted(bool value)
        {
            if (inverted == value)
            {
                return;
            }

            // The flag is stored after the player check, so a call made while no player exists
            // changes nothing, and a later call with the same value tries again.
            PlayerControllerB player = GameNetworkManager.Instance?.localPlayerController;
            if (player == null || player.playerActions == null)
            {
                return;
            }

            inverted = value;

            InputAction moveAction = InputSystem.actions.FindAction("Move");
            InputAction lookAction = player.playerActions.Movement.Look;

            // Simple bindings get a processor and composite parts get swapped paths, so both kinds
            // of movement device end up reversed.
            InvertSimpleBindings(lookAction, value);
            InvertSimpleBindings(moveAction, value);
            InvertMoveComposite(moveAction, value);
        }

        /// <summary>
        /// Only plain bindings such as stick or look deltas take a processor here. Composite parts
        /// are left to the path swap. The override path stays, invertVector2 comes after the
        /// binding's own processors, and null clears the processor override again.
        /// </summary>
        private void InvertSimpleBindings(InputAction action, bool invert)
        {
            for (int i = 0; i < action.bindings.Count; i++)
            {
                if (!action.bindings[i].isPartOfComposite && !action.bindings[i].isComposite)
                {
                    action.ApplyBindingOverride(i, new InputBinding
                    {
                        overridePath = action.bindings[i].overridePath,
                        overrideProcessors = invert ? (string.IsNullOrEmpty(action.bindings[i].processors) ? "" : action.bindings[i].processors + ",") + "invertVector2" : null
                    });
                }
            }
        }

        /// <summary>
        /// Composite parts are paired by their order within each direction list, so the first up is
        /// swapped with the first down. Any extra parts that have no partner keep their own path.
        /// </summary>
        private void InvertMoveComposite(InputAction action, bool invert)
        {
            List<int> upIndices = new List<int>();
            List<int> downIndices = new List<int>();
            List<int> leftIndices = new List<int>();
            List<int> rightIndices = new List<int>();

            for (int i = 0; i < action.bindings.Count; i++)
            {
                if (!action.bindings[i].isPartOfComposite)
                {
                    continue;
                }

                string part = action.bindings[i].name.ToLower();
                if (part == "up")
                {
                    upIndices.Add(i);
                }
                else if (part == "down")
                {
                    downIndices.Add(i);
                }
                else if (part == "left")
                {
                    leftIndices.Add(i);
                }
                else if (part == "right")
                {
                    rightIndices.Add(i);
                }
            }

            // WASD up/down and left/right: swap the effective paths of the parts.
            int pairs = Mathf.Min(upIndices.Count, downIndices.Count);
            for (int i = 0; i < pairs; i++)
            {
                SwapOrReset(action, upIndices[i], downIndices[i], invert);
            }

            pairs = Mathf.Min(leftIndices.Count, rightIndices.Count);
            for (int i = 0; i < pairs; i++)
            {
                SwapOrReset(action, leftIndices[i], rightIndices[i], invert);
            }
        }

        private void SwapOrReset(InputAction action, int indexA, int indexB, bool invert)
        {
            if (invert)
            {
                // Both effective paths are read before either override is applied. Otherwise the
                // second read would return the already swapped path.
                string pathA = action.bindings[indexA].effectivePath;
                string pathB = action.bindings[indexB].effectivePath;
                savedOverridePaths[indexA] = action.bindings[indexA].overridePath;
                savedOverridePaths[indexB] = action.bindings[indexB].overridePath;
                action.ApplyBindingOverride(indexA, new InputBinding { overridePath = pathB });
                action.ApplyBindingOverride(indexB, new InputBinding { overridePath = pathA });
            }
            else
            {
                // Putting back the saved override brings back the default path or a rebind made
                // elsewhere, instead of swapping a second time.
                action.ApplyBindingOverride(indexA, new InputBinding { overridePath = savedOverridePaths[indexA] });
                action.ApplyBindingOverride(indexB, new InputBinding { overridePath = savedOverridePaths[indexB] });
            }
        }
    }
}
