using UnityEngine;

/// <summary>
/// Maneja la reproducción de la música del juego usando un patrón de Singleton.
/// Garantiza que solo haya una instancia y que la música persista entre escenas.
/// </summary>
public class MusicManager : MonoBehaviour
{
    // --- Singleton ---
    // Propiedad pública estática que todos los demás scripts usarán para acceder al manager.
    public static MusicManager Instance { get; private set; }

    // --- Referencias ---
    private AudioSource _audioSource;

    private void Awake()
    {
        // Lógica para asegurar que solo existe una instancia de este manager.
        if (Instance != null && Instance != this)
        {
            // Returning here keeps a duplicate from taking over Instance or grabbing its own
            // AudioSource.
            Destroy(gameObject);
            return;
        }

        // Se convierte en la instancia oficial.
        Instance = this;

        // Este objeto no se destruirá al cargar nuevas escenas.
        DontDestroyOnLoad(gameObject);

        // Obtenemos la referencia al AudioSource al inicio.
        _audioSource = GetComponent<AudioSource>();
    }

    /// <summary>
    /// Comienza a reproducir la música.
    /// </summary>
    public void PlayMusic()
    {
        // Si la música ya está sonando, no hacer nada.
        if (_audioSource.isPlaying)
        {
            // Without this check, calling Play again would restart the track from the beginning
            // when a scene calls PlayMusic.
            return;
        }

        _audioSource.Play();
    }

    /// <summary>
    /// Detiene la música si está sonando.
    /// </summary>
    public void StopMusic()
    {
        // _audioSource comes from GetComponent in Awake; the object needs an AudioSource or these
        // calls throw.
        _audioSource.Stop();
    }
}
