/*
 * Inverts the local player's movement and look input using binding overrides from the Unity Input
 * System. SetInverted records the requested state and adds the invertVector2 processor to the
 * plain bindings of the look action and the Move action. It also swaps the paths of opposite
 * composite parts of Move, such as up with down. Turning inversion off clears the processor and
 * puts back the parts' own overrides, so a player's rebind stays.
 */
using UnityEngine;
using GameNetcodeStuff;
using UnityEngine.InputSystem;
using System.Collections.Generic;

namespace MyMonsterMod
{
    public class RansomControlHack : MonoBehaviour
    {
        /// <summary>
        /// SetInverted compares the request against this field, so repeated calls with the same
        /// value do nothing. This also keeps the composite swap from being applied on top of an
        /// existing swap. It is recorded only once the bindings have changed.
        /// </summary>
        private bool inverted = false;

        /// <summary>The composite parts' override paths from before the swap (a rebind, or null).</summary>
        private readonly Dictionary<int, string> savedOverridePaths = new Dictionary<int, string>();

        public void SetInverted(bool value)
        {
            if (this.inverted == value) return;

            PlayerControllerB localPlayer = GameNetworkManager.Instance?.localPlayerController;
            // Leaves the bindings and the state untouched when there is no local player or action
            // set yet, so a later call tries again.
            if (localPlayer == null || localPlayer.playerActions == null) return;
            this.inverted = value;

            // Move is looked up by name in InputSystem.actions, while Look comes from the player's
            // own action set.
            InputAction moveAction = InputSystem.actions.FindAction("Move");
            InputAction lookAction = localPlayer.playerActions.Movement.Look;

            InvertSimpleBindings(lookAction, value);
            InvertSimpleBindings(moveAction, value);

            // Composite parts are handled only here, because InvertSimpleBindings skips them.
            InvertMoveComposite(moveAction, value);
        }

        /// <summary>
        /// Skips composite heads and their parts, and overrides only standalone bindings, keeping
        /// their override path. The invertVector2 processor, added after the binding's own
        /// processors, negates both axes of the Vector2 value; null clears the override again.
        /// </summary>
        private void InvertSimpleBindings(InputAction action, bool invert)
        {
            for (int i = 0; i < action.bindings.Count; i++)
            {
                var binding = action.bindings[i];
                if (!binding.isPartOfComposite && !binding.isComposite)
                {
                    action.ApplyBindingOverride(i, new InputBinding
                    {
                        overridePath = binding.overridePath,
                        overrideProcessors = invert ? (string.IsNullOrEmpty(binding.processors) ? "" : binding.processors + ",") + "invertVector2" : null
                    });
                }
            }
        }

        /// <summary>
        /// Groups part indices by lowercased name, then pairs the i-th up with the i-th down and
        /// the i-th left with the i-th right. Parts without a partner are ignored: two up parts and
        /// one down part give one swapped pair.
        /// </summary>
        private void InvertMoveComposite(InputAction action, bool invert)
        {
            List<int> upIndices = new List<int>();
            List<int> downIndices = new List<int>();
            List<int> leftIndices = new List<int>();
            List<int> rightIndices = new List<int>();

            for (int i = 0; i < action.bindings.Count; i++)
            {
                var binding = action.bindings[i];
                if (!binding.isPartOfComposite) continue;

                string part = binding.name.ToLower();
                if (part == "up") upIndices.Add(i);
                else if (part == "down") downIndices.Add(i);
                else if (part == "left") leftIndices.Add(i);
                else if (part == "right") rightIndices.Add(i);
            }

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

        /// <summary>
        /// Both effective paths are read before either override is applied, so the second override
        /// still receives the first binding's original path. Turning inversion off puts back the
        /// override paths both indices had before.
        /// </summary>
        private void SwapOrReset(InputAction action, int indexA, int indexB, bool invert)
        {
            if (invert)
            {
                string origA = action.bindings[indexA].effectivePath;
                string origB = action.bindings[indexB].effectivePath;
                savedOverridePaths[indexA] = action.bindings[indexA].overridePath;
                savedOverridePaths[indexB] = action.bindings[indexB].overridePath;

                action.ApplyBindingOverride(indexA, new InputBinding { overridePath = origB });
                action.ApplyBindingOverride(indexB, new InputBinding { overridePath = origA });
            }
            else
            {
                action.ApplyBindingOverride(indexA, new InputBinding { overridePath = savedOverridePaths[indexA] });
                action.ApplyBindingOverride(indexB, new InputBinding { overridePath = savedOverridePaths[indexB] });
            }
        }
    }
}
