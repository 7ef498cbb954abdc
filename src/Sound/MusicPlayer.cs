/*
 * Chooses a music track from the MusicList asset when EventManager reports a menu screen, a scene
 * load or a video ad, and plays it through SoundManager. Every track switch goes through
 * PlayMusic. It stores the outgoing clip's playback position under the clip's instance id and
 * starts the incoming clip from its stored position, so going back to a track resumes it where it
 * left off. Start plays the menu track and reads MusicList, which Awake sets from resources when
 * the field is empty. Listeners are added in OnEnable and removed in OnDisable.
 */
using System;
using System.Collections.Generic;
using Enums;
using Events;
using EazyTools.SoundManager;
using UnityEngine.SceneManagement;
using Utils;

namespace Sound
{
    public class MusicPlayer : PersistentSingleton<MusicPlayer>
    {
        public MusicList MusicList;
        
        /// <summary>
        /// Last playback position in seconds of each clip that was switched away from, keyed by
        /// AudioClip instance id. Entries are overwritten and never removed.
        /// </summary>
        private Dictionary<int, float> _musicTime;
        /// <summary>
        /// The SoundManager audio now in use. It is null until the first PlayMusic call.
        /// </summary>
        private Audio _currentMusic;
        private bool _inMainMenu;
        private EventManager _eventManager;
        /// <summary>
        /// Static so it can be read without the instance. Awake overwrites it with the asset's
        /// GlobalMusicVolume.
        /// </summary>
        public static float DefaultMusicVolume = 0.7f;

        public override void Awake()
        {
            base.Awake();

            _musicTime = new Dictionary<int, float>();
            if (MusicList == null)
            {
                MusicList = ResourceLoader.GetData<MusicList>("MusicList");
            }

            DefaultMusicVolume = MusicList.GlobalMusicVolume;
        }

        private void Start()
        {
            PlayMusic(MusicList.MainMenuMusic);
        }

        private void OnEnable()
        {
            // OnDisable removes these same four listeners, so disable/enable cycles do not
            // register a handler twice.
            _eventManager = PersistentSingleton<EventManager>.Instance;
            _eventManager.AddListener<MenuScreenShowEvent>(OnMenuScreenShow);
            _eventManager.AddListener<SceneLoadedEvent>(OnSceneLoaded);
            _eventManager.AddListener<VideoAdOpenedEvent>(OnVideoAdOpened);
            _eventManager.AddListener<VideoAdClosedEvent>(OnVideoAdClosed);
        }

        private void OnDisable()
        {
            if (_eventManager == null)
            {
                return;
            }
            
            _eventManager.RemoveListener<MenuScreenShowEvent>(OnMenuScreenShow);
            _eventManager.RemoveListener<SceneLoadedEvent>(OnSceneLoaded);
            _eventManager.RemoveListener<VideoAdOpenedEvent>(OnVideoAdOpened);
            _eventManager.RemoveListener<VideoAdClosedEvent>(OnVideoAdClosed);
        }

        /// <summary>
        /// Maps a scene name to a track. "Location" and "Tower" look up the current location's Name
        /// in their own list, and "MainMenu" plays the menu track. Any other scene leaves the music
        /// as it is. When a list has no entry for the location, an error is logged and the current
        /// track keeps playing.
        /// </summary>
        private void PlayMusicAtScene(Scene nextScene)
        {
            if (string.Equals(nextScene.name, "Location"))
            {
                var currentLocation = PersistentSingleton<DataShareSystem>.Instance.CurrentLocation.Name;
                var data = Array.Find(MusicList.LocationsMusicList,
                    (item) => { return string.Equals(item.LocationName, currentLocation); });

                if (data == null)
                {
                    UnityEngine.Debug.LogErrorFormat("Can't find location music: {0}", currentLocation);
                    return;
                }
                    
                PlayMusic(data.Music);
                return;
            }
            
            if (string.Equals(nextScene.name, "Tower"))
            {
                var currentLocation = PersistentSingleton<DataShareSystem>.Instance.CurrentLocation.Name;
                var data = Array.Find(MusicList.TowerMusicList,
                    (item) => { return string.Equals(item.LocationName, currentLocation); });

                if (data == null)
                {
                    UnityEngine.Debug.LogErrorFormat("Can't find tower music: {0}", currentLocation);
                    return;
                }
                    
                PlayMusic(data.Music);
                return;
            }
            
            if (string.Equals(nextScene.name, "MainMenu"))
            {
                PlayMusic(MusicList.MainMenuMusic);
            }
        }

