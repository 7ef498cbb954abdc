// Stand-in for UnityEngine.EventSystems' event data: what a pointer event tells its handler.
// Nothing fills it from a device; whoever plays the pointer builds one and sets its values.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Data of a UI event, tied to the event system that sent it.
    /// </summary>
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    /// <summary>
    /// A pointer (touch) event: screen positions in pixels and the objects under the pointer.
    /// </summary>
    public class PointerEventData : BaseEventData
    {
        /// <summary>The objects under the pointer, as the raycast found them.</summary>
        public List<GameObject> hovered = new List<GameObject>();

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        /// <summary>Where the pointer is now, in screen pixels.</summary>
        public Vector2 position { get; set; }

        /// <summary>How far the pointer moved since the last event, in screen pixels.</summary>
        public Vector2 delta { get; set; }

        /// <summary>Where the pointer went down, in screen pixels.</summary>
        public Vector2 pressPosition { get; set; }

        /// <summary>The object receiving the drag; clearing it ends the drag.</summary>
        public GameObject pointerDrag { get; set; }
    }
}
