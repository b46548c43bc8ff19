// Stand-in for Unity's ParticleSystem and its modules (UnityEngine): play state and module values held, no particles simulated.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        bool playing = true;
        bool emissionEnabled = true;
        float rateOverTime = 10f, rateOverDistance;
        int maxCount = 1000;

        public bool isPlaying { get { return playing; } }
        public void Play() { playing = true; }
        public void Stop() { playing = false; }

        public EmissionModule emission { get { return new EmissionModule(this); } }
        public MainModule main { get { return new MainModule(this); } }

        public float emissionRate { get { return rateOverTime; } set { rateOverTime = value; } }
        public float gravityModifier { get; set; }
        public float startSize { get; set; } = 1f;
        public float startSpeed { get; set; } = 5f;

        /// <summary>
        /// No particles are ever simulated, so this always returns zero and leaves the array
        /// untouched, unlike Unity, which copies the live particles into it.
        /// </summary>
        public int GetParticles(Particle[] particles) { return 0; }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get { return ps.emissionEnabled; } set { ps.emissionEnabled = value; } }
            public float rateOverTimeMultiplier { get { return ps.rateOverTime; } set { ps.rateOverTime = value; } }
            public float rateOverDistanceMultiplier { get { return ps.rateOverDistance; } set { ps.rateOverDistance = value; } }
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public int maxParticles { get { return ps.maxCount; } set { ps.maxCount = value; } }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
        }
    }
}
