using UnityEngine;

/// <summary>
/// Destruye un GameObject de forma optimizada cuando este sale de los límites de la cámara,
/// más allá de un margen específico.
/// </summary>
public class DestroyOffScreen : MonoBehaviour
{
    [Tooltip("Margen fuera de la pantalla antes de que el objeto sea destruido. 1 = una pantalla completa.")]
    [SerializeField]
    private float offScreenMargin = 1.0f;

    /// <summary>
    /// Larger values reduce per-frame cost but delay destruction by up to this many seconds.
    /// </summary>
    [Tooltip("Con qué frecuencia (en segundos) se comprueba si el objeto está fuera de pantalla.")]
    [SerializeField]
    private float checkInterval = 0.5f;

    private Camera mainCamera;
    private float timeSinceLastCheck;

    void Start()
    {
        // Solo obtenemos la referencia a la cámara principal una vez al inicio.
        mainCamera = Camera.main;
        // Camera.main is looked up once, so a camera swapped in later is not seen.
        if (mainCamera == null)
        {
            Debug.LogError("DestroyOffScreen: No se encontró la cámara principal. El script se desactivará.");
            this.enabled = false;
        }
    }

    void Update()
    {
        // En lugar de comprobar cada frame, llevamos la cuenta del tiempo.
        timeSinceLastCheck += Time.deltaTime;

        // Si ha pasado el intervalo de chequeo, ejecutamos la comprobación.
        if (timeSinceLastCheck >= checkInterval)
        {
            // Reset to 0 rather than subtracting the interval, so leftover time is discarded.
            timeSinceLastCheck = 0; // Reseteamos el contador.
            CheckIfOffScreen();
        }
    }

    /// <summary>
    /// Viewport space is 0..1 across the screen; with margin 1 the object must be a full
    /// screen-width beyond either edge, below -1 or above 2.
    /// </summary>
    private void CheckIfOffScreen()
    {
        // Convierte la posición del mundo a coordenadas de viewport.
        Vector3 viewportPosition = mainCamera.WorldToViewportPoint(transform.position);

        // Comprueba si la posición está fuera de los límites (con margen)
        if (viewportPosition.x < 0 - offScreenMargin ||
            viewportPosition.x > 1 + offScreenMargin ||
            viewportPosition.y < 0 - offScreenMargin ||
            viewportPosition.y > 1 + offScreenMargin)
        {
            // Usamos el componente 'EnemyHealth' para una destrucción silenciosa
            EnemyHealth enemyHealth = GetComponent<EnemyHealth>();
            if (enemyHealth != null)
            {
                // Enemies go through EnemyHealth so they leave without the normal death path;
                // other objects are simply destroyed.
                enemyHealth.DieSilentlyOffScreen();
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
