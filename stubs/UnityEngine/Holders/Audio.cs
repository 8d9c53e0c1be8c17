// Stand-in for UnityEngine.AudioSource and AudioClip (headless): no sound; the source keeps its clip, volume, range, loop and playing state.
namespace UnityEngine {
    public class AudioClip : Object {
    }

    public class AudioSource : Behaviour {
        public AudioSource() {
            volume = 1;
            maxDistance = 500;
        }

        public AudioClip clip { get; set; }
        public float volume { get; set; }
        public float maxDistance { get; set; }
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() {
            isPlaying = true;
        }

        public void Stop() {
            isPlaying = false;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale) {
        }
    }
}
