// Stand-in for UnityEngine.UI.Toggle: an on/off control whose isOn raises onValueChanged and keeps
// its ToggleGroup consistent, as Unity's does; the checkmark graphic is only held.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// An on/off switch. Setting isOn to a new value raises onValueChanged; in a group, turning one
    /// on turns the others off, and the last one on stays on unless the group allows all off. A tap
    /// on it switches it, as Unity's does.
    /// </summary>
    public class Toggle : Selectable, IPointerClickHandler
    {
        [SerializeField]
        private bool _isOn;

        [SerializeField]
        private ToggleGroup _group;

        [SerializeField]
        private Graphic _graphic;

        private readonly UnityEvent<bool> _onValueChanged = new UnityEvent<bool>();

        public UnityEvent<bool> onValueChanged
        {
            get { return _onValueChanged; }
        }

        public bool isOn
        {
            get { return _isOn; }
            set { Set(value); }
        }

        /// <summary>The group this toggle belongs to (wired as a scene would); it registers while enabled.</summary>
        public ToggleGroup group
        {
            get { return _group; }
            set
            {
                if (_group != null)
                {
                    _group.UnregisterToggle(this);
                }

                _group = value;
                if (_group != null && isActiveAndEnabled)
                {
                    _group.RegisterToggle(this);
                }
            }
        }

        /// <summary>
        /// The checkmark. A toggle always has one in a scene; if none was wired, a child holding an
        /// Image is made for it when first asked.
        /// </summary>
        public Graphic graphic
        {
            get
            {
                if (_graphic == null && gameObject != null && !gameObject.IsAsset)
                {
                    var checkmark = new GameObject("Checkmark", typeof(RectTransform));
                    checkmark.transform.SetParent(transform, false);
                    _graphic = checkmark.AddComponent<Image>();
                }

                return _graphic;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable)
            {
                isOn = !isOn;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (_group != null)
            {
                _group.RegisterToggle(this);
            }
        }

        protected override void OnDisable()
        {
            if (_group != null)
            {
                _group.UnregisterToggle(this);
            }

            base.OnDisable();
        }

        /// <summary>
        /// Unity's rule: a change is kept unless it would leave an active group with none on (and
        /// the group does not allow that); a toggle turned on turns the group's others off. The
        /// listeners hear the resulting value.
        /// </summary>
        private void Set(bool value)
        {
            if (_isOn == value)
            {
                return;
            }

            _isOn = value;
            if (_group != null && _group.isActiveAndEnabled && isActiveAndEnabled)
            {
                if (_isOn || (!_group.AnyTogglesOn() && !_group.AllowSwitchOff))
                {
                    _isOn = true;
                    _group.NotifyToggleOn(this);
                }
            }

            _onValueChanged.Invoke(_isOn);
        }
    }
}
