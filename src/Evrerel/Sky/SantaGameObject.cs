/*
 * Places and animates a holiday sleigh model that follows the scene object Objects.Instance.santa.
 * Awake hooks LoadingComplete into the prefab loader before starting the load. LoadingComplete
 * then caches the model renderer and both exhaust particle systems, which UpdateSanta drives every
 * frame. Each frame copies the object's transform and tints the model and particles with the
 * filter color. On the frame the object becomes selected, it triggers acceleration and a sound
 * while fading the global Audio.Volume to zero; the saved volume is restored once the object is
 * deselected.
 */
using UnityEngine;
using Evrerel;
using Evrerel.MathLib;
using Evrerel.Astronomy;

namespace Evrerel.Sky
{
    public class SantaGameObject : MonoBehaviour
    {
        [SerializeField] private PrefabResourceLoaderObject prefabLoader;

        private GameObject santaModelGameObject;
        private Renderer santaModelRenderer;

        private ParticleSystem leftParticleSystem;
        private ParticleSystem rightParticleSystem;

        private SkyObject lastSelectedObject;
        private AudioSource audioSource;
        private float lastVolume = 0;
        private float baseEmissionRate = 0;

        private Color lastColor = new Color(0, 0, 0, 0);
        private Color lastParticleColor = new Color(0, 0, 0, 0);

        private AnimatedFloat fade = new AnimatedFloat();

        void Awake()
        {
            name = "Santa";
            prefabLoader.LoadingComplete = LoadingComplete;
            prefabLoader.LoadResources();
            audioSource = GetComponent<AudioSource>();
        }

        void Update()
        {
            UpdateSanta();
        }

        void UpdateSanta()
        {
            var santa = Objects.Instance.santa;
            // The renderer and particle fields stay null until LoadingComplete runs, so nothing
            // happens until the loader reports ready.
            if (santa == null || !prefabLoader.IsReady) return;

            transform.localPosition = santa.position;
            transform.localRotation = santa.rotation;
            transform.localScale = santa.scale;

            var selectedObject = SkyCoreBase.SelectedObject;
            var infoFade = InfoState.infoFade;

            var color = VisualState.GetColorByKey("FilterColor", null);
            // When unselected, the model's alpha follows the info fade; when selected, it stays
            // fully opaque.
            color.a = selectedObject != santa ? infoFade : 1;

            // The shared material is written only when the color actually changes.
            if (lastColor != color)
            {
                lastColor = color;
                santaModelRenderer.sharedMaterial.SetColor("_Color", color);
            }

            // This scales all four channels, so the particles dim in RGB as well as alpha; for
            // example, infoFade 0.5 turns white into half-alpha grey.
            color *= infoFade;

            if (lastParticleColor != color)
            {
                lastParticleColor = color;

                leftParticleSystem.startColor = color;
                rightParticleSystem.startColor = color;
            }

            if (fade.Processing)
            {
                Audio.Volume = fade.Update(Time.deltaTime);
            }

            // This fires only on the frame the selection switches to this object: the clip plays
            // at 0.3, and the global volume, saved in lastVolume, fades to 0 over 0.5 through the
            // fade animation advanced above.
            if (selectedObject == santa && lastSelectedObject != santa)
            {
                santa.Accelerate();
                if (Audio.IsSoundsOn())
                {
                    audioSource.Play();
                    audioSource.volume = 0.3f;
                    lastVolume = Audio.Volume;
                    fade.StartAnimation(lastVolume, 0, Curve.NonLinear, 0.5f);
                }
            }

            // This runs on every frame while the object is deselected and the clip is still
            // playing, muting the clip and restoring the saved global volume.
            if (selectedObject != santa && audioSource.isPlaying)
            {
                audioSource.volume = 0f;
                Audio.Volume = lastVolume;
            }
            
            lastSelectedObject = selectedObject;

            float boost = santa.boost;
            if (boost > 0)
            {
                // For example, a base rate of 20 with boost 2 gives 20 * (1 + 1) = 40 for both the
                // rate and the particle cap. With boost 0 or less, the rates are left as they
                // were.
                float emissionRate = baseEmissionRate * (1.0f + boost * 0.5f);
                leftParticleSystem.maxParticles = (int)emissionRate;
                leftParticleSystem.emissionRate = emissionRate;
                rightParticleSystem.maxParticles = (int)emissionRate;
                rightParticleSystem.emissionRate = emissionRate;
            }
        }

        void LoadingComplete(int lod)
        {
            prefabLoader.lodGameObject.SetLayerRecursively(gameObject.layer);
            santaModelGameObject = prefabLoader.lodGameObject.transform.FindChild("tw_santa_mid").gameObject;

            leftParticleSystem = santaModelGameObject.transform.FindChild("Particle System Left").GetComponent<ParticleSystem>();
            rightParticleSystem = santaModelGameObject.transform.FindChild("Particle System Right").GetComponent<ParticleSystem>();

            santaModelRenderer = santaModelGameObject.GetComponent<Renderer>();
            santaModelRenderer.sharedMaterial.SetVector("_LightDir", new Vector4(0, 0, 1 , 0));

            // The left system's authored rate becomes the base for the boost scaling in
            // UpdateSanta.
            baseEmissionRate = leftParticleSystem.emissionRate;

            // This runs once right away, so the model is placed and tinted without waiting for the
            // next Update.
            UpdateSanta();
        }
    }
}
