using System.Collections.Generic;

namespace Evrerel.MathLib {
    /// <summary>
    /// Vertices and undirected arcs between them (a constellation's stick figure).
    /// </summary>
    public class Graph<T> {
        public List<T> vertices = new List<T>();
        public List<KeyValuePair<T, T>> arcs = new List<KeyValuePair<T, T>>();
    }
}
