/*
 * Base for tutorial behaviours: destroying one force-hides the main UI popup, and ResetScreen
 * returns a screen to a hidden, inactive default.
 */
using UI;
using UnityEngine;
using Utils;

namespace Tutorials
{
    public abstract class AbstractTutorial : MonoBehaviour
    {
        protected virtual void Start()
        {

        }
        protected virtual void OnDestroy()
        {
            PersistentSingleton<MainUiSystem>.Instance.ForceHidePopup();
        }

        /// <summary>
        /// Clears alpha, position, scale and rotation before deactivating, so the next showing
        /// starts from these defaults.
        /// </summary>
        protected void ResetScreen(CanvasGroup screen)
        {
            screen.alpha = 0;
            screen.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            screen.transform.localScale      = Vector3.one;
            screen.transform.localRotation   = Quaternion.identity;
            
            screen.gameObject.SetActive(false);
        }
    }
}
