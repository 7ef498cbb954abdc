// Stand-in for UnityEngine.AudioSource: plays nothing; keeps its clip, volume and loop flag, whether
// it is playing, and a play position that follows game time.
namespace UnityEngine
{
    /// <summary>
    /// A sound player. isPlaying is true between Play (or UnPause) and Stop or Pause; while
    /// playing, time runs with unscaled game time, wrapping at the clip's length when looping and
    /// holding at its end otherwise.
    /// </summary>
    public class AudioSource : Behaviour
    {
        [SerializeField]
        private AudioClip _clip;

        [SerializeField]
        private float _volume = 1f;

        [SerializeField]
        private bool _loop;

        private bool _playing;
        private bool _paused;
        private float _position;
        private float _startedAt;

        /// <summary>
        /// The clip; a different clip puts the position back at its start.
        /// </summary>
        public AudioClip clip
        {
            get { return _clip; }
            set
            {
                if (!ReferenceEquals(_clip, value))
                {
                    _position = 0f;
                    _startedAt = Time.unscaledTime;
                }

                _clip = value;
            }
        }

        public float volume
        {
            get { return _volume; }
            set { _volume = Mathf.Clamp01(value); }
        }

        public bool loop
        {
            get { return _loop; }
            set
            {
                _position = time;
                _startedAt = Time.unscaledTime;
                _loop = value;
            }
        }

        public bool isPlaying
        {
            get { return _playing; }
        }

        /// <summary>
        /// The play position in seconds.
        /// </summary>
        public float time
        {
            get
            {
                float t = _playing ? _position + (Time.unscaledTime - _startedAt) : _position;
                float length = _clip != null ? _clip.length : 0f;
                if (length <= 0f)
                {
                    return 0f;
                }

                return _loop ? t % length : Mathf.Min(t, length);
            }
            set
            {
                _position = Mathf.Max(0f, value);
                _startedAt = Time.unscaledTime;
            }
        }

        /// <summary>
        /// Plays from the current position: the start, unless time was set or the source was
        /// paused. A playing source, or one at the end of its clip, starts again.
        /// </summary>
        public void Play()
        {
            float t = time;
            float length = _clip != null ? _clip.length : 0f;
            _position = _playing || (!_loop && t >= length) ? 0f : t;
            _startedAt = Time.unscaledTime;
            _playing = true;
            _paused = false;
        }

        public void Pause()
        {
            if (_playing)
            {
                _position = time;
                _playing = false;
                _paused = true;
            }
        }

        /// <summary>
        /// Goes on from where Pause left off; does nothing unless paused.
        /// </summary>
        public void UnPause()
        {
            if (_paused)
            {
                _startedAt = Time.unscaledTime;
                _playing = true;
                _paused = false;
            }
        }

        /// <summary>
        /// Stops and goes back to the start.
        /// </summary>
        public void Stop()
        {
            _playing = false;
            _paused = false;
            _position = 0f;
        }
    }
}
