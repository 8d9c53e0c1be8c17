/// <summary>
/// Plays every animation state on this object's Animation component at once, looping, each on its
/// own layer (0, 1, 2, …) so none stops another.
/// </summary>
public class PlayAllAnimationStates : UnityEngine.MonoBehaviour {
    private void Start() {
        UnityEngine.Animation animationComponent = base.GetComponent<UnityEngine.Animation>();
        int layer = 0;
        foreach (UnityEngine.AnimationState state in animationComponent) {
            state.enabled = true;
            state.wrapMode = UnityEngine.WrapMode.Loop;
            state.layer = layer++;
            animationComponent.Play(state.name);
        }
    }

    private void Update() {
    }
}
