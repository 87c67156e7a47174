using UnityEngine;

/// <summary>
/// Una nube de una capa de CloudLayerManager: baja por la pantalla a la velocidad que le da su
/// capa y, cuando sale entera por abajo de la vista, su manager la reconfigura (escala, opacidad,
/// velocidad) y vuelve a entrar por arriba en una X al azar.
/// </summary>
public class ParallaxCloud : MonoBehaviour
{
    private float scrollSpeed;
    private CloudLayerManager manager;
    private float screenBottomY;
    private float screenTopY;
    private float screenLeftX;
    private float screenRightX;
    private SpriteRenderer spriteRenderer;
    private bool isInitialized = false;

    /// <summary>
    /// Guarda la velocidad, el manager para el reciclaje y los bordes de la vista. Los bordes ya
    /// vienen calculados por el manager a la profundidad de la capa, así que la cámara no se
    /// vuelve a consultar.
    /// </summary>
    public void Initialize(float scrollSpeed, CloudLayerManager manager, Camera mainCamera, float screenBottomY, float screenTopY, float screenLeftX, float screenRightX)
    {
        this.scrollSpeed = scrollSpeed;
        this.manager = manager;
        this.screenBottomY = screenBottomY;
        this.screenTopY = screenTopY;
        this.screenLeftX = screenLeftX;
        this.screenRightX = screenRightX;
        // El manager también busca el SpriteRenderer en los hijos.
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        isInitialized = true;
    }

    /// <summary>
    /// Cambia la velocidad de bajada (unidades por segundo). El manager la llama también antes de
    /// Initialize y en cada reciclaje.
    /// </summary>
    public void SetScrollSpeed(float scrollSpeed)
    {
        this.scrollSpeed = scrollSpeed;
    }

    void Update()
    {
        if (!isInitialized) return;

        // Tiempo escalado: las nubes se paran con la pausa.
        transform.position += Vector3.down * scrollSpeed * Time.deltaTime;

        if (transform.position.y + HalfHeight() < screenBottomY)
        {
            Recycle();
        }
    }

    private void Recycle()
    {
        // Primero la nueva escala, para colocarla justo por encima del borde con su nuevo tamaño.
        manager.ConfigureCloud(gameObject);
        float x = Random.Range(screenLeftX, screenRightX);
        transform.position = new Vector3(x, screenTopY + HalfHeight(), transform.position.z);
    }

    // Media altura del sprite en el mundo; sin sprite, la nube cuenta como un punto.
    private float HalfHeight()
    {
        return spriteRenderer != null ? spriteRenderer.bounds.extents.y : 0f;
    }
}
