/*
 * Shows the current location's name and lets the player rename it. Each frame Update writes the
 * player's chosen name, or the location's own name when none is set, clamps the text width, and
 * polls a keyboard opened by ChangeLocationName; a confirmed entry is cleaned, filtered, shortened
 * and stored.
 */
using Crosstales.BWF;
using Crosstales.BWF.Model;
using DG.Tweening;
using Events;
using Locations;
using Sound;
using UI.iPhoneX;

using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI.LocationTabs
{
	[RequireComponent(typeof(Text))]
	public class LocationNameText : MonoBehaviour
	{
		private TouchScreenKeyboard _keyoard;
		/// <summary>
		/// Applied after word filtering, so the stored name never exceeds 20 characters.
		/// </summary>
		private const int CitynameMaxLength = 20;
		public float MaxWidthNormal = 600f;
		public float MaxWidthPhoneX = 450f;
		private Text _text;
		private RectTransform _rect;

		void Awake()
		{
			_text = GetComponent<Text>();
			_rect = GetComponent<RectTransform>();
		}
		
		void Update()
		{
			var field = Field.Instance;
			var txt = field.UserDisplayName;
			if (string.IsNullOrEmpty(field.UserDisplayName))
			{
				txt = field.Location.DisplayName;
			}

			_text.text = txt;

			// Width follows the text only up to MaxWidthNormal, or MaxWidthPhoneX on devices
			// detected as iPhone X.
			var width = Mathf.Min(_text.preferredWidth, PhoneXDetecter.IsIPhoneX()? MaxWidthPhoneX : MaxWidthNormal);
			_rect.sizeDelta = new Vector2(width, _rect.sizeDelta.y);

			if (_keyoard != null)
			{
				// A cancelled keyboard reports done too.
				if (_keyoard.done && !_keyoard.wasCanceled)
				{
					// Emoji are stripped and the text trimmed; an empty result leaves the old name
					// in place.
					var text = _keyoard.text.RemoveEmoji().Trim();
					_keyoard = null;
					if (string.IsNullOrEmpty(text))
					{
						return;
					}
					
					if (BWFManager.isReady)
					{
						const ManagerMask mask = ManagerMask.BadWord | ManagerMask.Capitalization | ManagerMask.All;
						text = BWFManager.ReplaceAll(text, mask);
					}
					if (text.Length > CitynameMaxLength)
					{
						text = text.Substring(0, CitynameMaxLength);
					}
					field.UserDisplayName = text;
					
					PersistentSingleton<EventManager>.Instance.TriggerEvent(new FocusLoosedByAppEvent());
				}
				else if (_keyoard.wasCanceled)
				{
					_keyoard = null;
				}
			}
		}

		public void ChangeLocationName()
		{
			PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
			_keyoard = TouchScreenKeyboard.Open(_text.text, TouchScreenKeyboardType.Default);
		}
	}
}
