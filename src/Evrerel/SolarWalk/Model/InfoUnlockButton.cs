using Evrerel.Interface;

namespace Evrerel.SolarWalk {
    // The info panel's hidden "backButton" (set in its prefab): a tap on a locked item or fact
    // clicks it, and it asks for the store.
    public class InfoUnlockButton : Button {
        public InfoUnlockButton() {
            OnButtonClick = x => InfoProvider.Instance.OpenStore();
        }
    }
}
