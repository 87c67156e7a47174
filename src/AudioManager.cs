/*
 * Plays background music and sound effects for the scene through one persistent component that
 * every caller reaches via the static Instance property. Awake keeps a single copy alive across
 * scene loads, makes any missing music or effects AudioSource, and routes each to its mixer group
 * when one is assigned. Music goes through one looping source, and PlayMusic swaps its clip. Flat
 * effects overlap as one-shots on the shared effects source. Positional effects bypass that source
 * and each get a short-lived 3D source from PlayClipAtPointWithMixer.
 */
using UnityEngine;
using UnityEngine.Audio; // Necesario para AudioMixerGroup
using System.Collections.Generic; // Necesario para Listas

public class AudioManager : MonoBehaviour
{
    private static AudioManager _instance;
    public static AudioManager Instance
    {
        get
        {
            // Lazy lookup: a null field first falls back to any AudioManager already in the scene,
            // and only if none exists is a new GameObject built. AddComponent runs Awake at once,
            // so a built instance already has its sources before this getter returns.
            if (_instance == null)
            {
                _instance = FindObjectOfType<AudioManager>();
                if (_instance == null)
                {
                    GameObject go = new GameObject("AudioManager");
                    // An instance built here has no Inspector values, so its mixer groups and
                    // default music stay null and Awake logs both mixer warnings.
                    _instance = go.AddComponent<AudioManager>();
                    Debug.Log("AudioManager instance was created.");
                }
            }
            return _instance;
        }
    }

    [Header("Audio Sources")]
    [Tooltip("AudioSource para la música de fondo. Se recomienda configurarlo para loop.")]
    [SerializeField] private AudioSource musicSource;
    [Tooltip("AudioSource para los efectos de sonido. Se podría usar un pool para múltiples SFX simultáneos.")]
    [SerializeField] private AudioSource sfxSource;

    [Header("Audio Mixer Groups (Assign in Inspector)")]
    [SerializeField] private AudioMixerGroup musicMixerGroup;
    [SerializeField] private AudioMixerGroup sfxMixerGroup;

    [Header("Default Clips (Optional - O puedes pasarlos directamente a los métodos Play)")]
    [SerializeField] private AudioClip defaultBackgroundMusic;

    void Awake()
    {
        // A second copy, such as one carried over from an earlier scene load, destroys itself so
        // the first one stays the only target of Instance.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);

        // Sources made here use default settings apart from the flags below. The music one is set
        // to loop to match PlayMusic's default.
        if (musicSource == null)
        {
            musicSource = gameObject.AddComponent<AudioSource>();
            musicSource.playOnAwake = false;
            musicSource.loop = true;
        }
        if (sfxSource == null)
        {
            sfxSource = gameObject.AddComponent<AudioSource>();
            sfxSource.playOnAwake = false;
        }

        if (musicMixerGroup != null)
        {
            musicSource.outputAudioMixerGroup = musicMixerGroup;
        }
        else
        {
            Debug.LogWarning("Music Mixer Group not assigned in AudioManager Inspector.");
        }

        if (sfxMixerGroup != null)
        {
            sfxSource.outputAudioMixerGroup = sfxMixerGroup;
        }
        else
        {
            Debug.LogWarning("SFX Mixer Group not assigned in AudioManager Inspector.");
        }
    }

    void Start()
    {
        // Start runs after every Awake, so the sources and mixer routing are in place before
        // default music begins.
        if (defaultBackgroundMusic != null)
        {
            PlayMusic(defaultBackgroundMusic);
        }
    }

    public void PlayMusic(AudioClip musicClip, bool loop = true)
    {
        if (musicSource == null || musicClip == null)
        {
            Debug.LogWarning("MusicSource o musicClip es null. No se puede reproducir música.");
            return;
        }
        // Assigning a new clip and calling Play restarts from the beginning, even when the same
        // clip is already playing.
        musicSource.clip = musicClip;
        musicSource.loop = loop;
        musicSource.Play();
    }

    public void StopMusic()
    {
        if (musicSource != null)
        {
            musicSource.Stop();
        }
    }

    public void PlaySFX(AudioClip sfxClip, float volume = 1.0f)
    {
        if (sfxSource == null || sfxClip == null)
        {
            Debug.LogWarning("SFXSource o sfxClip es null. No se puede reproducir SFX.");
            return;
        }
        // PlayOneShot lets clips overlap on the one source. The volume argument scales the
        // source's own volume, so SetSFXVolume(0.5) with volume 0.6 gives 0.3.
        sfxSource.PlayOneShot(sfxClip, volume);
    }

