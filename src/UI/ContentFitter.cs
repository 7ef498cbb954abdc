/*
 * Resizes this RectTransform to the size of its content plus padding, using the first child when
 * no content is linked. Fit runs on enable and can be called again after the content changes.
 */
using UnityEngine;

namespace UI
{
	/// <summary>
	///   Обертка для комонента ContentSizeFitter
	/// </summary>
	public class ContentFitter : MonoBehaviour
	{
		public RectTransform Content;
		public float PaddingLeft;
		public float PaddingRight;
		public float PaddingTop;
		public float PaddingBottom;

		private RectTransform _transform;

		private void OnEnable()
		{
			Fit();
		}

		public void Fit()
		{
			if (Content == null)
				Content = transform.GetChild(0).GetComponent<RectTransform>();
			if (_transform == null)
				_transform = GetComponent<RectTransform>();
			// For example, content of 100x40 with 10 padding on every side gives a size of 120x60.
			_transform.sizeDelta = new Vector2(
				Content.sizeDelta.x + PaddingLeft + PaddingRight,
				Content.sizeDelta.y + PaddingBottom + PaddingTop);
			Canvas.ForceUpdateCanvases();
		}
	}
}
