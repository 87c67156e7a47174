using UnityEngine;
using System.Collections;

/// <summary>
/// Ataque Especial 1: Salto de Fase.
/// Permite que el jugador se teletransporte detrás de un proyectil objetivo,
/// emerja de forma invulnerable y devuelva el fuego en un contraataque preciso.
/// </summary>
public class PlayerPhaseShift : MonoBehaviour
{
    [Header("Configuración")]
    [Tooltip("Distancia detrás del objetivo a la que el jugador reaparecerá.")]
    [SerializeField] private float reappearDistance = 2f;
    [Tooltip("Duración de la intangibilidad después del Salto de Fase.")]
    [SerializeField] private float intangibilityDuration = 1f;

    [Header("Efectos")]
    [Tooltip("El prefab del efecto visual que se instancia al desaparecer y reaparecer.")]
    [SerializeField] private GameObject teleportVFX;

    private PlayerShooting playerShooting;
    private PlayerHealth playerHealth;

    void Awake()
    {
        // Obtenemos las referencias a los otros componentes del jugador.
        playerShooting = GetComponent<PlayerShooting>();
        playerHealth = GetComponent<PlayerHealth>();
    }

    /// <summary>
    /// Función pública que será llamada por PlayerSpecialAttackHandler para ejecutar la habilidad.
    /// </summary>
    public void ExecutePhaseShift(TracerMovement targetTracer)
    {
        if (targetTracer == null) return;

        Debug.Log($"<color=lime>¡Salto de Fase activado! Objetivo: {targetTracer.name}</color>");

        StartCoroutine(PhaseShiftSequence(targetTracer));
    }

    private IEnumerator PhaseShiftSequence(TracerMovement targetTracer)
    {
        // Hacer al jugador intangible durante el salto
        if (playerHealth != null)
        {
            // Intangibility starts before the teleport and covers the one-frame wait and the full
            // duration after.
            playerHealth.SetIntangible(true);
        }

        // Efecto de teletransporte de salida
        if (teleportVFX != null)
        {
            Instantiate(teleportVFX, transform.position, Quaternion.identity);
        }

        // Calcular la posición de reaparición detrás del proyectil
        Vector3 reappearPosition = targetTracer.transform.position - (targetTracer.transform.up * reappearDistance);
        transform.position = reappearPosition;

        // Esperar un frame para que el jugador se actualice en la escena antes de disparar
        yield return null;

        // Lanzar el contraataque direccional
        if (playerShooting != null)
        {
            // If the projectile was destroyed during the waited frame, null is passed on, and the
            // intangibility below still ends.
            playerShooting.ExecuteSpecialAttack(targetTracer != null ? targetTracer.gameObject : null);
        }

        // Esperar a que termine la ventana de invulnerabilidad
        yield return new WaitForSeconds(intangibilityDuration);

        // Restaurar la tangibilidad
        if (playerHealth != null)
        {
            playerHealth.SetIntangible(false);
        }
    }
}
