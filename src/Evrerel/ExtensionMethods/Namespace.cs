// Evrerel.ExtensionMethods: named by `using Evrerel.ExtensionMethods;` (InterfaceScript.cs); the
// extension methods the app calls (SetLayerRecursively, UpdateMaterialRecursively, GetOrElse,
// Raise) are global so that every file sees them.
namespace Evrerel.ExtensionMethods {
}
