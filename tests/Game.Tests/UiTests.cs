using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class UiTests : GameTest
    {
        /// <summary>Counts the presses of a button it listens to from Start, as the game's menus do.</summary>
        public class PressCounter : MonoBehaviour
        {
            public Button button;
            public int presses;

            private void Start() => button.onClick.AddListener(() => presses++);
        }

        /// <summary>A card whose button calls Buy through a listener set in the editor.</summary>
        public class Card : MonoBehaviour
        {
            public int bought;

            public void Buy() => bought++;
        }

        public class Spawner : MonoBehaviour
        {
            public GameObject prefab;
            public GameObject spawned;

            private void Start() => spawned = Instantiate(prefab, transform);
        }

        /// <summary>Shows a score that it sets in Update.</summary>
        public class ScoreLabel : MonoBehaviour
        {
            public TextMeshProUGUI label;

            private void Update() => label.text = "Score: " + Time.frameCount;
        }

        /// <summary>Converts pointer positions as VirtualJoystick does: into the canvas, then into the pad.</summary>
        public class Pad : MonoBehaviour, IPointerDownHandler, IDragHandler
        {
            public Canvas canvas;
            public RectTransform knob;
            public Vector2 dragged;

            public void OnPointerDown(PointerEventData eventData)
            {
                RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform, eventData.position, canvas.worldCamera, out Vector2 start);
                knob.localPosition = start;
            }

            public void OnDrag(PointerEventData eventData)
            {
                RectTransformUtility.ScreenPointToLocalPointInRectangle(knob, eventData.position, canvas.worldCamera, out dragged);
            }
        }

        private static GameObject Child(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        [Fact]
        public void ClickOnAButtonsChildReachesOnClickOnlyWhileInteractable()
        {
            PressCounter counter = null;
            GameObject label = null;
            EngineHost.Build(() =>
            {
                var canvas = new GameObject("Canvas");
                canvas.AddComponent<Canvas>();
                GameObject play = Child("PlayButton", canvas.transform);
                label = Child("Label", play.transform);
                label.AddComponent<TextMeshProUGUI>().text = "Play";
                counter = canvas.AddComponent<PressCounter>();
                counter.button = play.AddComponent<Button>();
            });
            Run(0.1f);

            Assert.True(EngineHost.Click(label));
            Assert.Equal(1, counter.presses);

            counter.button.interactable = false;
            Run(0.1f);
            Assert.True(EngineHost.Click(label));
            Assert.Equal(1, counter.presses);
            Assert.IsType<RectTransform>(label.transform);
        }

        [Fact]
        public void PersistentListenerOfAPrefabsButtonCallsTheCopysScript()
        {
            GameObject prefab = EngineHost.Prefab("Card", go =>
            {
                Card card = go.AddComponent<Card>();
                Child("BuyButton", go.transform).AddComponent<Button>().onClick.AddPersistentListener(card, nameof(Card.Buy));
            });
            Spawner spawner = null;
            EngineHost.Build(() =>
            {
                spawner = new GameObject("Shop").AddComponent<Spawner>();
                spawner.prefab = prefab;
            });
            Run(0.1f);

            GameObject copy = spawner.spawned;
            Assert.True(EngineHost.Click(copy.transform.Find("BuyButton").gameObject));
            Assert.Equal(1, copy.GetComponent<Card>().bought);
            Assert.Equal(0, prefab.GetComponent<Card>().bought);
        }

        [Fact]
        public void TextsListsOnlyActiveEnabledTextsInHierarchyOrder()
        {
            EngineHost.Build(() =>
            {
                var canvas = new GameObject("HUD");
                canvas.AddComponent<Canvas>();
                var score = canvas.AddComponent<ScoreLabel>();
                score.label = Child("Score", canvas.transform).AddComponent<TextMeshProUGUI>();
                Child("Hint", canvas.transform).AddComponent<Text>().text = "Press start";
                GameObject hidden = Child("Hidden", canvas.transform);
                Child("Inner", hidden.transform).AddComponent<TextMeshProUGUI>().text = "secret";
                hidden.SetActive(false);
                Child("Off", canvas.transform).AddComponent<TextMeshProUGUI>().enabled = false;
                new GameObject("Sign").AddComponent<TextMeshPro>().text = "+999";
            });
            Run(0.1f);

            Assert.Equal(new[] { ("Score", "Score: " + Time.frameCount), ("Hint", "Press start"), ("Sign", "+999") }, EngineHost.Texts().ToArray());
        }

        [Fact]
        public void PointerPositionsConvertIntoTheCanvasAndTheRect()
        {
            Pad pad = null;
            EngineHost.Build(() =>
            {
                var canvas = new GameObject("Canvas");
                pad = canvas.AddComponent<Pad>();
                pad.canvas = canvas.AddComponent<Canvas>();
                pad.knob = (RectTransform)Child("Knob", canvas.transform).AddComponent<Image>().transform;
            });
            Run(0.1f);

            Assert.True(EngineHost.PointerEvent(pad.knob.gameObject, "down", new Vector2(1060f, 490f)));
            Assert.Equal(new Vector3(100f, -50f, 0f), pad.knob.localPosition);
            Assert.True(EngineHost.PointerEvent(pad.knob.gameObject, "drag", new Vector2(1090f, 530f)));
            Assert.Equal(new Vector2(30f, 40f), pad.dragged);
            Assert.False(EngineHost.PointerEvent(pad.knob.gameObject, "up", new Vector2(1090f, 530f)));
        }

        [Fact]
        public void AnEnabledEventSystemIsCurrentUntilReset()
        {
            EventSystem system = null;
            GameObject start = null;
            EngineHost.Build(() =>
            {
                system = new GameObject("EventSystem").AddComponent<EventSystem>();
                start = new GameObject("Start");
            });
            EventSystem.current.SetSelectedGameObject(start);
            Run(0.1f);

            Assert.Same(system, EventSystem.current);
            Assert.Same(start, EventSystem.current.currentSelectedGameObject);
            EngineHost.Reset();
            Assert.Null(EventSystem.current);
        }
    }
}
