// Stand-in for UnityEngine.EventSystems.UIBehaviour: the base of the UI components, with the
// overridable messages that the game's subclasses override and call through base.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Base of every UI component. The frame loop finds these messages by reflection, as Unity's
    /// player loop does, and calls the most derived override.
    /// </summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }
    }
}
