// Stand-in for Unity Standard Assets image effects (UnityStandardAssets.ImageEffects, headless): camera components the code only switches on and off.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects {
    public class Bloom : MonoBehaviour {
    }

    public class Tonemapping : MonoBehaviour {
    }
}
