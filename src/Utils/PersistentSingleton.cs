using UnityEngine;

namespace Utils
{
	/// <summary>
	/// Be aware this will not prevent a non singleton constructor
	///   such as `T myT = new T();`
	/// To prevent that, add `protected T () {}` to your singleton class.
	/// 
	/// As a note, this is made as MonoBehaviour because we need Coroutines.
	/// </summary>
	public class PersistentSingleton<T> : MonoBehaviour where T : Component
	{
		/// <summary>
		/// Static fields exist once per closed type T, so each singleton type has its own quit
		/// flag, lock and instance.
		/// </summary>
		private static bool _applicationQuit = false;
		private static object _lock = new object();
		private static T _instance;

		public static T Instance
		{
			get {
				// Once the quit flag is set, Instance always returns null and never creates a new
				// object.
				if (_applicationQuit) {
					Debug.Log("[Singleton] Instance '" + typeof(T) + 
						"' already destroyed on application quit." +
						" Won't create again - returning null.");
					return null;
				}

				lock (_lock) {
					if (_instance == null) {
						_instance = (T) FindObjectOfType(typeof(T));

						// If more than one exists, the first one found is returned and no object
						// is created.
						if( FindObjectsOfType(typeof(T)).Length > 1  ) {
							Debug.LogError("[Singleton] Something went really wrong " +
							" - there should never be more than 1 singleton!" +
							" Reopening the scene might fix it.");
							return _instance;
						}

						if (_instance == null) {
						
							// No instance in the scene, so a new persistent object is made to hold
							// one.
							GameObject singleton = new GameObject();
							_instance = singleton.AddComponent<T>();
							singleton.name = "(singleton) "+ typeof(T);
						

							DontDestroyOnLoad(singleton);
						}
					}
		
					return _instance;
				}
			}
		}
		
		public virtual void Awake() 
		{
			// The first instance to wake claims the slot (Instance may have found it before it woke);
			// later copies, such as one in a reloaded scene, are destroyed at once.
			if (_instance == null || _instance == this) {
				_instance = this as T;
				DontDestroyOnLoad(gameObject);
			} else {
				DestroyImmediate(gameObject);
			}
		}
		/// <summary>
		/// When Unity quits, it destroys objects in a random order.
		/// In principle, a Singleton is only destroyed when application quits.
		/// If any script calls Instance after it have been destroyed, 
		///   it will create a buggy ghost object that will stay on the Editor scene
		///   even after stopping playing the Application. Really bad!
		/// So, this was made to be sure we're not creating that buggy ghost object.
		/// </summary>
		private void OnApplicationQuit() {
			_applicationQuit = true;
		}
	}
	
}
