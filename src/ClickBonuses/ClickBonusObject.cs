using DG.Tweening;
using Events;
using UnityEngine;
using Utils;

namespace ClickBonuses
{
    /// <summary>
    /// A bonus lying on the field. It sits on a "BonusObject"-tagged object with a Collider2D, which
    /// LocationUiSystem finds by a tap; a pickable tap calls SetUsed.
    /// </summary>
    [RequireComponent(typeof(IsoTools.IsoObject))]
    public class ClickBonusObject : MonoBehaviour
    {
        public float HideTime = 0.3f;

        /// <summary>
        /// A tap on a bonus that cannot be picked falls through to the building under it.
        /// </summary>
        public bool CanPick { get; set; } = true;

        private IClickBonus _bonus;
        private bool _used;
        private Tween _hideTween;

        public void SetBonus(IClickBonus bonus)
        {
            _bonus = bonus;
        }

        /// <summary>
        /// Pays the bonus through ClickBonusUsedEvent, then shrinks the object away. A second call
        /// does nothing.
        /// </summary>
        public void SetUsed()
        {
            if (_used)
            {
                return;
            }

            _used = true;
            CanPick = false;

            // Listeners read the transform during the event, so it is still in place here.
            PersistentSingleton<EventManager>.Instance.TriggerEvent(new ClickBonusUsedEvent(_bonus, transform));

            _hideTween = transform.DOScale(Vector3.zero, HideTime).SetEase(Ease.InSine).OnComplete(() =>
            {
                Destroy(gameObject);
            });
        }

        private void OnDestroy()
        {
            if (_hideTween != null && _hideTween.IsActive())
            {
                _hideTween.Kill(false);
            }
        }
    }
}
