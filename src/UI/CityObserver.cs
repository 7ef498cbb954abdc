/*
 * Shows a city-unlocked popup whenever an all-prestige change event arrives. Awake loads the
 * location list from resources if none is linked, and OnEnable and OnDisable add and remove the
 * event handler. The handler compares the list with the last save and picks the first unlocked,
 * paid, visible city whose popup has not been seen.
 */
using System;
using Enums;
using Events;
using Locations;
using Saves;
using UnityEngine;
using Utils;

namespace UI
{
	public class CityObserver : PersistentSingleton<CityObserver>
	{
		public LocationsList LocList;

		private EventManager _eventManager;

		public override void Awake()
		{
			base.Awake();
			if (LocList == null)
				LocList = ResourceLoader.GetData<LocationsList>("LocationsList");
		}

		private void OnEnable()
		{
			_eventManager = PersistentSingleton<EventManager>.Instance;
			_eventManager.AddListener<AllPrestigeChanged>(OnPrestigeChanged);
		}

		private void OnDisable()
		{
			if (_eventManager == null)
				return;
			_eventManager.RemoveListener<AllPrestigeChanged>(OnPrestigeChanged);
		}

		private void OnPrestigeChanged(AllPrestigeChanged e)
		{
			OnlineSaveData data = SaveSystem.Instance.GetLastSave();
			for (int i = 0; i < LocList.Locations.Array.Length; i++)
			{
				LocationInfo loc = LocList.Locations.Array[i];
				// Locations that are locked, free (unlock price 0) or hidden are skipped, and so
				// are those with no matching save entry.
				if (!loc.Unlocked || loc.UnlockPrice == 0 || loc.Hidden)
					continue;
				LocationSaveData locData = Array.Find(data.Locations,
				                                      d =>
					                                      string.Equals(d.Name, loc.Name));
				if (locData == null)
					continue;
				if (locData.PopupSeen)
					continue;
				// The save entry is marked as seen before the popup is queued, so later events
				// skip this city, and the break allows at most one popup per event.
				locData.PopupSeen = true;
				MainUiSystem.Instance.AddPopupAsLast(Popups.CityUnlocked, true, null,
				                                     () => CityUnlockPopup.Instance.SetLocation(loc));
				break;
			}
		}
	}
}