    public void PlaySFXAtPoint(AudioClip sfxClip, Vector3 position, float volume = 1.0f)
    {
        if (sfxClip == null)
        {
            Debug.LogWarning("sfxClip es null. No se puede reproducir SFX en un punto.");
            return;
        }
        // No check on sfxSource is needed here, because the sound plays on its own temporary
        // source.
        PlayClipAtPointWithMixer(sfxClip, position, volume, sfxMixerGroup);
    }

    public void PlayRandomSFX(List<AudioClip> sfxClips, float volume = 1.0f)
    {
        if (sfxSource == null)
        {
            Debug.LogWarning("SFXSource es null. No se puede reproducir SFX aleatorio.");
            return;
        }
        if (sfxClips == null || sfxClips.Count == 0)
        {
            // No es un error si la lista está vacía, simplemente no hay nada que reproducir.
            return;
        }
        // The integer Random.Range excludes its upper bound, so a list of 3 clips picks index 0, 1
        // or 2.
        AudioClip selectedClip = sfxClips[Random.Range(0, sfxClips.Count)];
        if (selectedClip != null)
        {
             sfxSource.PlayOneShot(selectedClip, volume);
        }
        else
        {
            Debug.LogWarning("Se seleccionó un AudioClip nulo de la lista para PlayRandomSFX.");
        }
    }

    /// <summary>
    /// Unlike PlayRandomSFX, this does not depend on sfxSource. A null entry picked at random logs
    /// a warning and plays nothing instead of trying another clip.
    /// </summary>
    public void PlayRandomSFXAtPoint(List<AudioClip> sfxClips, Vector3 position, float volume = 1.0f)
    {
        if (sfxClips == null || sfxClips.Count == 0)
        {
            // No es un error si la lista está vacía.
            return;
        }
        AudioClip selectedClip = sfxClips[Random.Range(0, sfxClips.Count)];
        if (selectedClip != null)
        {
            // Usamos PlayClipAtPointWithMixer porque necesita asignar el mixerGroup al AudioSource temporal
            PlayClipAtPointWithMixer(selectedClip, position, volume, sfxMixerGroup);
        }
        else
        {
            Debug.LogWarning("Se seleccionó un AudioClip nulo de la lista para PlayRandomSFXAtPoint.");
        }
    }

    public void PlayClipAtPointWithMixer(AudioClip clip, Vector3 position, float volume, AudioMixerGroup mixerGroup)
    {
        if (clip == null)
        {
            Debug.LogWarning("Cannot play null clip at point.");
            return;
        }
        
        // Each call makes its own GameObject at the given position, so overlapping positional
        // sounds never cut each other off.
        GameObject tempGO = new GameObject("OneShotAudio")
        {
            transform = { position = position }
        };

        AudioSource audioSource = tempGO.AddComponent<AudioSource>();
        audioSource.clip = clip;
        audioSource.volume = volume;
        // spatialBlend 1 makes the sound fully 3D. With linear rolloff it plays at full volume
        // within 15 units and fades to silence at 100 units.
        audioSource.spatialBlend = 1f; // 3D sound
        // Configure these based on your preference for 3D sound behavior
        audioSource.minDistance = 15f; // Example value
        audioSource.maxDistance = 100f; // Example value
        audioSource.rolloffMode = AudioRolloffMode.Linear; // Example value
        
        // The mixer group is passed in rather than read from a field, so callers may route to any
        // group. Without one, SFX mixer settings do not reach this sound.
        if (mixerGroup != null)
        {
            audioSource.outputAudioMixerGroup = mixerGroup;
        }
        else
        {
            Debug.LogWarning("Mixer group not assigned for PlayClipAtPointWithMixer. Sound will play without mixer group.");
        }
        audioSource.Play();
        // The object is destroyed after clip.length seconds, which matches one play at normal
        // pitch.
        Destroy(tempGO, clip.length);
    }


    public void SetMusicVolume(float volume)
    {
        if (musicSource != null)
        {
            // Clamp01 limits input to the range 0 to 1, so 1.5 becomes 1 and -0.2 becomes 0.
            musicSource.volume = Mathf.Clamp01(volume);
        }
    }

    public void SetSFXVolume(float volume)
    {
        if (sfxSource != null)
        {
            // Only the shared effects source changes here. Positional sounds get their volume from
            // each call's argument.
            sfxSource.volume = Mathf.Clamp01(volume);
        }
    }
}
