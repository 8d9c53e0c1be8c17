using UnityEngine;

namespace Evrerel.SolarWalk {
    /// <summary>Starts the analytics session with the key a subclass sets, and ends it on quit.</summary>
    public abstract class FlurryScript : MonoBehaviour {
        protected string ApiKey;

        protected virtual void Start() {
            FlurryAgent.Instance.startSession(ApiKey);
        }

        protected virtual void OnDestroy() {
            FlurryAgent.Instance.endSession();
        }
    }
}
