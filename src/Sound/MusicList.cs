/*
 * Inspector-edited asset with the menu, store, per-location and per-tower music clips, plus the
 * volume and fade time that MusicPlayer reads. MusicPlayer finds a MusicData entry by matching
 * LocationName against the current location's Name.
 */
using System;
using UnityEngine;

namespace Sound
{
    [Serializable]
    public class MusicData
    {
        [Utils.LocationsDropdown]
        public string LocationName;
        public AudioClip Music;
    }
    
    [Serializable]
    [CreateAssetMenu(fileName = "MusicList", menuName = "Scriptable Objects/Music List")]
    public class MusicList : ScriptableObject
    {
        [Space, Header("Tracks")]
        public AudioClip MainMenuMusic;
        public AudioClip StoreScreenMusic;
        public MusicData[] LocationsMusicList;
        public MusicData[] TowerMusicList;

        [Header("Settings"), Range(0, 1)]
        public float GlobalMusicVolume = 0.7f;

        /// <summary>
        /// MusicPlayer passes this value to SoundManager as both the fade-in and the fade-out
        /// duration of each new track.
        /// </summary>
        public float FadeTime = 1.5f;
    }
}
