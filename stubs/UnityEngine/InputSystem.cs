// Stand-in for the Unity engine, written for this project: the Input System as far as the scripts
// use it. PlayerInput owns its action asset (maps "Player" and "UI"), keeps one map live, raises
// the actions' events and sends On<Action>(InputValue) to its object's scripts (Send Messages);
// Pointer is the one pointer device, with its press button and position controls.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        internal const string DefaultActionMap = "Player";

        [NonSerialized] private InputActionMap currentMap;
        [NonSerialized] private bool inputActive;

        public InputActionAsset actions { get; set; } = InputActionAsset.CreatePlayerActions();

        private void OnEnable() => ActivateInput();

        private void OnDisable() => DeactivateInput();

        /// <summary>Makes the current map (the default map "Player" at first) live again.</summary>
        public void ActivateInput()
        {
            if (currentMap == null) currentMap = actions.FindMap(DefaultActionMap);
            inputActive = true;
            SetLive(currentMap);
        }

        /// <summary>Disables every action until ActivateInput.</summary>
        public void DeactivateInput()
        {
            inputActive = false;
            SetLive(null);
        }

        /// <summary>The named map becomes the current one, and the live one unless input is deactivated.</summary>
        public void SwitchCurrentActionMap(string mapNameOrId)
        {
            InputActionMap map = actions.FindMap(mapNameOrId);
            if (map == null)
            {
                Debug.LogError($"Cannot find action map '{mapNameOrId}' in actions '{actions.name}'");
                return;
            }
            currentMap = map;
            if (inputActive) SetLive(map);
        }

        /// <summary>Enables the actions of that map and disables all others; an action in progress is canceled.</summary>
        private void SetLive(InputActionMap live)
        {
            foreach (InputActionMap map in actions.maps)
            {
                if (map == live) continue;
                foreach (InputAction action in map.actions)
                {
                    if (!action.enabled) continue;
                    bool inProgress = action.pressed;
                    action.enabled = false;
                    if (!inProgress) continue;
                    action.Cancel();
                    // A value action's cancel reaches the scripts with its zero value, so, e.g., movement stops.
                    if (!action.isButton && Object.IsAlive(this)) SendActionMessage(action, action.Zero, false);
                }
            }
            if (live == null) return;
            foreach (InputAction action in live.actions) action.enabled = true;
        }

        /// <summary>Host input: the live action of that name is pressed (button: 1, value action: the two numbers).</summary>
        internal bool Press(string actionName, float[] value)
        {
            InputAction action = actions.FindLive(actionName);
            if (action == null) return false;
            object v = action.isButton ? 1f : new Vector2(At(value, 0), At(value, 1));
            action.Press(v);
            if (Object.IsAlive(this)) SendActionMessage(action, v, true);
            return true;
        }

        /// <summary>Host input: the live action of that name goes back to zero.</summary>
        internal bool Release(string actionName)
        {
            InputAction action = actions.FindLive(actionName);
            if (action == null) return false;
            action.Cancel();
            if (Object.IsAlive(this)) SendActionMessage(action, action.Zero, false);
            return true;
        }

        private void SendActionMessage(InputAction action, object value, bool pressed) =>
            SendMessage("On" + action.name, new InputValue(value, pressed), SendMessageOptions.DontRequireReceiver);

        private static float At(float[] value, int i) => value != null && i < value.Length ? value[i] : 0f;
    }

    /// <summary>The actions of one PlayerInput, in its action maps.</summary>
    public class InputActionAsset
    {
        internal readonly string name;
        internal readonly List<InputActionMap> maps = new List<InputActionMap>();

        private InputActionAsset(string name) { this.name = name; }

        /// <summary>The project's actions: "Player" with the game's actions, "UI" with Cancel.</summary>
        internal static InputActionAsset CreatePlayerActions()
        {
            var asset = new InputActionAsset("PlayerInputActions");
            var player = new InputActionMap("Player");
            player.actions.Add(new InputAction("Move", false));
            foreach (string button in new[] { "Fire", "Dash", "Pause", "LockOn", "LockOnCycleTarget", "Deflect", "MachineGunFire", "OpenSkillTree" })
                player.actions.Add(new InputAction(button, true));
            var ui = new InputActionMap("UI");
            ui.actions.Add(new InputAction("Cancel", true));
            asset.maps.Add(player);
            asset.maps.Add(ui);
            return asset;
        }

        /// <summary>The action of that name in any of the maps; an unknown name throws.</summary>
        public InputAction this[string actionNameOrId]
        {
            get
            {
                foreach (InputActionMap map in maps)
                    foreach (InputAction action in map.actions)
                        if (string.Equals(action.name, actionNameOrId, StringComparison.OrdinalIgnoreCase)) return action;
                throw new KeyNotFoundException($"Cannot find action '{actionNameOrId}' in '{name}'");
            }
        }

        internal InputActionMap FindMap(string mapName)
        {
            foreach (InputActionMap map in maps)
                if (string.Equals(map.name, mapName, StringComparison.OrdinalIgnoreCase)) return map;
            return null;
        }

        internal InputAction FindLive(string actionName)
        {
            foreach (InputActionMap map in maps)
                foreach (InputAction action in map.actions)
                    if (action.enabled && string.Equals(action.name, actionName, StringComparison.OrdinalIgnoreCase)) return action;
            return null;
        }
    }

    internal sealed class InputActionMap
    {
        internal readonly string name;
        internal readonly List<InputAction> actions = new List<InputAction>();

        internal InputActionMap(string name) { this.name = name; }
    }

    public class InputAction
    {
        internal readonly string name;
        internal readonly bool isButton;
        internal bool enabled;
        internal bool pressed;
        internal object value;

        internal InputAction(string name, bool isButton)
        {
            this.name = name;
            this.isButton = isButton;
            value = Zero;
        }

        public event Action<CallbackContext> performed;
        internal event Action<CallbackContext> started;
        internal event Action<CallbackContext> canceled;

        public bool IsPressed() => enabled && pressed;

        /// <summary>Turns this action on by itself, whatever its map's state.</summary>
        public void Enable() => enabled = true;

        internal object Zero => isButton ? 0f : Vector2.zero;

        internal void Press(object v)
        {
            value = v;
            pressed = true;
            Raise(started);
            Raise(performed);
        }

        internal void Cancel()
        {
            value = Zero;
            pressed = false;
            Raise(canceled);
        }

        /// <summary>Calls each handler; one that throws is logged and the others still run, as in Unity.</summary>
        private void Raise(Action<CallbackContext> handlers)
        {
            if (handlers == null) return;
            var context = new CallbackContext(this);
            foreach (Action<CallbackContext> handler in handlers.GetInvocationList())
            {
                try { handler(context); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        public struct CallbackContext
        {
            internal readonly InputAction action;

            internal CallbackContext(InputAction action) { this.action = action; }
        }
    }

    /// <summary>What a Send Messages callback receives: the action's value and whether it is pressed.</summary>
    public class InputValue
    {
        private readonly object value;

        internal InputValue(object value, bool pressed)
        {
            this.value = value;
            isPressed = pressed;
        }

        public bool isPressed { get; }

        public TValue Get<TValue>()
        {
            if (value is TValue v) return v;
            throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from an action whose value is of type '{value.GetType().Name}'");
        }
    }

    public class InputDevice
    {
        internal InputDevice() { }
    }

    /// <summary>The pointer (mouse or touch); the host presses, moves and releases it between frames.</summary>
    public class Pointer : InputDevice
    {
        public static Pointer current { get; internal set; } = new Pointer();

        public ButtonControl press { get; } = new ButtonControl();
        public Vector2Control position { get; } = new Vector2Control();

        internal void Press(Vector2 at)
        {
            position.value = at;
            press.value = 1f;
            press.pressedThisFrame = true;
        }

        internal void Move(Vector2 to) => position.value = to;

        internal void Release(Vector2 at)
        {
            position.value = at;
            press.value = 0f;
            press.releasedThisFrame = true;
        }

        internal void EndFrame()
        {
            press.pressedThisFrame = false;
            press.releasedThisFrame = false;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public abstract class InputControl<TValue>
    {
        internal TValue value;

        internal InputControl() { }

        public TValue ReadValue() => value;
    }

    public class ButtonControl : InputControl<float>
    {
        internal bool pressedThisFrame;
        internal bool releasedThisFrame;

        internal ButtonControl() { }

        public bool wasPressedThisFrame => pressedThisFrame;
        public bool wasReleasedThisFrame => releasedThisFrame;
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2Control() { }
    }
}
