// Stand-in for the Unity engine (not the engine): AudioClip and AudioSource keep their state and the game time of
// playback; no sound is played. Also TextAsset.
using System;
using System.Text;

namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }

    public sealed class AudioClip : Object
    {
        float[] data = new float[0];
        AudioClip() { }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (channels <= 0) throw new ArgumentException("Number of channels must be greater than zero.");
            if (frequency <= 0) throw new ArgumentException("Frequency must be greater than zero.");
            if (lengthSamples < 0) throw new ArgumentException("Length must be greater than or equal to zero.");
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? samples / (float)frequency : 0f;
        /// <summary>
        /// Fixed at true in this stub. In Unity this property reflects the clip's import setting,
        /// so it can be false.
        /// </summary>
        public bool preloadAudioData => true;
        public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Loaded;
        /// <summary>
        /// Here the state becomes Loaded at once and the call always returns true. In Unity a clip
        /// set to load in the background passes through the Loading state first.
        /// </summary>
        public bool LoadAudioData() { loadState = AudioDataLoadState.Loaded; return true; }
        public bool UnloadAudioData() { loadState = AudioDataLoadState.Unloaded; return true; }

        public bool SetData(float[] source, int offsetSamples)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            int start = offsetSamples * channels;
            if (start < 0 || start > data.Length) return false;
            Array.Copy(source, 0, data, start, Math.Min(source.Length, data.Length - start));
            return true;
        }
        public bool GetData(float[] target, int offsetSamples)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            int start = offsetSamples * channels;
            if (start < 0 || start > data.Length) return false;
            Array.Copy(data, start, target, 0, Math.Min(target.Length, data.Length - start));
            return true;
        }
    }

    public class AudioBehaviour : Behaviour { }

    // isPlaying: true from Play until Stop while looping, otherwise until the clip's length (at this pitch) of
    // Time.time has passed; a one-shot counts the same way. playOnAwake is kept but not acted on.
    public sealed class AudioSource : AudioBehaviour
    {
        float volumeValue = 1f, spatialBlendValue;
        [NonSerialized] bool playing, paused;
        [NonSerialized] float startTime, pausedAt, oneShotEnd = float.NegativeInfinity;

        public AudioClip clip { get; set; }
        public float volume { get => volumeValue; set => volumeValue = Mathf.Clamp01(value); }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get => spatialBlendValue; set => spatialBlendValue = Mathf.Clamp01(value); }
        public bool playOnAwake { get; set; } = true;
        public bool mute { get; set; }
        public float panStereo { get; set; }
        public int priority { get; set; } = 128;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public bool ignoreListenerPause { get; set; }
        public bool bypassEffects { get; set; }

        // Stand-in only: the last PlayOneShot, for the host's dump (volume is the volumeScale passed).
        public AudioClip lastOneShotClip { get; private set; }
        public float lastOneShotVolume { get; private set; }

        float Duration(AudioClip c) => c == null ? 0f : pitch == 0f ? float.PositiveInfinity : c.length / Math.Abs(pitch);
        float Elapsed => paused ? pausedAt : Time.time - startTime;

        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled) return false;
                bool main = playing && !paused && clip != null && (loop || Elapsed < Duration(clip));
                return main || Time.time < oneShotEnd;
            }
        }

        public float time
        {
            get
            {
                if (!playing || clip == null || clip.length <= 0f) return 0f;
                float t = Elapsed * Math.Abs(pitch);
                return loop ? t % clip.length : Math.Min(t, clip.length);
            }
            set
            {
                if (!playing) return;
                float e = pitch == 0f ? 0f : value / Math.Abs(pitch);
                if (paused) pausedAt = e; else startTime = Time.time - e;
            }
        }
        public int timeSamples { get => clip == null ? 0 : (int)(time * clip.frequency); set { if (clip != null) time = value / (float)clip.frequency; } }

        public void Play()
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            playing = clip != null; paused = false; startTime = Time.time;
        }
        /// <summary>
        /// The delay argument is ignored here, so playback starts at once. In Unity this overload
        /// delays the start by that many samples.
        /// </summary>
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) { Play(); startTime += delay; }
        public void Stop() { playing = false; paused = false; }
        public void Pause() { if (playing && !paused) { pausedAt = Time.time - startTime; paused = true; } }
        public void UnPause() { if (paused) { startTime = Time.time - pausedAt; paused = false; } }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) { Debug.LogWarning("PlayOneShot was called with a null AudioClip."); return; }
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            lastOneShotClip = clip; lastOneShotVolume = volumeScale;
            oneShotEnd = Math.Max(oneShotEnd, Time.time + Duration(clip));
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => PlayClipAtPoint(clip, position, 1f);
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip; source.spatialBlend = 1f; source.volume = volume;
            source.Play();
            Destroy(go, clip.length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] raw;
        readonly string textValue;
        public TextAsset() : this("") { }
        public TextAsset(string text) { textValue = text ?? ""; }
        public TextAsset(ReadOnlySpan<byte> bytes) { raw = bytes.ToArray(); }

        public string text => textValue ?? DecodeUtf8(raw);
        public byte[] bytes => raw != null ? (byte[])raw.Clone() : Encoding.UTF8.GetBytes(textValue);
        public long dataSize => raw?.LongLength ?? Encoding.UTF8.GetByteCount(textValue);
        public override string ToString() => text;

        static string DecodeUtf8(byte[] b)
        {
            int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
            return Encoding.UTF8.GetString(b, skip, b.Length - skip);
        }
    }
}
