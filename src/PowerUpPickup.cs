using UnityEngine;

// Este componente es la base para todos los power-ups recogibles y siempre requiere un Collider2D.
[RequireComponent(typeof(Collider2D))]
public class PowerUpPickup : MonoBehaviour
{
    [Tooltip("Los datos que definen este power-up (efecto, duración, etc.).")]
    public PowerUpData powerUpData;

    private void Awake()
    {
        // Nos aseguramos de que el collider sea un trigger.
        Collider2D col = GetComponent<Collider2D>();
        // Without a trigger the collider would physically block the player and OnTriggerEnter2D
        // would never fire, so the pickup could not be collected.
        if (!col.isTrigger)
        {
            Debug.LogWarning($"El collider en el PowerUpPickup '{gameObject.name}' no era un trigger. Forzándolo a serlo.");
            col.isTrigger = true;
        }
    }

    // Se llama cuando otro objeto entra en el trigger de este power-up.
    private void OnTriggerEnter2D(Collider2D other)
    {
        // Comprobamos si el objeto que ha entrado es el jugador.
        if (other.CompareTag("Player"))
        {
            // Buscamos el manager de power-ups en el jugador.
            PlayerPowerUpManager manager = other.GetComponent<PlayerPowerUpManager>();

            // Si tiene el manager, aplicamos el efecto.
            if (manager != null)
            {
                // El manager se encarga de toda la lógica de aplicar, gestionar la duración y limpiar.
                manager.ApplyPowerUp(powerUpData);
                
                // Reproducir sonido de recogida
                if (powerUpData.pickupSound != null && AudioManager.Instance != null)
                {
                    // A missing clip or AudioManager only skips the sound; the pickup is still
                    // consumed.
                    AudioManager.Instance.PlaySFX(powerUpData.pickupSound, powerUpData.pickupSoundVolume);
                }
                
                // Una vez recogido, este objeto ya no es necesario y se destruye.
                Destroy(gameObject);
            }
            else
            {
                // Without the manager the pickup is not destroyed, so it stays in the scene and
                // can fire again on a later contact.
                Debug.LogWarning($"El jugador no tiene un componente 'PlayerPowerUpManager'. No se puede aplicar el power-up '{powerUpData.name}'.");
            }
        }
    }
}
