// Stand-in for Unity's Input System (UnityEngine.InputSystem): keyboard and mouse state that a
// host sets between frames, and actions with bindings and binding overrides.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Key and mouse controls that the host presses, releases and sets, and named actions whose
    /// bindings take overrides. Press sets isPressed at once, but wasPressedThisFrame is true only
    /// on the next stepped frame. The keyboard has only the keys listed here.
    /// </summary>
    public class ButtonControl
    {
        private int pressedFrame = -1;

        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame => isPressed && pressedFrame == Time.frameCount;

        /// <summary>For the host: held down from the next frame on.</summary>
        public void Press()
        {
            if (isPressed) return;
            isPressed = true;
            pressedFrame = Time.frameCount + 1;
        }

        public void Release() => isPressed = false;
    }

    public class KeyControl : ButtonControl { }

    public class Vector2Control
    {
        private Vector2 value;
        private int frame = -1;

        public Vector2 ReadValue() => frame == Time.frameCount ? value : Vector2.zero;

        /// <summary>For the host: the value over the next frame.</summary>
        public void Set(Vector2 next)
        {
            value = next;
            frame = Time.frameCount + 1;
        }
    }

    public class Keyboard
    {
        public static Keyboard current { get; set; }

        public KeyControl aKey { get; } = new KeyControl();
        public KeyControl dKey { get; } = new KeyControl();
        public KeyControl eKey { get; } = new KeyControl();
        public KeyControl fKey { get; } = new KeyControl();
        public KeyControl gKey { get; } = new KeyControl();
        public KeyControl iKey { get; } = new KeyControl();
        public KeyControl jKey { get; } = new KeyControl();
        public KeyControl pKey { get; } = new KeyControl();
        public KeyControl qKey { get; } = new KeyControl();
        public KeyControl rKey { get; } = new KeyControl();
        public KeyControl sKey { get; } = new KeyControl();
        public KeyControl tKey { get; } = new KeyControl();
        public KeyControl wKey { get; } = new KeyControl();
        public KeyControl zKey { get; } = new KeyControl();
        public KeyControl backquoteKey { get; } = new KeyControl();
        public KeyControl tabKey { get; } = new KeyControl();
        public KeyControl enterKey { get; } = new KeyControl();
        public KeyControl numpadEnterKey { get; } = new KeyControl();
        public KeyControl leftShiftKey { get; } = new KeyControl();
        public KeyControl rightShiftKey { get; } = new KeyControl();
        public KeyControl leftCtrlKey { get; } = new KeyControl();
        public KeyControl rightCtrlKey { get; } = new KeyControl();
        public KeyControl leftAltKey { get; } = new KeyControl();
        public KeyControl rightAltKey { get; } = new KeyControl();
        public KeyControl digit1Key { get; } = new KeyControl();
        public KeyControl digit2Key { get; } = new KeyControl();
        public KeyControl digit3Key { get; } = new KeyControl();
        public KeyControl digit4Key { get; } = new KeyControl();
        public KeyControl digit5Key { get; } = new KeyControl();
        public KeyControl digit6Key { get; } = new KeyControl();
        public KeyControl digit7Key { get; } = new KeyControl();
        public KeyControl digit8Key { get; } = new KeyControl();
        public KeyControl digit9Key { get; } = new KeyControl();
    }

    public class Mouse
    {
        public static Mouse current { get; set; }

        public Vector2Control delta { get; } = new Vector2Control();
        public Vector2Control scroll { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();
    }

    public struct InputBinding
    {
        public string name { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string processors { get; set; }
        public string overrideProcessors { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
        public string effectivePath => overridePath ?? path;
    }

    public class InputAction
    {
        private readonly List<InputBinding> bindingList;

        public InputAction(string name, params InputBinding[] bindings)
        {
            this.name = name;
            bindingList = bindings.ToList();
        }

        public string name { get; }
        public IReadOnlyList<InputBinding> bindings => bindingList;

        public void ApplyBindingOverride(int bindingIndex, InputBinding bindingOverride)
        {
            InputBinding binding = bindingList[bindingIndex];
            binding.overridePath = bindingOverride.overridePath;
            binding.overrideProcessors = bindingOverride.overrideProcessors;
            bindingList[bindingIndex] = binding;
        }
    }

    public class InputActionAsset
    {
        private readonly InputAction[] actions;

        public InputActionAsset(params InputAction[] actions) { this.actions = actions; }

        /// <summary>
        /// Only an exact action name matches, and no match gives null. Unity's FindAction also
        /// ignores case and accepts map-qualified names and IDs.
        /// </summary>
        public InputAction FindAction(string actionNameOrId) => actions.FirstOrDefault(a => a.name == actionNameOrId);
    }

    public static class InputSystem
    {
        public static InputActionAsset actions { get; set; }
    }
}
