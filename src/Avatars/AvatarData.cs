/*
 * Describes one avatar set up in the inspector and works out at runtime whether it is unlocked. A
 * priced or secret avatar needs its SystemName in the saved purchases. A prestige threshold is
 * checked against total crowns, or against one location's crowns when PrestigeLocation is set. A
 * location with no threshold only needs that location unlocked. The displayed sprite and NewToUser
 * both follow from Unlocked, and the seen flag lives in PlayerPrefs.
 */
using Locations;
using Saves;
using UnityEngine;
using Utils;

namespace Avatars
{
	[System.Serializable]
	public class AvatarData
	{
		[Tooltip("Служебное название")] public string SystemName;

		[Space] [Tooltip("Цена в кристаллах, 0 если доступна без покупки")]
		public int PriceToUnlock;

		[Tooltip("Кол-во престижа для разблокировки, 0 если доступна сразу")]
		public int PrestigeToUnlock;

		[Tooltip("Если доступна за престиж в определенной локации, null если за общий престиж")]
		public LocationInfo PrestigeLocation;

		[Tooltip("Секретная аватарка?")] public bool IsSecret;

		public Sprite Icon => ResourceLoader.GetAvatar(SystemName);

		public Sprite LockedIcon => ResourceLoader.GetAvatar(SystemName, true);

		public bool Unlocked
		{
			get
			{
				bool forBuy = true;
				bool forPrestige = true;

				// Secret avatars must appear in saved purchases even when PriceToUnlock is 0.
				if (PriceToUnlock > 0 || IsSecret)
				{
					var savedPurchases = SaveSystem.Instance.GetLastSave().Purchases;
					forBuy = System.Array.IndexOf(savedPurchases, SystemName) >= 0;
				}

				// With PrestigeToUnlock 0 and a location set, only that location being unlocked
				// counts; with both unset, forPrestige stays true.
				if (PrestigeToUnlock <= 0 && PrestigeLocation != null)
				{
					forPrestige = PrestigeLocation.Unlocked;
				}
				else if (PrestigeToUnlock > 0)
				{
					if (PrestigeLocation == null)
					{
						forPrestige = (ScoreSystem.Instance.AllCrowns >= PrestigeToUnlock);
					}
					else
					{
						forPrestige = (ScoreSystem.Instance.GetCrowns(PrestigeLocation.Name) >= PrestigeToUnlock);
					}
				}

				return forBuy && forPrestige;
			}
		}

		public bool NewToUser
		{
			get
			{
				if (!Unlocked)
				{
					return false;
				}

				// The -1 default means the key was never written; SetAsSeen stores 1, which clears
				// NewToUser.
				int avatarSeen = PlayerPrefs.GetInt(PrefNames.AvatarSeen(SystemName), -1);
				return avatarSeen < 0;
			}
		}

		public bool NeedToBuy => PriceToUnlock > 0;

		public Sprite Sprite => (Unlocked) ? Icon : LockedIcon;

		public void SetAsSeen()
		{
			PlayerPrefs.SetInt(PrefNames.AvatarSeen(SystemName), 1);
		}
	}
}
