/*
 * Chooses a sprite resolution variant from the screen size when Start runs, then loads a fixed
 * list of asset bundles from streaming assets one after another. After that it loads MainMenu and
 * activates it once loading reaches 0.9. Only the sprite and gamedata bundles are kept in fields.
 * Each phase is timed with realtimeSinceStartup, and SceneChanged logs the durations when MainMenu
 * becomes active.
 */
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utils;
using Debug = UnityEngine.Debug;

public class VariantLoader : PersistentSingleton<VariantLoader>
{
	/// <summary>
	/// Static, so it is shared across instances. Start overwrites it when Autoload is set, and
	/// LoadVariant overwrites it too.
	/// </summary>
	public static string Variant = "v100";
	
	[HideInInspector]
	public AssetBundle SpriteBundle;

	[HideInInspector] 
	public AssetBundle GamedataBundle;

	public bool Autoload = true;
	
	private float _startLoadTime;
	private float _bundleLoadTime;
	private float _sceneLoadTime;
	private float _sceneActivateTime;
	
	private const string V100 = "v100";
	private const string V50 = "v50";
	private const string V25 = "v25";
	
	private string _basePath = string.Empty;
	
	private void Start()
	{
		_basePath = Application.streamingAssetsPath;
		if (Autoload)
		{
			Variant = AutoSelectVariant();
			StartCoroutine(Load());
		}
	}
	
	private void OnEnable()
	{
		SceneManager.activeSceneChanged += SceneChanged;
	}
	
	private void OnDisable()
	{
		SceneManager.activeSceneChanged -= SceneChanged;
	}
	
	private void Update()
	{
		// Editor-only Q key. Unload(false) drops the sprite bundle but keeps objects already
		// loaded from it, and UnloadUnusedAssets then frees whatever is no longer referenced.
		if(Application.isEditor && Input.GetKeyDown(KeyCode.Q))
		{
			SpriteBundle.Unload(false);
			Resources.UnloadUnusedAssets();
		}
	}

	private string AutoSelectVariant()
	{
		// Takes the longer side so portrait and landscape choose the same variant. For example,
		// 1080x1920 gives 1920, which selects v50; 480x854 selects v25; 1440x2560 selects v100.
		int height = Mathf.Max(Screen.height, Screen.width);
		Debug.LogFormat("Screen height: {0}px",height);
		
		if(height <= 854) return V25;
		if(height <= 2000) return V50;
		return V100;
	}

	private IEnumerator Load()
	{
		// Only the sprites path depends on Variant, for example "sprites.v50". Every other bundle
		// is the same for all variants.
		var spritesPath = Path.Combine(_basePath, "sprites." + Variant);
		var scenesPath = Path.Combine(_basePath, "scenes");
		var materialsPath = Path.Combine(_basePath, "materials");
		var gamedataPath = Path.Combine(_basePath, "gamedata");
		var locationsPath = Path.Combine(_basePath, "locations");
		var modelsPath = Path.Combine(_basePath, "models");
		var towerPath = Path.Combine(_basePath, "tower");
		var audioPath = Path.Combine(_basePath, "audio");
		
		_startLoadTime = Time.realtimeSinceStartup;
		
		// Each yield waits for one bundle to finish before the next starts, so the bundles load
		// strictly in this order.
		var spritesLoad = AssetBundle.LoadFromFileAsync(spritesPath);
		yield return spritesLoad;
		SpriteBundle = spritesLoad.assetBundle;
		
		var scenesLoad = AssetBundle.LoadFromFileAsync(scenesPath);
		yield return scenesLoad;
		
		var materialsLoad = AssetBundle.LoadFromFileAsync(materialsPath);
		yield return materialsLoad;
		
		var audioLoad = AssetBundle.LoadFromFileAsync(audioPath);
		yield return audioLoad;
		
		var gamedataLoad = AssetBundle.LoadFromFileAsync(gamedataPath);
		yield return gamedataLoad;
		GamedataBundle = gamedataLoad.assetBundle;

		var locationsLoad = AssetBundle.LoadFromFileAsync(locationsPath);
		yield return locationsLoad;
		
		var modelsLoad = AssetBundle.LoadFromFileAsync(modelsPath);
		yield return modelsLoad;
		
		var towerLoad = AssetBundle.LoadFromFileAsync(towerPath);
		yield return towerLoad;
		
		_bundleLoadTime = Time.realtimeSinceStartup;
		
		var asyncScene = SceneManager.LoadSceneAsync("MainMenu");
		asyncScene.priority = 0;
		// With activation disabled, Unity stops the load at progress 0.9, which is why the
		// WaitUntil below checks for 0.9 and not 1.
		asyncScene.allowSceneActivation = false;
		
		yield return new WaitUntil(() => asyncScene.progress >= 0.9f );
		
		_sceneLoadTime = Time.realtimeSinceStartup;
		// Once the scene activates, activeSceneChanged fires and SceneChanged records the
		// activation time.
		asyncScene.allowSceneActivation = true;
	}

	public void LoadVariant(string variant)
	{
		Variant = variant;
		StartCoroutine(Load());
	}

	private void SceneChanged(Scene prevScene, Scene nextScene)
	{
		if(string.Equals(nextScene.name, "MainMenu"))
		{
			_sceneActivateTime = Time.realtimeSinceStartup;
			LogLoadTime();
			// Unsubscribing here means later returns to MainMenu don't log again. The removal in
			// OnDisable then has nothing left to remove.
			SceneManager.activeSceneChanged -= SceneChanged;
		}
	}

	private void LogLoadTime()
	{
		Debug.LogFormat("Bundle load time: {0:F3}s", _bundleLoadTime - _startLoadTime);
		Debug.LogFormat("Scene  load time: {0:F3}s", _sceneLoadTime - _bundleLoadTime);
		Debug.LogFormat("Scene activ time: {0:F3}s", _sceneActivateTime - _sceneLoadTime);
		// The full time is the sum of the three phases above.
		Debug.LogFormat("Full   load time: {0:F3}s", _sceneActivateTime - _startLoadTime);
	}
}