        /// <summary>
        /// The Store screen has its own track, and Locations and Gifts go back to the menu track.
        /// Empty hands over to the active scene's track. Any other screen leaves the music
        /// unchanged.
        /// </summary>
        private void OnMenuScreenShow(MenuScreenShowEvent e)
        {
            if (e.NextScreen == MenuScreens.Store)
            {
                PlayMusic(MusicList.StoreScreenMusic);
                return;
            }
            
            if (e.NextScreen == MenuScreens.Locations || e.NextScreen == MenuScreens.Gifts)
            {
                PlayMusic(MusicList.MainMenuMusic);
                return;
            }

            if (e.NextScreen == MenuScreens.Empty)
            {
                var currentScene = SceneManager.GetActiveScene();
                PlayMusicAtScene(currentScene);
            }
        }

        /// <summary>
        /// Only loads of Location and Tower change the track here. Menu music comes from Start or
        /// from the menu screen handler.
        /// </summary>
        private void OnSceneLoaded(SceneLoadedEvent e)
        {
            if (string.Equals(e.LoadedSceneName, "Location")
                || string.Equals(e.LoadedSceneName, "Tower"))
            {
                PlayMusicAtScene(SceneManager.GetActiveScene());
            }
        }

        /// <summary>
        /// Ad playback pauses the current track, and OnVideoAdClosed resumes it at the same point.
        /// </summary>
        private void OnVideoAdOpened(VideoAdOpenedEvent e)
        {
            PauseMusic();
        }

        private void OnVideoAdClosed(VideoAdClosedEvent e)
        {
            ResumeMusic();
        }

        /// <summary>
        /// The order of steps matters. The outgoing position is saved before SoundManager replaces
        /// _currentMusic, and the saved time is applied to the new audio after it is created.
        /// Example: leaving the menu track at 42.5 s for the store stores 42.5 under the menu
        /// clip's id, so returning to the menu seeks to 42.5 instead of 0.
        /// </summary>
        public void PlayMusic(UnityEngine.AudioClip clip)
        {
            // If music already playing - return 
            if (_currentMusic != null && _currentMusic.clip == clip)
            {
                return;
            }
            
            // Save current position
            if (_currentMusic != null && _currentMusic.audioSource != null)
            {
                var prevMusicId = _currentMusic.clip.GetInstanceID();
                if (_musicTime.ContainsKey(prevMusicId))
                {
                    _musicTime[prevMusicId] = _currentMusic.audioSource.time;
                }
                else
                {
                    _musicTime.Add(prevMusicId, _currentMusic.audioSource.time);
                }
            }
            
            // Get saved position
            float time = 0;
            if (_musicTime.ContainsKey(clip.GetInstanceID()))
            {
                time = _musicTime[clip.GetInstanceID()];
            }

            // The returned index is used to fetch the Audio object, and the start time and play
            // state are then set on that object.
            var musicIndex = SoundManager.PlayMusic(clip, MusicList.GlobalMusicVolume, true, true, 
                MusicList.FadeTime, MusicList.FadeTime);

            _currentMusic = SoundManager.GetMusicAudio(musicIndex);
            _currentMusic.audioSource.time = time;
            
            // When the global music volume is 0, the track is still created at its saved position
            // but left paused.
            if (SoundManager.globalMusicVolume > 0)
            {
                _currentMusic.Play();
            }
            else
            {
                _currentMusic.Pause();
            }
        }

        /// <summary>
        /// Does nothing until a first track has been played.
        /// </summary>
        public void PauseMusic()
        {
            if (_currentMusic != null)
            {
                _currentMusic.Pause();
            }
        }
        
        public void ResumeMusic()
        {
            if (_currentMusic != null)
            {
                _currentMusic.Resume();
            }
        }
    }
}
