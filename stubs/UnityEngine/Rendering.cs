// Stand-in for the Unity engine, written for this project: what draws and animates, as plain
// components and assets that keep what is set on them and draw nothing (a renderer only tells its
// scripts when it comes into or leaves the main camera's view): Renderer, SpriteRenderer,
// Sprite, Material, Shader, LineRenderer, TextMesh and Animator; and the namespace
// UnityEngine.Rendering.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public Material material { get; set; }

        public Bounds bounds => ComputeBounds();

        internal virtual Bounds ComputeBounds() => new Bounds(transform.position, Vector3.zero);

        [NonSerialized] private bool visible;

        /// <summary>After LateUpdate, as Unity's rendering does: OnBecameVisible and OnBecameInvisible to the scripts of a
        /// renderer's object when its bounds come into or leave the main camera's view.</summary>
        internal static void SendVisibility()
        {
            Camera cam = Camera.main;
            foreach (Object o in Engine.FindObjects(typeof(Renderer)))
            {
                var r = (Renderer)o;
                Bounds b = r.bounds;
                Vector3 min = cam != null ? cam.WorldToViewportPoint(b.center - b.extents) : default;
                Vector3 max = cam != null ? cam.WorldToViewportPoint(b.center + b.extents) : default;
                bool inView = cam != null && r.enabled && max.x >= 0f && min.x <= 1f && max.y >= 0f && min.y <= 1f;
                if (inView == r.visible) continue;
                r.visible = inView;
                foreach (Component c in r.gameObject.components.ToArray())
                    if (c is MonoBehaviour mb && IsAlive(mb)) Messages.Call(mb, inView ? "OnBecameVisible" : "OnBecameInvisible");
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
        public Sprite sprite { get; set; }
        public bool flipX { get; set; }

        /// <summary>The sprite's size on the transform (scaled and turned); nothing without a sprite.</summary>
        internal override Bounds ComputeBounds() =>
            sprite == null ? base.ComputeBounds() : Shape2D.Box(transform, sprite.size).Bounds(transform.position.z);
    }

    /// <summary>A blank placeholder for the art: a name and a size in world units.</summary>
    public class Sprite : Object
    {
        internal Vector2 size = new Vector2(1f, 1f);

        private Sprite() { }

        internal static Sprite Create(string name, Vector2 size) => new Sprite { name = name, size = size };
    }

    public class Shader : Object
    {
        private Shader() { }

        /// <summary>A shader of that name: every name is taken as found.</summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    /// <summary>Keeps its shader, its keywords and the colours and floats set by name.</summary>
    public class Material : Object
    {
        internal Shader shader;
        internal readonly HashSet<string> keywords = new HashSet<string>();
        internal readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            keywords.UnionWith(source.keywords);
            foreach (var pair in source.colors) colors[pair.Key] = pair.Value;
            foreach (var pair in source.floats) floats[pair.Key] = pair.Value;
        }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void SetColor(string name, Color value) => colors[name] = value;
        public void SetFloat(string name, float value) => floats[name] = value;
    }

    /// <summary>Its points (two at first, as in Unity), widths and colours.</summary>
    public class LineRenderer : Renderer
    {
        private Vector3[] positions = { Vector3.zero, Vector3.forward };

        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, Math.Max(0, value));
        }

        public Vector3 GetPosition(int index)
        {
            if (index >= 0 && index < positions.Length) return positions[index];
            Debug.LogError("LineRenderer.GetPosition index out of bounds!");
            return Vector3.zero;
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index >= 0 && index < positions.Length) positions[index] = position;
            else Debug.LogError("LineRenderer.SetPosition index out of bounds!");
        }

        /// <summary>Sets as many points as the line has.</summary>
        public void SetPositions(Vector3[] positions) =>
            Array.Copy(positions, this.positions, Math.Min(positions.Length, this.positions.Length));
    }

    public class TextMesh : Component
    {
        public Color color { get; set; } = Color.white;
        public int fontSize { get; set; }
    }

    /// <summary>Plays no animation: it records the triggers set, in order.</summary>
    public class Animator : Behaviour
    {
        [NonSerialized] internal readonly List<string> triggers = new List<string>();

        public void SetTrigger(string name) => triggers.Add(name);
    }
}

namespace UnityEngine.Rendering
{
    // Two scripts have `using UnityEngine.Rendering;` and use nothing from it: the directive only
    // needs the namespace to exist, and an internal type is enough for that.
    internal static class NamespacePlaceholder { }
}
