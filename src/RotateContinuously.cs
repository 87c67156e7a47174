using UnityEngine;

/// <summary>
/// Spins this transform at a constant rate scaled by Time.deltaTime, so the speed in degrees per
/// second holds at any frame rate and stops when timeScale is zero.
/// </summary>
public class RotateContinuously : MonoBehaviour
{
    [Tooltip("Velocidad de rotación en grados por segundo.")]
    [SerializeField] private float rotationSpeed = 90f;
    [Tooltip("Eje alrededor del cual rotar. Por defecto es el eje Z (Vector3.forward) para sprites 2D.")]
    [SerializeField] private Vector3 rotationAxis = Vector3.forward;

    void Update()
    {
        // Rota el objeto alrededor de su propio eje transformado (referenciado desde el centro del objeto).
        transform.Rotate(rotationAxis, rotationSpeed * Time.deltaTime);
    }
}
