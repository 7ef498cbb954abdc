// Stand-in for Eazy Sound Manager (EazyTools.SoundManager): a device that plays nothing. It keeps
// each Audio's state (clip, volume, playing, paused) and an AudioSource per Audio on an object of
// its own ("SoundManager Audio <clip>"), so the state can be read back; UI sounds played are
// listed for tests.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EazyTools.SoundManager
{
    /// <summary>
    /// Plays music and UI sounds by id. One piece of music plays at a time; audio that does not
    /// loop ends after its clip's length; audio not marked persist ends on a scene load.
    /// globalSoundsVolume is kept for the (unused here) plain sounds.
    /// </summary>
    public static class SoundManager
    {
        /// <summary>How many of the last UI sounds PlayedUISounds keeps.</summary>
        private const int PlayedUISoundsLimit = 100;

        private static readonly Dictionary<int, Audio> _audios = new Dictionary<int, Audio>();
        private static int _nextId;
        private static float _globalMusicVolume = 1f;
        private static float _globalSoundsVolume = 1f;
        private static float _globalUISoundsVolume = 1f;

        /// <summary>Test hook: the clips of the last UI sounds played, oldest first.</summary>
        public static readonly List<AudioClip> PlayedUISounds = new List<AudioClip>();

        static SoundManager()
        {
            EngineLoop.AfterUpdate += Step;
            SceneManager.sceneLoaded += (scene, mode) => StopNotPersistent();
            EngineLoop.Resetting += Clear;
        }

        public static float globalMusicVolume
        {
            get { return _globalMusicVolume; }
            set
            {
                _globalMusicVolume = value;
                RefreshVolumes();
            }
        }

        public static float globalSoundsVolume
        {
            get { return _globalSoundsVolume; }
            set
            {
                _globalSoundsVolume = value;
                RefreshVolumes();
            }
        }

        public static float globalUISoundsVolume
        {
            get { return _globalUISoundsVolume; }
            set
            {
                _globalUISoundsVolume = value;
                RefreshVolumes();
            }
        }

        /// <summary>
        /// Plays a clip as the music, ending the music that played before; returns the new audio's id.
        /// Fades are not stepped: the change is immediate.
        /// </summary>
        public static int PlayMusic(AudioClip clip, float volume, bool loop, bool persist, float fadeInSeconds, float fadeOutSeconds)
        {
            if (clip == null)
            {
                Debug.LogError("[SoundManager] Audio clip is null");
            }

            var audio = Create(Audio.Kind.Music, clip, volume, loop, persist);
            audio.Play();
            return audio.Id;
        }

        /// <summary>Plays a clip once as a UI sound at full volume; returns its id.</summary>
        public static int PlayUISound(AudioClip clip)
        {
            if (clip == null)
            {
                Debug.LogError("[SoundManager] Audio clip is null");
            }

            PlayedUISounds.Add(clip);
            if (PlayedUISounds.Count > PlayedUISoundsLimit)
            {
                PlayedUISounds.RemoveAt(0);
            }

            var audio = Create(Audio.Kind.UISound, clip, 1f, false, false);
            audio.Play();
            return audio.Id;
        }

        /// <summary>The music audio with that id, or null when there is none (it ended or never was).</summary>
        public static Audio GetMusicAudio(int audioID)
        {
            Audio audio;
            return _audios.TryGetValue(audioID, out audio) && audio.AudioKind == Audio.Kind.Music ? audio : null;
        }

        /// <summary>The global volume that applies to audio of a kind.</summary>
        internal static float GlobalVolume(Audio.Kind kind)
        {
            return kind == Audio.Kind.Music ? _globalMusicVolume : _globalUISoundsVolume;
        }

        /// <summary>Music is exclusive: starting one ends every other.</summary>
        internal static void Starting(Audio audio)
        {
            // An audio that ended and is played again comes back, with a new source.
            _audios[audio.Id] = audio;
            if (audio.audioSource == null)
            {
                audio.audioSource = NewSource(audio.clip);
            }

            if (audio.AudioKind != Audio.Kind.Music)
            {
                return;
            }

            foreach (var other in _audios.Values.Where(a => a != audio && a.AudioKind == Audio.Kind.Music).ToList())
            {
                other.Stop();
            }
        }

        internal static void Ended(Audio audio)
        {
            _audios.Remove(audio.Id);
        }

        private static Audio Create(Audio.Kind kind, AudioClip clip, float volume, bool loop, bool persist)
        {
            var audio = new Audio(++_nextId, kind, clip, volume, loop, persist, NewSource(clip));
            _audios[audio.Id] = audio;
            return audio;
        }

        /// <summary>A new AudioSource on an object of its own, kept across scene loads.</summary>
        private static AudioSource NewSource(AudioClip clip)
        {
            var host = new GameObject("SoundManager Audio " + (clip != null ? clip.name : string.Empty));
            Object.DontDestroyOnLoad(host);
            return host.AddComponent<AudioSource>();
        }

        private static void RefreshVolumes()
        {
            foreach (var audio in _audios.Values)
            {
                audio.ApplyVolume();
            }
        }

        /// <summary>Each frame: audio that does not loop ends when its clip has played through.</summary>
        private static void Step()
        {
            foreach (var audio in _audios.Values.ToList())
            {
                audio.Advance();
            }
        }

        private static void StopNotPersistent()
        {
            foreach (var audio in _audios.Values.Where(a => !a.Persist).ToList())
            {
                audio.Stop();
            }
        }

        private static void Clear()
        {
            _audios.Clear();
            _nextId = 0;
            _globalMusicVolume = 1f;
            _globalSoundsVolume = 1f;
            _globalUISoundsVolume = 1f;
            PlayedUISounds.Clear();
        }
    }
}
