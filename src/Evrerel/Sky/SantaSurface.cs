/*
 * Finds a model child and its left and right particle systems. Each frame it ties the particles'
 * start size to the model's world scale and switches them on or off to match particlesEnabled.
 * Init is retried every frame until the model child exists, and nothing is changed before then.
 */
using UnityEngine;

namespace Evrerel.Sky
{
    public class SantaSurface : MonoBehaviour
    {
        public GameObject santaModelGameObject;
        
        private Renderer santaModelRenderer;
        
        private ParticleSystem leftParticleSystem;
        private ParticleSystem rightParticleSystem;

        public bool particlesEnabled = true;

        private void Start()
        {
            if (Init())
            {
                // Zero speed and a near-zero size hide the particles. Because Start runs before
                // the first Update, Update overwrites both values in the same frame once Init
                // succeeds.
                leftParticleSystem.startSpeed = 0f;
                rightParticleSystem.startSpeed = 0f;
                leftParticleSystem.startSize = 0.0000000001f;
                rightParticleSystem.startSize = 0.0000000001f;
            }
        }

        /// <summary>
        /// Returns false until the model child exists; the particle systems are looked up once the
        /// model is known, whether it is found here or assigned in the inspector.
        /// </summary>
        private bool Init()
        {
            if (santaModelGameObject == null)
            {
                var findChildRecursively = Utils.FindChildRecursively(transform, "tw_santa_mid");
                if (findChildRecursively == null)
                {
                    return false;
                }

                santaModelGameObject = findChildRecursively.gameObject;
            }

            // Only the left system is checked, so the lookups run once. Transform.FindChild
            // returns null for a missing name, and calling GetComponent on that null then throws.
            if (leftParticleSystem == null)
            {
                leftParticleSystem =
                    santaModelGameObject.transform.FindChild("Particle System Left").GetComponent<ParticleSystem>();
                rightParticleSystem =
                    santaModelGameObject.transform.FindChild("Particle System Right").GetComponent<ParticleSystem>();
                santaModelRenderer = santaModelGameObject.GetComponent<Renderer>();
            }

            return true;
        }

        private void Update()
        {
            if (Init())
            {
                leftParticleSystem.startSpeed = 0.02f;
                rightParticleSystem.startSpeed = 0.02f;
                // Size follows the model's world X scale; for example, a lossy scale of 2 gives
                // 0.2.
                leftParticleSystem.startSize = santaModelGameObject.transform.lossyScale.x * 0.1f;
                rightParticleSystem.startSize = santaModelGameObject.transform.lossyScale.x * 0.1f;
                UpdateParticlesEnabling();
            }
        }

        private void UpdateParticlesEnabling()
        {
            // Both systems switch together, so one inactive system is enough to activate both.
            // SetActive runs only when a change is needed.
            if (particlesEnabled && (!leftParticleSystem.gameObject.activeSelf || !rightParticleSystem.gameObject.activeSelf))
            {
                leftParticleSystem.gameObject.SetActive(true);
                rightParticleSystem.gameObject.SetActive(true);
            }
            else if (!particlesEnabled && (leftParticleSystem.gameObject.activeSelf || rightParticleSystem.gameObject.activeSelf))
            {
                leftParticleSystem.gameObject.SetActive(false);
                rightParticleSystem.gameObject.SetActive(false);
            }
        }
    }
}
