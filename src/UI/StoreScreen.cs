/*
 * Each time the screen is enabled, it reads the last save. The ad tip is hidden only when that
 * save is marked donated, and the item rows get the taller height. With no save, the tip shows and
 * the shorter height applies.
 */
namespace UI
{
using Saves;
using UnityEngine;
using Utils;

public class StoreScreen : MonoBehaviour
{
	public RectTransform AdTip;
	public RectTransform ItemsRows;
	public float HeightWithTip = 1240f;
	public float HeightWithoutTip = 1470f;

	private void OnEnable()
	{
		var save = PersistentSingleton<SaveSystem>.Instance.GetLastSave();
		if (save != null)
		{
			AdTip.gameObject.SetActive(!save.Donated);
			if (ItemsRows != null)
			{
				ItemsRows.sizeDelta = new Vector2(ItemsRows.sizeDelta.x, save.Donated ? HeightWithoutTip : HeightWithTip);
			}
		}
		else
		{
			AdTip.gameObject.SetActive(true);
			if (ItemsRows != null)
			{
				ItemsRows.sizeDelta = new Vector2(ItemsRows.sizeDelta.x, HeightWithTip);
			}
		}
	}
}
}
