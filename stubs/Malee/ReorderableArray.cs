// Stand-in for Malee's Reorderable List (ReorderableArray<T>): the game's copy exposes its storage
// as a public T[] field named Array, so the data files read {"Array": [...]}.
using System;

namespace Malee
{
    /// <summary>
    /// A serializable list wrapper that the inspector could reorder; here a plain array.
    /// The game declares concrete subclasses, e.g. <c>class X : ReorderableArray&lt;Y&gt; {}</c>.
    /// </summary>
    [Serializable]
    public class ReorderableArray<T>
    {
        /// <summary>The elements, in inspector order.</summary>
        public T[] Array = new T[0];

        public int Length
        {
            get { return Array == null ? 0 : Array.Length; }
        }

        public T this[int index]
        {
            get { return Array[index]; }
        }
    }
}
