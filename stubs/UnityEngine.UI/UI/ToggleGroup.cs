// Stand-in for UnityEngine.UI.ToggleGroup: the toggles that belong together, at most one on.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A set of toggles of which at most one is on (and, unless switching off is allowed, one stays on).
    /// </summary>
    public class ToggleGroup : UIBehaviour
    {
        [SerializeField]
        private bool _allowSwitchOff;

        private readonly List<Toggle> _toggles = new List<Toggle>();

        internal bool AllowSwitchOff
        {
            get { return _allowSwitchOff; }
        }

        /// <summary>Turns every toggle of the group off, each raising its onValueChanged if it was on.</summary>
        public void SetAllTogglesOff()
        {
            bool oldAllowSwitchOff = _allowSwitchOff;
            _allowSwitchOff = true;
            try
            {
                foreach (var toggle in _toggles.ToArray())
                {
                    if (toggle != null)
                    {
                        toggle.isOn = false;
                    }
                }
            }
            finally
            {
                _allowSwitchOff = oldAllowSwitchOff;
            }
        }

        internal void RegisterToggle(Toggle toggle)
        {
            if (!_toggles.Contains(toggle))
            {
                _toggles.Add(toggle);
            }
        }

        internal void UnregisterToggle(Toggle toggle)
        {
            _toggles.Remove(toggle);
        }

        internal bool AnyTogglesOn()
        {
            foreach (var toggle in _toggles)
            {
                if (toggle != null && toggle.isOn)
                {
                    return true;
                }
            }

            return false;
        }

        internal void NotifyToggleOn(Toggle toggle)
        {
            foreach (var other in _toggles.ToArray())
            {
                if (other != null && other != toggle)
                {
                    other.isOn = false;
                }
            }
        }
    }
}
