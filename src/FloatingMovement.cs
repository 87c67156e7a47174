using UnityEngine;

/// <summary>
/// Mueve un objeto (generalmente un texto) hacia abajo a una velocidad constante.
/// Ideal para texto de recompensas que se desvanece mientras desciende.
/// </summary>
public class FloatingMovement : MonoBehaviour
{
    [Tooltip("La velocidad a la que el objeto desciende por la pantalla.")]
    [SerializeField]
    private float descendSpeed = 0.5f; // Velocidad ajustable desde el Inspector

    /// <summary>
    /// Moves in local space, so a rotated object drifts along its own down axis. The distance is
    /// frame-rate independent: 0.5 units per second by default.
    /// </summary>
    private void Update()
    {
        // Mueve el GameObject hacia abajo en el eje Y a velocidad constante.
        // Time.deltaTime asegura que el movimiento sea fluido y consistente.
        transform.Translate(Vector3.down * descendSpeed * Time.deltaTime);
    }
}
