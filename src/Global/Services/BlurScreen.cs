using UnityEngine;

/// <summary>
/// Blurs the sky behind open panels (on the "BlurScreen" object); the menu switches it with
/// enabled. The headless engine draws nothing, so there is nothing more to do here.
/// </summary>
public class BlurScreen : MonoBehaviour {
}
