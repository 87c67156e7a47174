// Stand-in for the Unity engine, written for this project: the host's input calls (press and release
// an input action, hold a legacy key for a frame, press, move and release the pointer) and the
// clearing of one-frame input at the end of each frame.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    internal static partial class EngineHost
    {
        static partial void ResetInput()
        {
            Input.keysDown.Clear();
            Input.actionPressed = false;
            Pointer.current = new Pointer();
        }

        static partial void InputEndFrame()
        {
            Input.EndFrame();
            Pointer.current.EndFrame();
        }

        /// <summary>Presses the action on every PlayerInput whose live map has it; false if none took it.</summary>
        internal static bool Press(string action, params float[] value)
        {
            Input.actionPressed = true;
            bool taken = false;
            foreach (PlayerInput input in PlayerInputs())
                if (Object.IsAlive(input) && input.Press(action, value)) taken = true;
            return taken;
        }

        /// <summary>Releases the action on every PlayerInput whose live map has it; false if none took it.</summary>
        internal static bool Release(string action)
        {
            bool taken = false;
            foreach (PlayerInput input in PlayerInputs())
                if (Object.IsAlive(input) && input.Release(action)) taken = true;
            return taken;
        }

        /// <summary>The key is down for the next frame (GetKeyDown and anyKeyDown answer true).</summary>
        internal static void HoldKey(KeyCode key) => Input.keysDown.Add(key);

        internal static void PointerPress(Vector2 screenPosition) => Pointer.current.Press(screenPosition);

        internal static void PointerMove(Vector2 screenPosition) => Pointer.current.Move(screenPosition);

        internal static void PointerRelease(Vector2 screenPosition) => Pointer.current.Release(screenPosition);

        private static List<PlayerInput> PlayerInputs() => Engine.FindObjects(typeof(PlayerInput)).Cast<PlayerInput>().ToList();
    }
}
