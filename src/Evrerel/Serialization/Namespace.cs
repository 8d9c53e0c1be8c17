// Evrerel.Serialization: named by `using Evrerel.Serialization;` (TransparentSorter.cs); the app
// reads its JSON through MiniJSON.
namespace Evrerel.Serialization {
}
