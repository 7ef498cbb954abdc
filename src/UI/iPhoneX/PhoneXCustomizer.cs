/*
 * Base for layout switchers. Every time the object is enabled, it applies SetPhoneX or SetNormal
 * depending on PhoneXDetecter.
 */
using UnityEngine;

namespace UI.iPhoneX
{
    public abstract class PhoneXCustomizer : MonoBehaviour
    {
        public abstract void SetPhoneX();
        public abstract void SetNormal();

        /// <summary>
        /// Subclasses that override this must call base, or no layout is applied on enable.
        /// </summary>
        protected virtual void OnEnable()
        {
            if (PhoneXDetecter.IsIPhoneX())
            {
                SetPhoneX();
            }
            else
            {
                SetNormal();
            }
        }
    }

    public static class PhoneXDetecter
    {
        public static bool IsIPhoneX()
        {
            var isIPhoneX = false;

            return isIPhoneX;
        }
    }
}
