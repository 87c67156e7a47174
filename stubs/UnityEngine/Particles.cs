// Stand-in for the Unity engine, written for this project: ParticleSystem, which emits nothing but
// keeps its modules' values and whether it plays and emits. Its modules are structs that read and
// write through to their system, as Unity's do, so a module kept in a variable still changes it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemCurveMode { Constant, Curve, TwoConstants }

    public enum ParticleSystemShapeType { Cone }

    public enum ParticleSystemSimulationSpace { Local }

    public enum ParticleSystemStopAction { None, Destroy }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystem : Component
    {
        // Main module.
        internal float duration = 5f;
        internal MinMaxCurve startLifetime = 5f;
        internal MinMaxCurve startSize = 1f;
        internal MinMaxGradient startColor = Color.white;
        internal ParticleSystemStopAction stopAction;
        // Emission.
        internal bool emissionEnabled = true;
        internal MinMaxCurve rateOverTime = 10f;
        // Shape.
        internal bool shapeEnabled = true;
        internal float shapeAngle = 25f;
        internal ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
        internal Vector3 shapeRotation;
        // Velocity over lifetime.
        internal bool velocityEnabled;
        internal MinMaxCurve velocityX, velocityY, velocityZ;
        internal ParticleSystemSimulationSpace velocitySpace;
        // Colour over lifetime.
        internal bool colorEnabled;
        internal MinMaxGradient lifetimeColor = Color.white;

        /// <summary>A new system plays from the start, as with Unity's default "play on awake".</summary>
        [NonSerialized] internal bool playing = true;
        [NonSerialized] private bool emitting = true;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        internal bool isPlaying => playing && gameObject.activeInHierarchy;
        public bool isEmitting => emitting && gameObject.activeInHierarchy;

        /// <summary>Plays this system and those of its children.</summary>
        public void Play()
        {
            foreach (ParticleSystem ps in WithChildren(true)) ps.playing = ps.emitting = true;
        }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            // stopBehavior is ignored here, and both values stop playing and emitting at once. In
            // Unity, StopEmitting lets live particles run out and only StopEmittingAndClear
            // removes them.
            foreach (ParticleSystem ps in WithChildren(withChildren)) ps.playing = ps.emitting = false;
        }

        private List<ParticleSystem> WithChildren(bool withChildren)
        {
            var list = new List<ParticleSystem> { this };
            if (withChildren)
                foreach (Transform child in transform.children) child.gameObject.CollectInChildren(list, true);
            return list;
        }

        public struct MinMaxCurve
        {
            private ParticleSystemCurveMode curveMode;
            private float min, max;
            internal float curveMultiplier;
            internal AnimationCurve curve;

            public MinMaxCurve(float constant)
            {
                curveMode = ParticleSystemCurveMode.Constant;
                min = 0f;
                max = constant;
                curveMultiplier = 0f;
                curve = null;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve)
            {
                curveMode = ParticleSystemCurveMode.Curve;
                min = max = 0f;
                curveMultiplier = multiplier;
                this.curve = curve;
            }

            public ParticleSystemCurveMode mode { get => curveMode; set => curveMode = value; }
            /// <summary>The same value as constantMax, as in Unity.</summary>
            public float constant { get => max; set => max = value; }
            public float constantMax { get => max; set => max = value; }
            public float constantMin { get => min; set => min = value; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            internal Color color;
            internal Gradient gradient;

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient { color = color };
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient { gradient = gradient };
        }

        public struct MainModule
        {
            private readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }

            public float duration { get => system.duration; set => system.duration = value; }
            public MinMaxCurve startLifetime { get => system.startLifetime; set => system.startLifetime = value; }
            public MinMaxCurve startSize { get => system.startSize; set => system.startSize = value; }
            public MinMaxGradient startColor { get => system.startColor; set => system.startColor = value; }
            public ParticleSystemStopAction stopAction { get => system.stopAction; set => system.stopAction = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public bool enabled { get => system.emissionEnabled; set => system.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => system.rateOverTime; set => system.rateOverTime = value; }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem system;
            internal ShapeModule(ParticleSystem system) { this.system = system; }

            public bool enabled { get => system.shapeEnabled; set => system.shapeEnabled = value; }
            public float angle { get => system.shapeAngle; set => system.shapeAngle = value; }
            public ParticleSystemShapeType shapeType { get => system.shapeType; set => system.shapeType = value; }
            public Vector3 rotation { get => system.shapeRotation; set => system.shapeRotation = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            private readonly ParticleSystem system;
            internal VelocityOverLifetimeModule(ParticleSystem system) { this.system = system; }

            public bool enabled { get => system.velocityEnabled; set => system.velocityEnabled = value; }
            public MinMaxCurve x { get => system.velocityX; set => system.velocityX = value; }
            public MinMaxCurve y { get => system.velocityY; set => system.velocityY = value; }
            public MinMaxCurve z { get => system.velocityZ; set => system.velocityZ = value; }
            public ParticleSystemSimulationSpace space { get => system.velocitySpace; set => system.velocitySpace = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem system;
            internal ColorOverLifetimeModule(ParticleSystem system) { this.system = system; }

            public bool enabled { get => system.colorEnabled; set => system.colorEnabled = value; }
            public MinMaxGradient color { get => system.lifetimeColor; set => system.lifetimeColor = value; }
        }
    }
}
