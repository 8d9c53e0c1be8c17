// The namespace Evrerel.Astronomy.Projections is imported by CameraControl.cs; nothing from it is
// used, so it holds no types.
namespace Evrerel.Astronomy.Projections {
}
