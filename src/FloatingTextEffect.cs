using TMPro;
using UnityEngine;

public class FloatingTextEffect : MonoBehaviour
{
    private float duration;
    private float timer;
    private Vector3 startPosition;
    private Vector3 velocity;

    /// <summary>
    /// Must be called after spawning; until then duration is 0 and the first Update destroys the
    /// object.
    /// </summary>
    public void Initialize(float effectDuration)
    {
        duration = effectDuration;
        timer = 0f;
        startPosition = transform.position;
        // Velocidad aleatoria hacia arriba y ligeramente a los lados
        velocity = new Vector3(
            Random.Range(-1f, 1f),
            Random.Range(2f, 4f),
            0f
        );
    }

    public void Initialize(float effectDuration, Color textColor, int fontSize = 20)
    {
        Initialize(effectDuration);
        
        // Configurar el color y tamaño del texto si existe el componente TextMesh
        TextMesh textMesh = GetComponent<TextMesh>();
        if (textMesh != null)
        {
            textMesh.fontSize = fontSize;
            textMesh.color = textColor;
        }
    }

    void Update()
    {
        // Actualizar el timer
        timer += Time.deltaTime;
        // Progress reaches 1 at the end, so alpha falls linearly from 1 to 0.
        float progress = timer / duration;

        // Calcular alpha basado en el progreso
        float alpha = 1f - progress;
        
        // Actualizar posición
        transform.position += velocity * Time.deltaTime;

        // Aplicar gravedad simulada
        velocity.y -= 5f * Time.deltaTime;

        // Actualizar alpha del texto
        TextMesh textMesh = GetComponent<TextMesh>();
        if (textMesh != null)
        {
            Color color = textMesh.color;
            color.a = alpha;
            textMesh.color = color;
        }

        // Los textos de recompensa y de prueba son de TextMeshPro
        TMP_Text tmpText = GetComponent<TMP_Text>();
        if (tmpText != null)
        {
            Color tmpColor = tmpText.color;
            tmpColor.a = alpha;
            tmpText.color = tmpColor;
        }

        // Destruir cuando termine la duración
        if (timer >= duration)
        {
            Destroy(gameObject);
        }
    }
}
