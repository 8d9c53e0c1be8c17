// Evrerel.Engine: named by `using Evrerel.Engine;` (MissionList.cs, MissionView.cs, InteriorView.cs,
// PanelMenuFade.cs); nothing from it is needed by name.
namespace Evrerel.Engine {
}
