// Evrerel.Collections: named by `using Evrerel.Collections;` (TransparentSorter.cs); the app's own
// collection, IndexedDeque, is in Evrerel.Sky where its users are.
namespace Evrerel.Collections {
}
