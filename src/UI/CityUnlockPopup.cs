/*
 * Popup that shows an unlocked city's icon. Its back action closes the popup and scrolls the
 * locations screen to that city, so SetLocation must be called before BackToLocations to set
 * _location.
 */
using Enums;
using Gamelogic.Extensions;
using Locations;
using UI.Buttons;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI
{
	public class CityUnlockPopup : Singleton<CityUnlockPopup>
	{
		public MainMenuSystem MainMenu;
		public Image LocationIcon;

		private LocationInfo _location;

		private void Awake()
		{
			if (instance == null)
				instance = this;
		}

		public void SetLocation(LocationInfo locationInfo)
		{
			_location = locationInfo;
			LocationIcon.sprite = locationInfo.Icon;
		}

		public void BackToLocations()
		{
			MainUiSystem.Instance.HideCurrentPopup();
			MainUiSystem.Instance.ShowScreen(MenuScreens.Locations, Direction.Left);
			MainMenu.ScrollToLocation(_location);
		}
	}
}
