using Evrerel.SolarWalk;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Switches the main camera's post effects (HDR, bloom, tonemapping) with the visual-effects
/// setting. Lives on the "CamerasEffects" object; made there on first use when the scene has none.
/// </summary>
public class CamerasEffectsManager : MonoBehaviour {
    /// <summary>Whether the device renders HDR; the headless engine takes every camera setting.</summary>
    public static bool HDRSupported = true;

    static CamerasEffectsManager instance;

    public static CamerasEffectsManager Instance {
        get {
            if (instance == null) {
                var go = GameObject.Find("CamerasEffects");
                if (go == null)
                    go = new GameObject("CamerasEffects");
                instance = go.GetComponent<CamerasEffectsManager>();
                if (instance == null)
                    instance = go.AddComponent<CamerasEffectsManager>();
            }
            return instance;
        }
    }

    void Awake() {
        instance = this;
    }

    void Start() {
        UpdateVisualEffectSupport();
    }

    public void UpdateVisualEffectSupport() {
        bool on = States.isVisualEffects && FeatureAvailability.SupportHDRVisualEffects;
        var cameraObject = GameObject.Find("CameraManager/Main Camera");
        if (cameraObject == null)
            return;
        var camera = cameraObject.GetComponent<Camera>();
        if (camera != null)
            camera.hdr = on;
        var bloom = cameraObject.GetComponent<Bloom>();
        if (bloom != null)
            bloom.enabled = on;
        var tonemapping = cameraObject.GetComponent<Tonemapping>();
        if (tonemapping != null)
            tonemapping.enabled = on;
    }
}
