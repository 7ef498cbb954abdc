/*
 * Spawns clouds on the menu background at random intervals and slides each one across the panel
 * with a linear tween. A coroutine started on enable calls SpawnCloud repeatedly. Each cloud is
 * parented to this panel, anchored at its bottom-left corner and destroyed when its tween
 * completes or is killed. The tweens are kept in a list so OnDisable can kill them all at once.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace UI
{
	/// <summary>
	///   Облака на фоне главного меню
	/// </summary>
	public class Clouds : MonoBehaviour
	{
		[Tooltip("Префабы облаков")]
		public GameObject[] CloudPrefabs;
		[Tooltip("Время между появлением облаков, минимальное и максимальное")]
		public Vector2 TimeBetweenClouds = new Vector2(2f, 3f);
		[Tooltip("Скорость облаков, минимальная и максимальная")]
		public Vector2 CloudSpeed = new Vector2(100, 200);

		private RectTransform _transform;
		private Rect _cloudArea;
		private int _currentCloud;
		private Coroutine _timer;
		private List<Tween> _tweens;

		private void Awake()
		{
			_tweens = new List<Tween>();
			_transform = GetComponent<RectTransform>();
			_cloudArea = _transform.rect;
			// Sets a random starting index; SpawnCloud increments it before use, so prefabs are
			// cycled in order from a random point.
			_currentCloud = Random.Range(0, CloudPrefabs.Length - 1);
		}

		private void OnEnable()
		{
			_timer = StartCoroutine(CloudTimer());
		}

		private void OnDisable()
		{
			StopCoroutine(_timer);
			foreach (Tween tween in _tweens)
			{
				tween.Kill(true);
			}
			_tweens.Clear();
		}

		private IEnumerator CloudTimer()
		{
			while (isActiveAndEnabled)
			{
				SpawnCloud();
				float delay = Random.Range(TimeBetweenClouds.x, TimeBetweenClouds.y);
				yield return new WaitForSeconds(delay);
			}
		}

		private void SpawnCloud()
		{
			_currentCloud++;
			// Wraps to 0 after the last prefab, so with 3 prefabs the index runs 1, 2, 0, 1 and so
			// on.
			if (_currentCloud > CloudPrefabs.Length - 1)
				_currentCloud = 0;
			GameObject cloud = CloudPrefabs[_currentCloud];
			float height = Random.Range(0, _cloudArea.height);
			float speed = Random.Range(CloudSpeed.x, CloudSpeed.y);
			float distance = _cloudArea.width;
			// Travel time is the area width divided by speed, so an area 800 wide crossed at 200
			// units per second takes 4 seconds.
			float time = distance / speed;
			GameObject go = Instantiate(cloud, Vector3.zero, Quaternion.identity);
			RectTransform rt = go.GetComponent<RectTransform>();
			rt.SetParent(_transform);
			rt.pivot = new Vector2(1, 0);
			rt.anchorMin = Vector2.zero;
			rt.anchorMax = Vector2.zero;
			rt.anchoredPosition = new Vector2(0, height);
			go.transform.localScale = Vector3.one;
			Tween t = rt.DOLocalMoveX(distance, time).SetEase(Ease.Linear).OnComplete(() =>
				                                                 {
					                                                 Destroy(go.gameObject);
				                                                 }).OnKill(() =>
					                                                           {
						                                                           Destroy(go.gameObject);
					                                                           }
			                               );
			// Clouds that crossed are dropped from the list.
			_tweens.RemoveAll(tween => !tween.IsActive());
			_tweens.Add(t);
		}
	}
}
