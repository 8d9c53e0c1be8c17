// Evrerel.IO: named by `using Evrerel.IO;` (SolidSurface.cs); the file helpers the app needs are in
// the global Utils class.
namespace Evrerel.IO {
}
