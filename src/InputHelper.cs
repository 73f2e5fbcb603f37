/*
 * Reports whether the local player is pressing any key in a fixed set, or is moving, clicking or
 * scrolling the mouse, in the current frame. It polls the Input System devices directly and treats
 * a missing keyboard or mouse as no input, so it can be called every frame without setup. The
 * result is a single bool that does not say which input caused it.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace MyMonsterMod
{
    public static class InputHelper
    {
        public static bool IsPlayerGivingInput()
        {
            bool anyKeyPressed = false;
            // Keyboard.current is null when no keyboard is present; skipping this block leaves
            // anyKeyPressed false.
            if (Keyboard.current != null)
            {
                // isPressed stays true for every frame a key is held, so holding any listed key
                // keeps the result true. The set covers some letters, shift, ctrl, alt, enter,
                // tab, backquote and digits 1 to 9; keys not listed, such as digit 0, are ignored.
                anyKeyPressed = Keyboard.current.wKey.isPressed ||
                                Keyboard.current.aKey.isPressed ||
                                Keyboard.current.sKey.isPressed ||
                                Keyboard.current.rKey.isPressed ||
                                Keyboard.current.dKey.isPressed ||
                                Keyboard.current.fKey.isPressed ||
                                Keyboard.current.gKey.isPressed ||
                                Keyboard.current.qKey.isPressed ||
                                Keyboard.current.eKey.isPressed ||
                                Keyboard.current.zKey.isPressed ||
                                Keyboard.current.tKey.isPressed ||
                                Keyboard.current.iKey.isPressed ||
                                Keyboard.current.backquoteKey.isPressed ||
                                Keyboard.current.tabKey.isPressed ||
                                Keyboard.current.leftShiftKey.isPressed ||
                                Keyboard.current.rightShiftKey.isPressed ||
                                Keyboard.current.leftCtrlKey.isPressed ||
                                Keyboard.current.rightCtrlKey.isPressed ||
                                Keyboard.current.enterKey.isPressed ||
                                Keyboard.current.numpadEnterKey.isPressed ||
                                Keyboard.current.leftAltKey.isPressed ||
                                Keyboard.current.rightAltKey.isPressed ||
                                Keyboard.current.digit1Key.isPressed ||
                                Keyboard.current.digit2Key.isPressed ||
                                Keyboard.current.digit3Key.isPressed ||
                                Keyboard.current.digit4Key.isPressed ||
                                Keyboard.current.digit5Key.isPressed ||
                                Keyboard.current.digit6Key.isPressed ||
                                Keyboard.current.digit7Key.isPressed ||
                                Keyboard.current.digit8Key.isPressed ||
                                Keyboard.current.digit9Key.isPressed;
            }

            bool mouseMovedOrClicked = false;
            if (Mouse.current != null)
            {
                // delta is the pointer movement since the last frame. Movement counts only when
                // the squared length exceeds 0.01; a delta of (0.05, 0.05) gives 0.005 and counts
                // as still.
                bool moved = Mouse.current.delta.ReadValue().sqrMagnitude > 0.01f;
                bool clicked = Mouse.current.leftButton.isPressed || Mouse.current.rightButton.isPressed;
                // Only vertical scroll is tested, so horizontal scrolling is not counted as input.
                bool scrolled = Mathf.Abs(Mouse.current.scroll.ReadValue().y) > 0.01f;
                mouseMovedOrClicked = moved || clicked || scrolled;
            }

            return anyKeyPressed || mouseMovedOrClicked;
        }
    }
}
