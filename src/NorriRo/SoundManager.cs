using System.Collections.Generic;
using UnityEngine;

namespace NorriRo
{
    /// <summary>
    /// Sits on the GameManager object. Registered SFX sources are muted and unmuted with the SFX
    /// setting, and the music source with the music setting. Muting leaves each source's volume
    /// alone, since some scripts set the volume themselves every frame.
    /// </summary>
    public class SoundManager : MonoBehaviour
    {
        private static SoundManager instance;      // Live instance, for the static PlaySound
        private static AudioSource keptMusic;      // The first scene's music, kept across loads

        [Range(0, 100)]
        public float sfxVolume = 100;              // SFX volume on a 0 to 100 scale
        public AudioSource musicSource;            // Optional; the music that the music setting controls

        [HideInInspector] public bool sfxOn = true;
        [HideInInspector] public bool musicOn = true;

        // Ready at declaration, because other objects can register during their Awake before this
        // one's
        private List<AudioSource> sfxSources = new List<AudioSource>();
        private AudioSource oneShotSource;

        void Awake()
        {
            instance = this;
            // Later scenes' music players switch themselves off while the first one plays on
            if (keptMusic != null) { musicSource = keptMusic; } else { keptMusic = musicSource; }

            // One-shot clips play from a source of this object, registered like any other SFX.
            oneShotSource = gameObject.AddComponent<AudioSource>();
            AddToSFX(oneShotSource);
        }

        /// <summary>
        /// Plays a clip once at the SFX volume. Callers check the SFX setting first.
        /// </summary>
        public static void PlaySound(AudioClip clip)
        {
            instance.oneShotSource.volume = instance.sfxVolume / 100f;
            instance.oneShotSource.PlayOneShot(clip);
        }

        /// <summary>
        /// Registering the same source again is harmless. A source follows the current SFX state
        /// from the moment it is registered.
        /// </summary>
        public void AddToSFX(AudioSource source)
        {
            if (!sfxSources.Contains(source))
            {
                sfxSources.Add(source);
            }
            source.mute = !sfxOn;
        }

        public void SetSfxActive(bool active)
        {
            sfxOn = active;
            for (int i = 0; i < sfxSources.Count; i++)
            {
                sfxSources[i].mute = !sfxOn;
            }
        }

        public void SetMusicActive(bool active)
        {
            musicOn = active;
            if (musicSource != null)
            {
                musicSource.mute = !musicOn;
            }
        }

        public void ToggleSfxVolume()
        {
            SetSfxActive(!sfxOn);
        }

        public void ToggleMusicVolume()
        {
            SetMusicActive(!musicOn);
        }
    }
}
