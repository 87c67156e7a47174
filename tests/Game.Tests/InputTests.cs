using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class InputTests : GameTest
    {
        private class MessageReceiver : MonoBehaviour
        {
            public Vector2 move;
            public readonly List<bool> fire = new List<bool>();

            public void OnMove(InputValue value) => move = value.Get<Vector2>();
            public void OnFire(InputValue value) => fire.Add(value.isPressed);
        }

        private class ActionListener : MonoBehaviour
        {
            public int opened, canceled;
            private InputAction open, cancel;

            private void Awake()
            {
                PlayerInput input = GetComponent<PlayerInput>();
                open = input.actions["OpenSkillTree"];
                cancel = input.actions["Cancel"];
            }

            private void OnEnable()
            {
                open.performed += Open;
                cancel.performed += Cancel;
            }

            private void OnDisable()
            {
                open.performed -= Open;
                cancel.performed -= Cancel;
            }

            private void Open(InputAction.CallbackContext context) => opened++;
            private void Cancel(InputAction.CallbackContext context) => canceled++;
        }

        private class KeyWatcher : MonoBehaviour
        {
            public int keyDownFrames, anyKeyFrames;

            private void Update()
            {
                if (Input.GetKeyDown(KeyCode.T)) keyDownFrames++;
                if (Input.anyKeyDown) anyKeyFrames++;
            }
        }

        private class SwipeWatcher : MonoBehaviour
        {
            public readonly List<Vector2> pressedAt = new List<Vector2>(), releasedAt = new List<Vector2>();

            private void Update()
            {
                if (Pointer.current.press.wasPressedThisFrame) pressedAt.Add(Pointer.current.position.ReadValue());
                if (Pointer.current.press.wasReleasedThisFrame) releasedAt.Add(Pointer.current.position.ReadValue());
            }
        }

        private class SceneLoader : MonoBehaviour
        {
            public bool aliveAtLateUpdate;

            private void Update() => SceneManager.LoadScene("Next");
            private void LateUpdate() => aliveAtLateUpdate = true;
        }

        private class Keeper : MonoBehaviour
        {
            private void Awake() => DontDestroyOnLoad(gameObject);
        }

        private static T Player<T>() where T : MonoBehaviour
        {
            T script = null;
            EngineHost.Build(() =>
            {
                var go = new GameObject("Player");
                go.AddComponent<PlayerInput>();
                script = go.AddComponent<T>();
            });
            return script;
        }

        [Fact]
        public void PressedActionReachesTheScriptsWithItsValueAndReleaseSendsZero()
        {
            MessageReceiver receiver = Player<MessageReceiver>();
            Run(0.1f);

            Assert.True(EngineHost.Press("Move", 1f, -0.5f));
            Assert.True(EngineHost.Press("Fire"));
            Run(0.1f);
            Assert.Equal(new Vector2(1f, -0.5f), receiver.move);
            Assert.True(receiver.GetComponent<PlayerInput>().actions["Fire"].IsPressed());

            Assert.True(EngineHost.Release("Move"));
            Assert.True(EngineHost.Release("Fire"));
            Run(0.1f);
            Assert.Equal(Vector2.zero, receiver.move);
            Assert.Equal(new[] { true, false }, receiver.fire);
            Assert.False(receiver.GetComponent<PlayerInput>().actions["Fire"].IsPressed());
        }

        [Fact]
        public void PerformedIsRaisedOnlyOnTheLiveMapAndNotWhileInputIsDeactivated()
        {
            ActionListener listener = Player<ActionListener>();
            PlayerInput input = listener.GetComponent<PlayerInput>();
            Run(0.1f);

            Assert.False(EngineHost.Press("Cancel"));
            Assert.True(EngineHost.Press("OpenSkillTree"));
            Assert.Equal((1, 0), (listener.opened, listener.canceled));

            input.SwitchCurrentActionMap("UI");
            Run(0.1f);
            Assert.False(EngineHost.Press("OpenSkillTree"));
            Assert.True(EngineHost.Press("Cancel"));
            Assert.Equal((1, 1), (listener.opened, listener.canceled));

            input.SwitchCurrentActionMap("Player");
            input.DeactivateInput();
            Run(0.1f);
            Assert.False(EngineHost.Press("OpenSkillTree"));
            Assert.Equal(1, listener.opened);

            input.ActivateInput();
            Assert.True(EngineHost.Press("OpenSkillTree"));
            Assert.Equal(2, listener.opened);
        }

        [Fact]
        public void DeactivatingInputCancelsAHeldMoveWithAZeroValue()
        {
            MessageReceiver receiver = Player<MessageReceiver>();
            Run(0.1f);
            EngineHost.Press("Move", 0f, 1f);

            receiver.GetComponent<PlayerInput>().DeactivateInput();
            Run(0.1f);

            Assert.Equal(Vector2.zero, receiver.move);
            Assert.False(EngineHost.Release("Move"));
        }

        [Fact]
        public void UnknownActionNameThrowsKeyNotFound()
        {
            MessageReceiver receiver = Player<MessageReceiver>();

            Assert.Throws<KeyNotFoundException>(() => receiver.GetComponent<PlayerInput>().actions["Jump"]);
        }

        [Fact]
        public void HeldKeyIsDownForOneFrameOnly()
        {
            KeyWatcher watcher = null;
            EngineHost.Build(() => watcher = new GameObject("Watcher").AddComponent<KeyWatcher>());
            EngineHost.Frame();

            EngineHost.HoldKey(KeyCode.T);
            EngineHost.Frame();
            EngineHost.Frame();
            Assert.Equal((1, 1), (watcher.keyDownFrames, watcher.anyKeyFrames));

            EngineHost.Press("Dash");
            EngineHost.Frame();
            EngineHost.Frame();
            Assert.Equal((1, 2), (watcher.keyDownFrames, watcher.anyKeyFrames));
        }

        [Fact]
        public void PointerPressAndReleaseAreSeenDuringTheNextFrame()
        {
            SwipeWatcher watcher = null;
            EngineHost.Build(() => watcher = new GameObject("Swipe").AddComponent<SwipeWatcher>());
            EngineHost.Frame();

            EngineHost.PointerPress(new Vector2(100f, 200f));
            EngineHost.Frame();
            EngineHost.PointerMove(new Vector2(300f, 200f));
            EngineHost.Frame();
            EngineHost.PointerRelease(new Vector2(400f, 250f));
            EngineHost.Frame();
            EngineHost.Frame();

            Assert.Equal(new[] { new Vector2(100f, 200f) }, watcher.pressedAt);
            Assert.Equal(new[] { new Vector2(400f, 250f) }, watcher.releasedAt);
        }

        [Fact]
        public void LoadSceneFromUpdateLoadsAtTheEndOfTheFrameAndKeepsDontDestroyOnLoadObjects()
        {
            EngineHost.RegisterScene("Next", () => new GameObject("NextThing"));
            SceneLoader loader = null;
            Keeper keeper = null;
            EngineHost.Build(() =>
            {
                loader = new GameObject("Loader").AddComponent<SceneLoader>();
                keeper = new GameObject("Keeper").AddComponent<Keeper>();
            });

            EngineHost.Frame();

            Assert.True(loader.aliveAtLateUpdate);
            Assert.True(loader == null);
            Assert.True(keeper != null);
            Assert.NotNull(EngineHost.Find("NextThing"));
            Assert.Equal("Next", EngineHost.CurrentScene);
        }
    }
}
