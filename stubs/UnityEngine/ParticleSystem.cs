// Stand-in for UnityEngine.ParticleSystem and its modules (Unity is not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        // Main module.
        private bool playOnAwake = true;
        /// <summary>
        /// Only stored: emission never repeats here, unlike a looping Unity system, which emits
        /// again every duration cycle.
        /// </summary>
        private bool loop = true;
        private int maxParticles = 1000;
        private ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
        private ParticleSystemStopAction stopAction = ParticleSystemStopAction.None;
        private float simulationSpeed = 1f;
        private ParticleSystemSimulationSpace simulationSpace = ParticleSystemSimulationSpace.Local;
        private ParticleSystemCullingMode cullingMode = ParticleSystemCullingMode.Automatic;
        private MinMaxCurve startDelay = 0f;
        private MinMaxCurve startSpeed = 5f;
        private MinMaxCurve startLifetime = 5f;
        private MinMaxCurve startSize = 1f;
        private MinMaxGradient startColor = Color.white;

        // Other modules.
        private bool emissionEnabled = true;
        /// <summary>
        /// Advance ignores this and emits bursts only, whereas Unity emits this many particles per
        /// second while the system plays.
        /// </summary>
        private MinMaxCurve rateOverTime = 10f;
        private MinMaxCurve rateOverDistance = 0f;
        /// <summary>
        /// Each burst fires once, at startDelay plus its time. Unity bursts also have a cycle
        /// count, a repeat interval and a probability, which are absent here.
        /// </summary>
        private Burst[] bursts = Array.Empty<Burst>();
        /// <summary>
        /// The shape, trail, sub-emitter, collision, trigger, force, light and over-lifetime
        /// settings are only stored and change nothing in this simulation, unlike Unity.
        /// </summary>
        private bool shapeEnabled = true;
        private float shapeRadius = 1f;
        private MeshRenderer shapeMeshRenderer;
        private SkinnedMeshRenderer shapeSkinnedMeshRenderer;
        private SpriteRenderer shapeSpriteRenderer;
        private bool trailsEnabled;
        private MinMaxGradient trailColor = Color.white;
        private bool subEmittersEnabled;
        private bool collisionEnabled;
        private bool triggerEnabled;
        private bool externalForcesEnabled;
        private bool lightsEnabled;
        private bool colorOverLifetimeEnabled;
        private MinMaxGradient colorOverLifetimeColor = Color.white;
        private bool sizeOverLifetimeEnabled;
        private bool velocityOverLifetimeEnabled;
        private bool noiseEnabled;

        // Playback state.
        private bool playing;
        private bool paused;
        private float simulatedTime;
        private List<Particle> alive = new List<Particle>();

        /// <summary>
        /// Ignored: each emitted particle's seed is randomSeed plus its index in the burst, while
        /// Unity picks fresh seeds when this is true.
        /// </summary>
        public bool useAutoRandomSeed { get; set; } = true;

        public uint randomSeed { get; set; }

        public bool isPlaying => playing;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public TrailModule trails => new TrailModule(this);
        public SubEmittersModule subEmitters => new SubEmittersModule(this);
        public CollisionModule collision => new CollisionModule(this);
        public TriggerModule trigger => new TriggerModule(this);
        public ExternalForcesModule externalForces => new ExternalForcesModule(this);
        public LightsModule lights => new LightsModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);
        public NoiseModule noise => new NoiseModule(this);

        private IEnumerable<ParticleSystem> Targets(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play(bool withChildren = true)
        {
            foreach (var ps in Targets(withChildren))
            {
                if (!ps.playing && !ps.paused) ps.Restart();
                ps.playing = true;
                ps.paused = false;
            }
        }

        /// <summary>
        /// There are no default arguments here. Any behavior but StopEmittingAndClear leaves the
        /// live particles frozen, since only playing systems advance, whereas Unity's StopEmitting
        /// lets them live out their lifetimes.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var ps in Targets(withChildren))
            {
                ps.playing = false;
                ps.paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.Restart();
            }
        }

        public void Pause(bool withChildren = true)
        {
            foreach (var ps in Targets(withChildren))
            {
                ps.playing = false;
                ps.paused = true;
            }
        }

        // Fast-forwards by t seconds (from the start when restart is set) and leaves the system paused.
        public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep)
        {
            // fixedTimeStep is ignored, whereas Unity then advances the system in steps of
            // Time.fixedDeltaTime.
            foreach (var ps in Targets(withChildren))
            {
                if (restart) ps.Restart();
                ps.Advance(t * ps.simulationSpeed);
                ps.playing = false;
                ps.paused = true;
            }
        }

        public void SetParticles(Particle[] particles, int size)
        {
            alive.Clear();
            if (particles == null) return;
            for (int i = 0; i < Math.Min(size, particles.Length) && alive.Count < maxParticles; i++)
                alive.Add(particles[i]);
        }

        /// <summary>Live particles now.</summary>
        internal int particleCount => alive.Count;

        /// <summary>The colour its particles are drawn in: the first live one's, else the start colour.</summary>
        internal Color particleColor => alive.Count > 0 ? (Color)alive[0].startColor : startColor.color;

        /// <summary>Advances every playing system in an active object by the frame's time (the engine loop calls this once a frame).</summary>
        internal static void TickAll(float deltaTime)
        {
            foreach (var ps in LiveOfType<ParticleSystem>())
                if (ps.playing && ps.gameObject && ps.gameObject.activeInHierarchy) ps.Advance(deltaTime * ps.simulationSpeed);
        }

        private void Restart()
        {
            simulatedTime = 0f;
            alive.Clear();
        }

        // Ages the live particles and emits the bursts that fall inside the step.
        private void Advance(float dt)
        {
            if (dt <= 0f) return;
            float from = simulatedTime, to = simulatedTime + dt;
            for (int i = alive.Count - 1; i >= 0; i--)
            {
                var p = alive[i];
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0f) alive.RemoveAt(i);
                else alive[i] = p;
            }
            if (emissionEnabled)
            {
                float delay = startDelay.constant;
                foreach (var burst in bursts)
                {
                    float at = delay + burst.time;
                    if ((at > from || (from == 0f && at == 0f)) && at <= to)
                        for (int n = 0; n < burst.count.constant && alive.Count < maxParticles; n++)
                        {
                            float life = startLifetime.constant;
                            // Particles start at the origin and never move, since startSpeed,
                            // shape and simulation space are ignored. Unity spawns them across the
                            // shape and moves them.
                            alive.Add(new Particle
                            {
                                position = Vector3.zero,
                                startLifetime = life,
                                remainingLifetime = life - (to - at),
                                startSize = startSize.constant,
                                startColor = startColor.color,
                                randomSeed = randomSeed + (uint)n
                            });
                        }
                }
            }
            alive.RemoveAll(p => p.remainingLifetime <= 0f);
            simulatedTime = to;
        }

        internal override void OnBecameActive()
        {
            if (playOnAwake && !playing && !paused) Play(false);
        }

        internal override void OnAdded()
        {
            if (gameObject.activeInHierarchy) OnBecameActive();
        }

        internal override void AfterClone()
        {
            bursts = (Burst[])bursts.Clone();
            alive = new List<Particle>(alive);
            playing = false;
            paused = false;
        }

        /// <summary>
        /// Holds a single constant, so every read uses this value. Unity's curve modes, curves and
        /// random ranges are absent.
        /// </summary>
        public struct MinMaxCurve
        {
            internal float constant;

            public MinMaxCurve(float constant)
            {
                this.constant = constant;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color)
            {
                mode = ParticleSystemGradientMode.Color;
                this.color = color;
                colorMin = colorMax = color;
                gradient = gradientMin = gradientMax = null;
            }

            public MinMaxGradient(Color min, Color max)
            {
                mode = ParticleSystemGradientMode.TwoColors;
                color = max;
                colorMin = min;
                colorMax = max;
                gradient = gradientMin = gradientMax = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                mode = ParticleSystemGradientMode.Gradient;
                color = colorMin = colorMax = Color.white;
                this.gradient = gradient;
                gradientMin = null;
                gradientMax = gradient;
            }

            public MinMaxGradient(Gradient min, Gradient max)
            {
                mode = ParticleSystemGradientMode.TwoGradients;
                color = colorMin = colorMax = Color.white;
                gradient = max;
                gradientMin = min;
                gradientMax = max;
            }

            public ParticleSystemGradientMode mode { get; set; }
            public Color color { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Gradient gradient { get; set; }
            public Gradient gradientMin { get; set; }
            public Gradient gradientMax { get; set; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct Burst
        {
            public Burst(float _time, short _count)
            {
                time = _time;
                count = _count;
            }

            public float time { get; set; }

            public MinMaxCurve count { get; set; }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public float startLifetime { get; set; }
            public float remainingLifetime { get; set; }
            public float startSize { get; set; }
            public Color32 startColor { get; set; }
            public uint randomSeed { get; set; }
        }

        public struct MainModule
        {
            private readonly ParticleSystem ps;

            internal MainModule(ParticleSystem ps)
            {
                this.ps = ps;
            }

            public bool playOnAwake { get => ps.playOnAwake; set => ps.playOnAwake = value; }
            public bool loop { get => ps.loop; set => ps.loop = value; }
            public int maxParticles { get => ps.maxParticles; set => ps.maxParticles = Math.Max(0, value); }
            public ParticleSystemScalingMode scalingMode { get => ps.scalingMode; set => ps.scalingMode = value; }
            public ParticleSystemStopAction stopAction { get => ps.stopAction; set => ps.stopAction = value; }
            public float simulationSpeed { get => ps.simulationSpeed; set => ps.simulationSpeed = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => ps.simulationSpace; set => ps.simulationSpace = value; }
            public ParticleSystemCullingMode cullingMode { get => ps.cullingMode; set => ps.cullingMode = value; }
            public MinMaxCurve startDelay { get => ps.startDelay; set => ps.startDelay = value; }
            public MinMaxCurve startSpeed { get => ps.startSpeed; set => ps.startSpeed = value; }
            public MinMaxCurve startLifetime { get => ps.startLifetime; set => ps.startLifetime = value; }
            public MinMaxCurve startSize { get => ps.startSize; set => ps.startSize = value; }
            public MinMaxGradient startColor { get => ps.startColor; set => ps.startColor = value; }
            public float startSizeMultiplier { get => ps.startSize.constant; set => ps.startSize.constant = value; }
            public float startSpeedMultiplier { get => ps.startSpeed.constant; set => ps.startSpeed.constant = value; }
            public float startLifetimeMultiplier { get => ps.startLifetime.constant; set => ps.startLifetime.constant = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem ps;

            internal EmissionModule(ParticleSystem ps)
            {
                this.ps = ps;
            }

            public bool enabled { get => ps.emissionEnabled; set => ps.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => ps.rateOverTime; set => ps.rateOverTime = value; }
            public MinMaxCurve rateOverDistance { get => ps.rateOverDistance; set => ps.rateOverDistance = value; }

            public void SetBursts(Burst[] bursts) => ps.bursts = bursts == null ? Array.Empty<Burst>() : (Burst[])bursts.Clone();
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem ps;

            internal ShapeModule(ParticleSystem ps)
            {
                this.ps = ps;
            }

            public bool enabled { get => ps.shapeEnabled; set => ps.shapeEnabled = value; }
            public float radius { get => ps.shapeRadius; set => ps.shapeRadius = value; }
            public MeshRenderer meshRenderer { get => ps.shapeMeshRenderer; set => ps.shapeMeshRenderer = value; }
            public SkinnedMeshRenderer skinnedMeshRenderer { get => ps.shapeSkinnedMeshRenderer; set => ps.shapeSkinnedMeshRenderer = value; }
            public SpriteRenderer spriteRenderer { get => ps.shapeSpriteRenderer; set => ps.shapeSpriteRenderer = value; }
        }

        public struct TrailModule
        {
            private readonly ParticleSystem ps;

            internal TrailModule(ParticleSystem ps)
            {
                this.ps = ps;
            }

            public bool enabled { get => ps.trailsEnabled; set => ps.trailsEnabled = value; }
            public MinMaxGradient colorOverLifetime { get => ps.trailColor; set => ps.trailColor = value; }
        }

        public struct SubEmittersModule
        {
            private readonly ParticleSystem ps;

            internal SubEmittersModule(ParticleSystem ps)
            {
                this.ps = ps;
            }

            public bool enabled { get => ps.subEmittersEnabled; set => ps.subEmittersEnabled = value; }
        }

        public struct CollisionModule
        {
            private readonly ParticleSystem ps;

            internal CollisionModule(ParticleSystem ps)
            {
                this.ps = ps;
            }

            public bool enabled { get => ps.collisionEnabled; set => ps.collisionEnabled = value; }
        }

        public struct TriggerModule
        {
            private readonly ParticleSystem ps;

            internal TriggerModule(ParticleSystem ps)
            {
                this.ps = ps;
            }

            public bool enabled { get => ps.triggerEnabled; set => ps.triggerEnabled = value; }
        }

        public struct ExternalForcesModule
        {
            private readonly ParticleSystem ps;

            internal ExternalForcesModule(ParticleSystem ps)
            {
                this.ps = ps;
            }

            public bool enabled { get => ps.externalForcesEnabled; set => ps.externalForcesEnabled = value; }
        }

        public struct LightsModule
        {
            private readonly ParticleSystem ps;

            internal LightsModule(ParticleSystem ps)
            {
                this.ps = ps;
            }

            public bool enabled { get => ps.lightsEnabled; set => ps.lightsEnabled = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem ps;

            internal ColorOverLifetimeModule(ParticleSystem ps)
            {
                this.ps = ps;
            }

            public bool enabled { get => ps.colorOverLifetimeEnabled; set => ps.colorOverLifetimeEnabled = value; }
            public MinMaxGradient color { get => ps.colorOverLifetimeColor; set => ps.colorOverLifetimeColor = value; }
        }

        public struct SizeOverLifetimeModule
        {
            private readonly ParticleSystem ps;

            internal SizeOverLifetimeModule(ParticleSystem ps)
            {
                this.ps = ps;
            }

            public bool enabled { get => ps.sizeOverLifetimeEnabled; set => ps.sizeOverLifetimeEnabled = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            private readonly ParticleSystem ps;

            internal VelocityOverLifetimeModule(ParticleSystem ps)
            {
                this.ps = ps;
            }

            public bool enabled { get => ps.velocityOverLifetimeEnabled; set => ps.velocityOverLifetimeEnabled = value; }
        }

        public struct NoiseModule
        {
            private readonly ParticleSystem ps;

            internal NoiseModule(ParticleSystem ps)
            {
                this.ps = ps;
            }

            public bool enabled { get => ps.noiseEnabled; set => ps.noiseEnabled = value; }
        }
    }
}
