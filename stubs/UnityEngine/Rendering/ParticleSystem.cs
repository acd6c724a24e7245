// Stand-in for UnityEngine.ParticleSystem: play, pause and stop states, emission over time and by
// Emit, particles that age and die after their lifetime (scaled time), and the main and emission
// modules, whose values write through to the system as Unity's module structs do.
using System.Collections.Generic;

namespace UnityEngine
{
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component, IClockDriven
    {
        private enum State { Stopped, Playing, Paused }

        private State state;
        private bool emitting;
        private float systemTime;
        private float emitCarry;
        private List<float> particleAges = new List<float>();

        private bool loop = true;
        private float duration = 5f;
        private MinMaxCurve startLifetime = 5f;
        private float simulationSpeed = 1f;
        private bool playOnAwake = true;
        private bool emissionEnabled = true;
        private MinMaxCurve rateOverTime = 10f;

        /// <summary>A new system plays at once when it plays on awake (the default), as in Unity.</summary>
        public ParticleSystem()
        {
            ComponentClock.Add(this);
            // The field initializer makes playOnAwake true here, so every new system starts
            // playing, and setting main.playOnAwake afterwards changes nothing; Unity checks the
            // setting when the object wakes.
            if (playOnAwake)
            {
                StartPlaying();
            }
        }

        public bool isPlaying { get { return state == State.Playing; } }
        public bool isPaused { get { return state == State.Paused; } }
        public bool isStopped { get { return state == State.Stopped; } }
        public bool isEmitting { get { return state == State.Playing && emitting; } }
        public int particleCount { get { return particleAges.Count; } }

        /// <summary>Seconds into the current cycle.</summary>
        public float time { get { return systemTime; } }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem system in Targets(withChildren))
            {
                system.PlaySelf();
            }
        }

        public void Pause(bool withChildren = true)
        {
            foreach (ParticleSystem system in Targets(withChildren))
            {
                if (system.state == State.Playing)
                {
                    system.state = State.Paused;
                }
            }
        }

        /// <summary>Stops emitting; the system stays playing until its last particles die.</summary>
        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem system in Targets(withChildren))
            {
                system.emitting = false;
                system.systemTime = 0f;
                system.emitCarry = 0f;
                if (system.particleAges.Count == 0 || system.state == State.Paused)
                {
                    system.state = State.Stopped;
                }
            }
        }

        /// <summary>Removes all live particles.</summary>
        public void Clear(bool withChildren = true)
        {
            foreach (ParticleSystem system in Targets(withChildren))
            {
                system.particleAges.Clear();
                if (system.state == State.Playing && !system.emitting)
                {
                    system.state = State.Stopped;
                }
            }
        }

        /// <summary>Adds count particles at once, whether or not the system is playing.</summary>
        public void Emit(int count)
        {
            for (int i = 0; i < count; i++)
            {
                particleAges.Add(0f);
            }
        }

        private IEnumerable<ParticleSystem> Targets(bool withChildren)
        {
            if (!withChildren)
            {
                return new[] { this };
            }
            List<ParticleSystem> systems = new List<ParticleSystem> { this };
            foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>(true))
            {
                if (!ReferenceEquals(child, this))
                {
                    systems.Add(child);
                }
            }
            return systems;
        }

        private void PlaySelf()
        {
            if (state == State.Paused)
            {
                state = State.Playing;
                return;
            }
            if (state == State.Playing && emitting)
            {
                return;
            }
            StartPlaying();
        }

        private void StartPlaying()
        {
            state = State.Playing;
            emitting = true;
            systemTime = 0f;
            emitCarry = 0f;
        }

        void IClockDriven.Advance()
        {
            if (state == State.Paused || !ComponentClock.IsRunning(this))
            {
                return;
            }
            float dt = Time.deltaTime * simulationSpeed;
            for (int i = particleAges.Count - 1; i >= 0; i--)
            {
                particleAges[i] += dt;
                // Each particle dies by the lifetime set now, so changing startLifetime shortens
                // or stretches particles already alive, whereas Unity fixes each particle's
                // lifetime when it is born.
                if (particleAges[i] >= startLifetime.constant)
                {
                    particleAges.RemoveAt(i);
                }
            }
            if (state == State.Playing && emitting)
            {
                systemTime += dt;
                if (emissionEnabled)
                {
                    emitCarry += rateOverTime.constant * dt;
                    int born = (int)emitCarry;
                    emitCarry -= born;
                    for (int i = 0; i < born; i++)
                    {
                        // This stub has no cap on the particle count, here or in Emit, whereas
                        // Unity stops adding particles at main.maxParticles, which is 1000 by
                        // default.
                        particleAges.Add(0f);
                    }
                }
                if (systemTime >= duration)
                {
                    if (loop && duration > 0f)
                    {
                        systemTime %= duration;
                    }
                    else
                    {
                        emitting = false;
                    }
                }
            }
            if (state == State.Playing && !emitting && particleAges.Count == 0)
            {
                state = State.Stopped;
            }
        }

        /// <summary>The main settings; a copy that writes through to its system.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool loop
            {
                get { return system.loop; }
                set { system.loop = value; }
            }

            public float duration
            {
                get { return system.duration; }
                set { system.duration = value; }
            }

            public MinMaxCurve startLifetime
            {
                get { return system.startLifetime; }
                set { system.startLifetime = value; }
            }

            public float simulationSpeed
            {
                get { return system.simulationSpeed; }
                set { system.simulationSpeed = value; }
            }

            public bool playOnAwake
            {
                get { return system.playOnAwake; }
                set { system.playOnAwake = value; }
            }
        }

        /// <summary>The emission settings; a copy that writes through to its system.</summary>
        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get { return system.emissionEnabled; }
                set { system.emissionEnabled = value; }
            }

            public MinMaxCurve rateOverTime
            {
                get { return system.rateOverTime; }
                set { system.rateOverTime = value; }
            }
        }

        /// <summary>A value that Unity may vary over time; here always its constant.</summary>
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant)
            {
                this.constant = constant;
            }

            public float constant { get; set; }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }
    }
}
