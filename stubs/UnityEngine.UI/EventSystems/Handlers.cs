// Stand-in for the pointer handler interfaces of UnityEngine.EventSystems: a component declares
// them and whoever plays the pointer (a test, the start) calls them.
namespace UnityEngine.EventSystems
{
    /// <summary>Marks a handler of UI events.</summary>
    public interface IEventSystemHandler
    {
    }

    /// <summary>Hears a tap (press and release on the same object).</summary>
    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    /// <summary>Hears the start of a drag.</summary>
    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    /// <summary>Hears each move of a drag.</summary>
    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    /// <summary>Hears the end of a drag.</summary>
    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}
