// Stand-in for Eazy Sound Manager's Audio: one piece of music or sound that SoundManager plays,
// with its AudioSource; it keeps its state and plays nothing.
using UnityEngine;

namespace EazyTools.SoundManager
{
    /// <summary>
    /// An audio that SoundManager created. Its AudioSource shows the clip, the effective volume
    /// (own volume times the global volume of its kind) and whether it plays.
    /// </summary>
    public class Audio
    {
        /// <summary>Which global volume applies and whether it is exclusive (music).</summary>
        internal enum Kind
        {
            Music,
            UISound
        }

        private readonly float _volume;
        private readonly bool _loop;
        private bool _playing;
        private bool _paused;

        internal Audio(int id, Kind kind, AudioClip clip, float volume, bool loop, bool persist, AudioSource source)
        {
            Id = id;
            AudioKind = kind;
            this.clip = clip;
            _volume = volume;
            _loop = loop;
            Persist = persist;
            audioSource = source;
        }

        internal int Id { get; private set; }

        internal Kind AudioKind { get; private set; }

        /// <summary>Kept on when a scene loads.</summary>
        internal bool Persist { get; private set; }

        public AudioClip clip { get; private set; }

        /// <summary>The source that "plays" this audio; null (destroyed) once the audio has ended.</summary>
        public AudioSource audioSource { get; internal set; }

        /// <summary>
        /// Starts playing; music ends every other music. An audio that already plays goes on from
        /// where it is, so a position set on its source right after PlayMusic is kept.
        /// </summary>
        public void Play()
        {
            SoundManager.Starting(this);
            _playing = true;
            _paused = false;
            audioSource.clip = clip;
            audioSource.loop = _loop;
            ApplyVolume();
            if (!audioSource.isPlaying)
            {
                audioSource.Play();
            }
        }

        public void Pause()
        {
            _paused = true;
            if (audioSource != null)
            {
                audioSource.Pause();
            }
        }

        /// <summary>Goes on after a Pause; does nothing when not paused.</summary>
        public void Resume()
        {
            if (!_paused)
            {
                return;
            }

            _paused = false;
            if (audioSource != null)
            {
                audioSource.UnPause();
            }
        }

        /// <summary>Ends the audio: its source stops, its object goes, and SoundManager forgets it.</summary>
        internal void Stop()
        {
            _playing = false;
            _paused = false;
            if (audioSource != null)
            {
                audioSource.Stop();
                Object.Destroy(audioSource.gameObject);
            }

            audioSource = null;
            SoundManager.Ended(this);
        }

        internal void ApplyVolume()
        {
            if (audioSource != null)
            {
                audioSource.volume = _volume * SoundManager.GlobalVolume(AudioKind);
            }
        }

        /// <summary>Audio that does not loop ends once its source has played the clip through.</summary>
        internal void Advance()
        {
            if (!_playing || _paused || _loop)
            {
                return;
            }

            if (clip == null || clip.length <= 0f || audioSource == null || audioSource.time >= clip.length)
            {
                Stop();
            }
        }
    }
}
