// Evrerel.Module: named by `using Evrerel.Module;` (MissionList.cs, MissionView.cs, InteriorView.cs);
// nothing from it is needed by name.
namespace Evrerel.Module {
}
