// Stand-in for Malee's [Reorderable] attribute: it only marks a field for the inspector.
using System;
using UnityEngine;

namespace Malee
{
    /// <summary>Marks a ReorderableArray field to be drawn as a reorderable list; no effect here.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ReorderableAttribute : PropertyAttribute
    {
        public ReorderableAttribute()
        {
        }
    }
}
