// Stand-in for the Unity engine (UnityEngine): ParticleSystem, which keeps its play state and module settings and simulates no particles
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public enum ParticleSystemSimulationSpace
    {
        /// <summary>
        /// Unity's enum also has World and Custom; only Local is kept here.
        /// </summary>
        Local = 0
    }

    public class ParticleSystem : Component
    {
        private bool m_Playing;
        private bool m_Emitting;

        // Settings are kept on the system; the module structs are handles that read and write them.
        private Color m_StartColor = Color.white;
        private float m_GravityModifier;
        private int m_MaxParticles = 1000;
        private float m_RateOverTime = 10f;
        private float m_ShapeRadius = 1f;
        private Vector3 m_ShapePosition;
        private bool m_VelocityEnabled;
        private ParticleSystemSimulationSpace m_VelocitySpace;
        private float m_VelocityZ;
        private float m_VelocityYMultiplier = 1f;
        private float m_ForceX, m_ForceY;

        public bool isPlaying { get { return m_Playing; } }

        public bool isEmitting { get { return m_Playing && m_Emitting; } }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(this); } }
        public ForceOverLifetimeModule forceOverLifetime { get { return new ForceOverLifetimeModule(this); } }

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
            {
                ps.m_Playing = true;
                ps.m_Emitting = true;
            }
        }

        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }

        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }

        // No particles live here, so a system that stops emitting has nothing left to play.
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
            {
                ps.m_Emitting = false;
                ps.m_Playing = false;
            }
        }

        // There are no live particles to hand out.
        public int GetParticles(Particle[] particles)
        {
            return 0;
        }

        /// <summary>
        /// The given particles are dropped, where Unity replaces the system's particles with the
        /// first size of them.
        /// </summary>
        public void SetParticles(Particle[] particles, int size)
        {
        }

        private List<ParticleSystem> Targets(bool withChildren)
        {
            List<ParticleSystem> list = new List<ParticleSystem>();
            list.Add(this);
            if (withChildren && gameObject != null)
            {
                foreach (ParticleSystem ps in gameObject.GetComponentsInChildren<ParticleSystem>(true))
                {
                    if (!list.Contains(ps)) list.Add(ps);
                }
            }
            return list;
        }

        /// <summary>
        /// Unity's Particle has many more members, such as position and velocity; only
        /// remainingLifetime is kept.
        /// </summary>
        public struct Particle
        {
            public float remainingLifetime { get; set; }
        }

        /// <summary>
        /// Only a single constant is held; Unity's curve modes and random-between-two-constants
        /// values have no counterpart here.
        /// </summary>
        public struct MinMaxCurve
        {
            public float constant { get; set; }

            internal MinMaxCurve(float constant) { this.constant = constant; }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MinMaxGradient
        {
            /// <summary>
            /// color is internal here, while Unity's MinMaxGradient exposes it publicly.
            /// </summary>
            internal Color color { get; set; }

            internal MinMaxGradient(Color color) { this.color = color; }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        public struct MainModule
        {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system) { m_System = system; }

            public MinMaxGradient startColor
            {
                get { return new MinMaxGradient(m_System.m_StartColor); }
                set { m_System.m_StartColor = value.color; }
            }

            public MinMaxCurve gravityModifier
            {
                get { return new MinMaxCurve(m_System.m_GravityModifier); }
                set { m_System.m_GravityModifier = value.constant; }
            }

            public int maxParticles
            {
                get { return m_System.m_MaxParticles; }
                set { m_System.m_MaxParticles = value; }
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_System;

            internal EmissionModule(ParticleSystem system) { m_System = system; }

            public MinMaxCurve rateOverTime
            {
                get { return new MinMaxCurve(m_System.m_RateOverTime); }
                set { m_System.m_RateOverTime = value.constant; }
            }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem m_System;

            internal ShapeModule(ParticleSystem system) { m_System = system; }

            public float radius
            {
                get { return m_System.m_ShapeRadius; }
                set { m_System.m_ShapeRadius = value; }
            }

            public Vector3 position
            {
                get { return m_System.m_ShapePosition; }
                set { m_System.m_ShapePosition = value; }
            }
        }

        public struct VelocityOverLifetimeModule
        {
            private readonly ParticleSystem m_System;

            internal VelocityOverLifetimeModule(ParticleSystem system) { m_System = system; }

            public bool enabled
            {
                get { return m_System.m_VelocityEnabled; }
                set { m_System.m_VelocityEnabled = value; }
            }

            public ParticleSystemSimulationSpace space
            {
                get { return m_System.m_VelocitySpace; }
                set { m_System.m_VelocitySpace = value; }
            }

            public MinMaxCurve z
            {
                get { return new MinMaxCurve(m_System.m_VelocityZ); }
                set { m_System.m_VelocityZ = value.constant; }
            }

            public float yMultiplier
            {
                get { return m_System.m_VelocityYMultiplier; }
                set { m_System.m_VelocityYMultiplier = value; }
            }
        }

        public struct ForceOverLifetimeModule
        {
            private readonly ParticleSystem m_System;

            internal ForceOverLifetimeModule(ParticleSystem system) { m_System = system; }

            public MinMaxCurve x
            {
                get { return new MinMaxCurve(m_System.m_ForceX); }
                set { m_System.m_ForceX = value.constant; }
            }

            public MinMaxCurve y
            {
                get { return new MinMaxCurve(m_System.m_ForceY); }
                set { m_System.m_ForceY = value.constant; }
            }
        }
    }
}
