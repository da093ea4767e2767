/*
 * Keeps one scene-wide audio hub. On Awake it creates any missing AudioSources, restores the four
 * group volumes from PlayerPrefs, indexes the clip list by key and pushes the volumes to the
 * sources. Callers play sounds by string key. Music changes through a coroutine crossfade on one
 * looping source, effects and UI go through PlayOneShot with the group volume folded into the
 * per-shot scale, and ambience loops on its own source. SetVolume clamps the value, applies it,
 * saves it and then raises OnVolumesChanged. Instance points at the manager that woke most
 * recently, and only that same manager clears it on destroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Valtanex
{
    /// <summary>
    /// Глобальный звук/музыка.
    /// </summary>
    public class AudioManager : MonoBehaviour
    {
        /// <summary>
        /// Inspector entry for one sound; its volume is multiplied with the matching group volume
        /// at play time.
        /// </summary>
        [Serializable]
        public class SoundClip
        {
            public string key;          // кодовый ключ: "combat", "click", "bell"...
            public AudioClip clip;
            public SoundGroup group = SoundGroup.Sfx;
            [Range(0f, 1f)] public float volume = 1f;
        }

        [Header("Громкости 0..1")]
        [Range(0f, 1f)] public float musicVolume = 0.55f;
        [Range(0f, 1f)] public float sfxVolume = 0.8f;
        [Range(0f, 1f)] public float uiVolume = 0.8f;
        [Range(0f, 1f)] public float ambienceVolume = 0.35f;

        [Header("Источники (создаются автоматически, если пусто)")]
        public AudioSource musicSource;
        public AudioSource sfxSource;
        public AudioSource uiSource;
        public AudioSource ambienceSource;

        [Header("Клипы")]
        public List<SoundClip> clips = new List<SoundClip>();

        public static AudioManager Instance { get; private set; }
        public static event Action OnVolumesChanged;

        const string KeyMusic = "vol_music";
        const string KeySfx = "vol_sfx";
        const string KeyUi = "vol_ui";
        const string KeyAmbience = "vol_amb";

        /// <summary>
        /// Built from clips by RebuildMap; for a duplicated key the first entry wins and later ones
        /// only log a warning.
        /// </summary>
        readonly Dictionary<string, SoundClip> _map = new Dictionary<string, SoundClip>();
        /// <summary>
        /// Non-null while a music fade runs; ApplyVolumes checks it so it does not overwrite the
        /// fade's volume mid-way.
        /// </summary>
        Coroutine _crossfade;

        /// <summary>
        /// LoadVolumes must run before ApplyVolumes so the saved levels, not the inspector
        /// defaults, reach the sources.
        /// </summary>
        void Awake()
        {
            Instance = this;
            EnsureSources();
            LoadVolumes();
            RebuildMap();
            ApplyVolumes();
        }

        void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        void EnsureSources()
        {
            // Music and ambience loop on their sources; SFX and UI sources serve only one-shots,
            // so they do not loop.
            if (musicSource == null) musicSource = CreateSource("Music", true);
            if (ambienceSource == null) ambienceSource = CreateSource("Ambience", true);
            if (sfxSource == null) sfxSource = CreateSource("Sfx", false);
            if (uiSource == null) uiSource = CreateSource("UI", false);
        }

        AudioSource CreateSource(string name, bool loop)
        {
            GameObject go = new GameObject("Audio_" + name);
            go.transform.SetParent(transform, false);
            AudioSource src = go.AddComponent<AudioSource>();
            src.playOnAwake = false;
            src.loop = loop;
            // spatialBlend 0 makes the source fully 2D, so the child object's position has no
            // effect on loudness.
            src.spatialBlend = 0f;
            return src;
        }

        public void RebuildMap()
        {
            _map.Clear();
            for (int i = 0; i < clips.Count; i++)
            {
                SoundClip s = clips[i];
                if (s == null || string.IsNullOrEmpty(s.key)) continue;
                if (_map.ContainsKey(s.key))
                {
                    Debug.LogWarning($"[AudioManager] Дубликат ключа звука: {s.key}");
                    continue;
                }
                _map.Add(s.key, s);
            }
        }

        public void PlayMusic(string key, float fadeSeconds = 1f)
        {
            SoundClip s = Find(key);
            if (s == null || s.clip == null) return;

            // Returning here keeps repeated PlayMusic calls for the current track from restarting
            // it.
            if (musicSource.clip == s.clip && musicSource.isPlaying) return;

            // A new fade replaces the running one and starts from the source's current, possibly
            // half-faded, volume.
            if (_crossfade != null) StopCoroutine(_crossfade);
            _crossfade = StartCoroutine(Crossfade(s, fadeSeconds));
        }

        public void PlaySFX(string key) { PlaySFX(key, 1f); }

        public void PlaySFX(string key, float volumeScale)
        {
            SoundClip s = Find(key);
            if (s == null || s.clip == null) return;
            // Example: sfxVolume 0.8, clip volume 0.5 and scale 2 give 0.8; a product above 1 is
            // clamped to 1.
            sfxSource.PlayOneShot(s.clip, Mathf.Clamp01(sfxVolume * s.volume * volumeScale));
        }

        public void PlayUI(string key)
        {
            SoundClip s = Find(key);
            if (s == null || s.clip == null) return;
            uiSource.PlayOneShot(s.clip, Mathf.Clamp01(uiVolume * s.volume));
        }

        public void StartAmbience(string key)
        {
            SoundClip s = Find(key);
            if (s == null || s.clip == null) return;
            ambienceSource.clip = s.clip;
            ambienceSource.volume = Mathf.Clamp01(ambienceVolume * s.volume);
            // The volume is refreshed on every call, but Play is called only when nothing is
            // playing.
            if (!ambienceSource.isPlaying) ambienceSource.Play();
        }

        public void StopAmbience() { ambienceSource.Stop(); }

        SoundClip Find(string key)
        {
            if (string.IsNullOrEmpty(key)) return null;
            // An empty map triggers a rebuild, so with no usable clips every lookup rescans the
            // list.
            if (_map.Count == 0) RebuildMap();

            if (_map.TryGetValue(key, out SoundClip s)) return s;

            Debug.LogWarning($"[AudioManager] Звук не найден: {key}");
            return null;
        }

        /// <summary>
        /// Fades out over fadeTime, then in over fadeTime, using unscaled time so it still runs
        /// when Time.timeScale is 0. Example: musicVolume 0.55 and entry volume 1 give a target of
        /// 0.55. A fadeTime of 0 or less skips both loops.
        /// </summary>
        System.Collections.IEnumerator Crossfade(SoundClip entry, float fadeTime)
        {
            float startVolume = musicSource.volume;
            float targetVolume = Mathf.Clamp01(musicVolume * entry.volume);

            if (musicSource.isPlaying)
            {
                float t = 0f;
                while (t < fadeTime)
                {
                    t += Time.unscaledDeltaTime;
                    musicSource.volume = Mathf.Lerp(startVolume, 0f, t / fadeTime);
                    yield return null;
                }
            }

            musicSource.Stop();
            musicSource.clip = entry.clip;
            musicSource.loop = true;
            musicSource.volume = 0f;
            musicSource.Play();

            float tIn = 0f;
            while (tIn < fadeTime)
            {
                tIn += Time.unscaledDeltaTime;
                musicSource.volume = Mathf.Lerp(0f, targetVolume, tIn / fadeTime);
                yield return null;
            }
            // With the loops skipped, this line alone sets the final volume.
            musicSource.volume = targetVolume;
            _crossfade = null;
        }

        public void SetVolume(SoundGroup group, float value01)
        {
            // An enum value outside the four cases changes nothing, yet the volumes are still
            // applied, saved and announced.
            value01 = Mathf.Clamp01(value01);
            switch (group)
            {
                case SoundGroup.Music: musicVolume = value01; break;
                case SoundGroup.Sfx: sfxVolume = value01; break;
                case SoundGroup.UI: uiVolume = value01; break;
                case SoundGroup.Ambience: ambienceVolume = value01; break;
            }
            ApplyVolumes();
            SaveVolumes();
            OnVolumesChanged?.Invoke();
        }

        public float GetVolume(SoundGroup group)
        {
            switch (group)
            {
                case SoundGroup.Music: return musicVolume;
                case SoundGroup.Sfx: return sfxVolume;
                case SoundGroup.UI: return uiVolume;
                // Every group other than the first three reads as ambience.
                default: return ambienceVolume;
            }
        }

        void ApplyVolumes()
        {
            // Sets music to the bare group volume; the per-clip factor is applied only by
            // Crossfade.
            if (musicSource != null && _crossfade == null) musicSource.volume = musicVolume;
            if (ambienceSource != null) ambienceSource.volume = ambienceVolume;
            // SFX and UI stay at 1 because their group volume is already part of each PlayOneShot
            // scale.
            if (sfxSource != null) sfxSource.volume = 1f;
            if (uiSource != null) uiSource.volume = 1f;
        }

        void SaveVolumes()
        {
            PlayerPrefs.SetFloat(KeyMusic, musicVolume);
            PlayerPrefs.SetFloat(KeySfx, sfxVolume);
            PlayerPrefs.SetFloat(KeyUi, uiVolume);
            PlayerPrefs.SetFloat(KeyAmbience, ambienceVolume);
            PlayerPrefs.Save();
        }

        void LoadVolumes()
        {
            // The current inspector value serves as the default when no saved key exists.
            musicVolume = PlayerPrefs.GetFloat(KeyMusic, musicVolume);
            sfxVolume = PlayerPrefs.GetFloat(KeySfx, sfxVolume);
            uiVolume = PlayerPrefs.GetFloat(KeyUi, uiVolume);
            ambienceVolume = PlayerPrefs.GetFloat(KeyAmbience, ambienceVolume);
        }
    }
}
