// Stand-in for Unity (not Unity): ParticleSystem keeps its modules' settings and counts its particles
// from the emission rate, bursts and lifetime over scaled time; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1 }
    public enum ParticleSystemShapeType { Cone = 4, Box = 5, ConeVolume = 8, Circle = 10 }
    public enum ParticleSystemStopAction { None = 0, Destroy = 2 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1, Mesh = 4 }
    public enum ParticleSystemCollisionType { Planes = 0, World = 1 }
    public enum ParticleSystemCollisionMode { Collision3D = 0 }
    public enum ParticleSystemCollisionQuality { High = 0, Low = 2 }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public float lengthScale { get; set; } = 2f;
        public float velocityScale { get; set; }
        public float maxParticleSize { get; set; } = 0.5f;
        public float minParticleSize { get; set; }
        public float sortingFudge { get; set; }
        public Mesh mesh { get; set; }
    }

    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            internal float min, max, multiplier;
            internal AnimationCurve curve;
            public MinMaxCurve(float min, float max) { this.min = min; this.max = max; multiplier = 1f; curve = null; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { min = max = this.multiplier = multiplier; this.curve = curve; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant, constant);
        }

        public struct MinMaxGradient
        {
            internal Color min, max;
            internal Gradient gradient;
            public MinMaxGradient(Color min, Color max) { this.min = min; this.max = max; gradient = null; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color, color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient { gradient = gradient };
        }

        public struct Burst
        {
            internal float time;
            internal short count;
            public Burst(float _time, short _count) { time = _time; count = _count; }
        }

        public sealed class MainModule
        {
            internal ParticleSystem ps;
            float dur = 5f;
            public float duration
            {
                get => dur;
                set { if (ps.isPlaying) Debug.LogError("Setting the duration while system is still playing is not supported."); else dur = value; }
            }
            public bool loop { get; set; } = true;
            public bool playOnAwake { get; set; } = true;
            public bool prewarm { get; set; }
            public int maxParticles { get; set; } = 1000;
            public MinMaxCurve gravityModifier { get; set; } = 0f;
            public ParticleSystemSimulationSpace simulationSpace { get; set; }
            public MinMaxGradient startColor { get; set; } = Color.white;
            public MinMaxCurve startLifetime { get; set; } = 5f;
            public MinMaxCurve startSpeed { get; set; } = 5f;
            public MinMaxCurve startSize { get; set; } = 1f;
            public bool startSize3D { get; set; }
            public MinMaxCurve startSizeX { get; set; } = 1f;
            public MinMaxCurve startSizeY { get; set; } = 1f;
            public MinMaxCurve startSizeZ { get; set; } = 1f;
            public MinMaxCurve startRotation { get; set; } = 0f;
            public bool startRotation3D { get; set; }
            public MinMaxCurve startRotationX { get; set; } = 0f;
            public MinMaxCurve startRotationY { get; set; } = 0f;
            public ParticleSystemStopAction stopAction { get; set; }
            internal MainModule Copia() => (MainModule)MemberwiseClone();
        }

        public sealed class EmissionModule
        {
            internal Burst[] rafagas = new Burst[0];
            public MinMaxCurve rateOverTime { get; set; } = 10f;
            public void SetBursts(Burst[] bursts) => rafagas = (Burst[])bursts.Clone();
            internal EmissionModule Copia() => (EmissionModule)MemberwiseClone();
        }

        public sealed class ShapeModule
        {
            public ParticleSystemShapeType shapeType { get; set; } = ParticleSystemShapeType.Cone;
            public float angle { get; set; } = 25f;
            public float radius { get; set; } = 1f;
            public float radiusThickness { get; set; } = 1f;
            public float length { get; set; } = 5f;
            public Vector3 position { get; set; }
            public Vector3 scale { get; set; } = Vector3.one;
            internal ShapeModule Copia() => (ShapeModule)MemberwiseClone();
        }

        public sealed class NoiseModule
        {
            public bool enabled { get; set; }
            public MinMaxCurve strength { get; set; } = 1f;
            public float frequency { get; set; } = 0.5f;
            public MinMaxCurve scrollSpeed { get; set; } = 0f;
            internal NoiseModule Copia() => (NoiseModule)MemberwiseClone();
        }

        public sealed class VelocityOverLifetimeModule
        {
            public bool enabled { get; set; }
            public ParticleSystemSimulationSpace space { get; set; }
            public MinMaxCurve x { get; set; } = 0f;
            public MinMaxCurve y { get; set; } = 0f;
            public MinMaxCurve z { get; set; } = 0f;
            internal VelocityOverLifetimeModule Copia() => (VelocityOverLifetimeModule)MemberwiseClone();
        }

        public sealed class ColorOverLifetimeModule
        {
            public bool enabled { get; set; }
            public MinMaxGradient color { get; set; } = Color.white;
            internal ColorOverLifetimeModule Copia() => (ColorOverLifetimeModule)MemberwiseClone();
        }

        public sealed class SizeOverLifetimeModule
        {
            public bool enabled { get; set; }
            public MinMaxCurve size { get; set; } = 1f;
            internal SizeOverLifetimeModule Copia() => (SizeOverLifetimeModule)MemberwiseClone();
        }

        public sealed class CollisionModule
        {
            public bool enabled { get; set; }
            public ParticleSystemCollisionType type { get; set; }
            public ParticleSystemCollisionMode mode { get; set; }
            public ParticleSystemCollisionQuality quality { get; set; }
            public MinMaxCurve lifetimeLoss { get; set; } = 0f;
            public float radiusScale { get; set; } = 1f;
            public LayerMask collidesWith { get; set; } = -1;
            internal CollisionModule Copia() => (CollisionModule)MemberwiseClone();
        }

        MainModule mMain = new MainModule();
        EmissionModule mEmision = new EmissionModule();
        ShapeModule mForma = new ShapeModule();
        NoiseModule mRuido = new NoiseModule();
        VelocityOverLifetimeModule mVel = new VelocityOverLifetimeModule();
        ColorOverLifetimeModule mColor = new ColorOverLifetimeModule();
        SizeOverLifetimeModule mTam = new SizeOverLifetimeModule();
        CollisionModule mChoque = new CollisionModule();

        bool jugando;                       // emitiendo desde Play hasta Stop
        float inicio, parada = float.NegativeInfinity, borrado = float.NegativeInfinity;
        bool usado;

        public MainModule main { get { mMain.ps = this; return mMain; } }
        public EmissionModule emission => mEmision;
        public ShapeModule shape => mForma;
        public NoiseModule noise => mRuido;
        public VelocityOverLifetimeModule velocityOverLifetime => mVel;
        public ColorOverLifetimeModule colorOverLifetime => mColor;
        public SizeOverLifetimeModule sizeOverLifetime => mTam;
        public CollisionModule collision => mChoque;

        internal override void OnComponentAdded()
        {
            if (!GetComponent<ParticleSystemRenderer>()) gameObject.AddComponent<ParticleSystemRenderer>();
            if (mMain.playOnAwake && gameObject.activeInHierarchy) Arrancar();
        }

        internal override void AfterClone()
        {
            mMain = mMain.Copia(); mMain.ps = this; mEmision = mEmision.Copia(); mForma = mForma.Copia();
            mRuido = mRuido.Copia(); mVel = mVel.Copia(); mColor = mColor.Copia(); mTam = mTam.Copia(); mChoque = mChoque.Copia();
            jugando = false; usado = false;
            if (mMain.playOnAwake && gameObject.activeInHierarchy) Arrancar();
        }

        float Vida => mMain.startLifetime.max;
        float FinEmision
        {
            get
            {
                float fin = mMain.loop ? float.PositiveInfinity : inicio + mMain.duration;
                return jugando ? fin : Mathf.Min(fin, parada);
            }
        }

        public bool isPlaying => jugando && (mMain.loop || Time.time < inicio + mMain.duration + Vida);

        public int particleCount
        {
            get
            {
                if (!usado) return 0;
                float t = Time.time, desde = Mathf.Max(Mathf.Max(t - Vida, inicio), borrado), hasta = Mathf.Min(t, FinEmision);
                float n = Mathf.Max(0f, hasta - desde) * mEmision.rateOverTime.max;
                foreach (var b in mEmision.rafagas)
                {
                    float tb = inicio + b.time;
                    if (tb >= desde && tb <= hasta) n += b.count;
                }
                return Mathf.Min(mMain.maxParticles, Mathf.FloorToInt(n));
            }
        }

        void Arrancar()
        {
            if (jugando && isPlaying) return;
            jugando = usado = true;
            inicio = Time.time - (mMain.prewarm && mMain.loop ? mMain.duration : 0f);
            if (!mMain.loop && mMain.stopAction == ParticleSystemStopAction.Destroy) Destroy(gameObject, mMain.duration + Vida);
        }

        List<ParticleSystem> ConHijos()
        {
            var l = new List<ParticleSystem>(GetComponentsInChildren<ParticleSystem>());
            if (!l.Contains(this)) l.Insert(0, this);
            return l;
        }

        public void Play() { foreach (var p in ConHijos()) p.Arrancar(); }
        public void Clear() { foreach (var p in ConHijos()) p.borrado = Time.time; }
        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var p in withChildren ? ConHijos() : new List<ParticleSystem> { this })
            {
                if (p.jugando) { p.jugando = false; p.parada = Time.time; }
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) p.borrado = Time.time;
                if (p.usado && p.mMain.stopAction == ParticleSystemStopAction.Destroy) Destroy(p.gameObject, p.particleCount > 0 ? p.Vida : 0f);
            }
        }
    }
}
