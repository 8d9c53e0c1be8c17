// Stand-in for UnityEngine.ParticleSystem (headless): keeps the old (5.x) start and emission settings, emits nothing.
namespace UnityEngine {
    public class ParticleSystem : Component {
        public ParticleSystem() {
            startSize = 1;
            startSpeed = 5;
            startColor = new Color(1, 1, 1, 1);
            emissionRate = 10;
            maxParticles = 1000;
        }

        public float startSize { get; set; }
        public float startSpeed { get; set; }
        public Color startColor { get; set; }
        public float emissionRate { get; set; }
        public int maxParticles { get; set; }
    }
}
