/*
 * Manages the player's temporary power-ups, giving the shield its own lifecycle and running every
 * other type as a coroutine. ApplyPowerUp routes Shield data to ActivateShield and starts a
 * tracked coroutine for HealthRegen. ActivateReactiveShield and ActivateGoldenLevelUpShield build
 * their shield data at runtime and follow the same path as ActivateShield. All three set the
 * shared shield fields, spawn the shield and its HUD widget, and make the player invulnerable.
 * Hits arrive through TakeShieldDamage, and DeactivateShield is the single teardown point, whether
 * the shield breaks, its timer expires or a new shield replaces it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Gestiona los power-ups activos para el jugador, incluyendo sus efectos temporales.
/// </summary>
public class PlayerPowerUpManager : MonoBehaviour
{
    /// <summary>
    /// Scene and prefab references used by the shield; the shield methods check them for null
    /// before use, so leaving one empty only skips its effect or logs an error.
    /// </summary>
    [Header("Referencias a Prefabs y Efectos")]
    [Tooltip("El PREFAB del escudo que se instanciará sobre el jugador.")]
    [SerializeField] private GameObject shieldPrefab;
    [Tooltip("El PREFAB del efecto de explosión cuando el escudo se rompe.")]
    [SerializeField] private GameObject shieldExplosionVFX;
    [Tooltip("El PREFAB de la UI que muestra el estado del escudo.")]
    [SerializeField] private GameObject shieldStatusUIPrefab;
    [Tooltip("El Canvas principal del HUD donde se instanciará la UI del escudo.")]
    [SerializeField] private Canvas hudCanvas;
    [Tooltip("El objeto visual para la regeneración de salud (ej: un aura verde). Debe ser un hijo del jugador.")]
    [SerializeField] private GameObject healthRegenVisual;

    /// <summary>
    /// Feedback played on each hit in TakeShieldDamage, including the hit that breaks the shield.
    /// </summary>
    [Header("Shield Feedback")]
    [Tooltip("Efecto visual que se instancia en el escudo cada vez que recibe un golpe.")]
    [SerializeField] private GameObject shieldImpactVFX;
    [Tooltip("Sonido que se reproduce cuando el escudo es golpeado pero no se rompe.")]
    [SerializeField] private AudioClip shieldImpactSound;
    [Tooltip("Volumen para el sonido de impacto en el escudo.")]
    [SerializeField, Range(0f, 1f)] private float shieldImpactVolume = 0.7f;

    /// <summary>
    /// Audio copied into the runtime data built by ActivateGoldenLevelUpShield, so it plays only
    /// when that shield explodes.
    /// </summary>
    [Header("Golden Shield (Level Up)")]
    [Tooltip("Sonido específico para la explosión del escudo dorado de level up.")]
    [SerializeField] private AudioClip goldenShieldExplosionSound;
    [Tooltip("Volumen para el sonido de explosión del escudo dorado.")]
    [SerializeField, Range(0f, 1f)] private float goldenShieldExplosionVolume = 1.0f;
    
    /// <summary>
    /// If left empty, Awake looks for it on the same GameObject; the shield methods call
    /// SetInvulnerable on it without a null check.
    /// </summary>
    [Header("Referencias de Componentes")]
    [Tooltip("Referencia al script de salud del jugador para hacer al jugador invulnerable.")]
    [SerializeField] private PlayerHealth playerHealth;

    // Control de Coroutines activas por tipo de power-up (evitar acumulación de efectos)
    private Dictionary<PowerUpType, Coroutine> activePowerUpCoroutines = new Dictionary<PowerUpType, Coroutine>();

    // Variables para el estado del escudo
    private GameObject currentShieldInstance;
    /// <summary>
    /// The five shield fields below are set together when a shield is created and cleared together
    /// in DeactivateShield, except the timer, which DeactivateShield stops and clears on its own.
    /// </summary>
    private ShieldController currentShieldController;
    private PowerUpData currentShieldData;
    /// <summary>
    /// Current shield health, counted down from shieldMaxHealth by TakeShieldDamage; it stays a
    /// float and can go below zero on the breaking hit.
    /// </summary>
    private float currentShieldHealth;
    /// <summary>
    /// Handle of the running expiry timer, kept so DeactivateShield can stop it before the timer's
    /// own deactivation fires.
    /// </summary>
    private Coroutine shieldDurationCoroutine;
    private ShieldStatusUI currentShieldUI;

    /// <summary>
    /// Depends only on the instance reference, which is why DeactivateShield nulls that reference
    /// explicitly instead of relying on Destroy.
    /// </summary>
    public bool IsShieldActive => currentShieldInstance != null;

    void Awake()
    {
        // Falls back to a component on the same GameObject when the Inspector field is empty.
        if (playerHealth == null)
        {
            playerHealth = GetComponent<PlayerHealth>();
            if (playerHealth == null)
            {
                Debug.LogError("PlayerPowerUpManager no pudo encontrar el componente PlayerHealth.");
            }
        }

        // Asegúrate de que el visual de la regeneración esté desactivado al inicio
        if (healthRegenVisual != null)
        {
            // Starts hidden; HealthRegenCoroutine shows it while healing is running.
            healthRegenVisual.SetActive(false);
        }
    }

    void Update()
    {
        // The health bar is refreshed every frame. For example, 30 health left out of 50 max sends
        // 0.6 to the UI.
        if (IsShieldActive && currentShieldUI != null && currentShieldData != null)
        {
            float healthPercentage = currentShieldHealth / currentShieldData.shieldMaxHealth; 
            currentShieldUI.UpdateHealth(healthPercentage);
        }
    }

    /// <summary>
    /// Aplica el efecto de un power-up.
    /// </summary>
    public void ApplyPowerUp(PowerUpData powerUpData)
    {
        if (powerUpData == null) return;

        // Shields skip the coroutine registry; ActivateShield replaces any existing shield itself.
        if (powerUpData.powerUpType == PowerUpType.Shield)
        {
            ActivateShield(powerUpData);
            return; // La lógica del escudo es especial y no usa Coroutines genéricas
        }

        // Si ya hay un power-up activo de este tipo, detenlo antes de aplicar el nuevo
        if (activePowerUpCoroutines.ContainsKey(powerUpData.powerUpType) && activePowerUpCoroutines[powerUpData.powerUpType] != null)
        {
            // Stopping the old coroutine also skips its cleanup, so the regen visual stays on and
            // its registry entry is overwritten below.
            StopCoroutine(activePowerUpCoroutines[powerUpData.powerUpType]);
        }

        Coroutine newCoroutine = null;

        // Only HealthRegen starts a coroutine. Any other non-shield type leaves newCoroutine null
        // and is not registered.
        switch (powerUpData.powerUpType)
        {
            case PowerUpType.HealthRegen:
                newCoroutine = StartCoroutine(HealthRegenCoroutine(powerUpData.duration, powerUpData.value));
                break;
        }

        // Si se inició una nueva Coroutine (HealthRegen), la registramos
        if (newCoroutine != null)
        {
            activePowerUpCoroutines[powerUpData.powerUpType] = newCoroutine;
        }
    }
    
    /// <summary>
    /// Activa un escudo de combate.
    /// </summary>
    private void ActivateShield(PowerUpData shieldData)
    {
        if (shieldPrefab == null)
        {
            Debug.LogError("No se ha asignado el Prefab del escudo en el PlayerPowerUpManager.");
            return;
        }

        if (IsShieldActive)
        {
            // Replacing a shield tears the old one down quietly, with no explosion, before the
            // shared fields are overwritten.
            DeactivateShield(false);
        }

        currentShieldData = shieldData;
        currentShieldHealth = shieldData.shieldMaxHealth;
        // The shield is parented to the player so it follows their movement.
        currentShieldInstance = Instantiate(shieldPrefab, transform.position, transform.rotation, transform);
        
        currentShieldController = currentShieldInstance.GetComponent<ShieldController>();
        if (currentShieldController != null)
        {
            currentShieldController.Initialize(this, currentShieldHealth, shieldData.shieldStartColor, shieldData.shieldEndColor);
            // Invulnerability is granted only when a ShieldController exists; DeactivateShield
            // removes it again.
            playerHealth.SetInvulnerable(true);

            // Instanciación de la UI del escudo
            if (shieldStatusUIPrefab != null)
            {
                if (hudCanvas == null)
                {
                    // The shield still works without the widget; Update and the timer both check
                    // currentShieldUI for null.
                    Debug.LogError("PlayerPowerUpManager: No se ha asignado el 'HUD Canvas'. No se puede instanciar la UI del escudo.", this);
                    // Continúa sin UI
                }
                else
                {
                    GameObject uiInstance = Instantiate(shieldStatusUIPrefab);
                    // Passing false keeps the prefab's own layout relative to the canvas, instead
                    // of preserving its world position.
                    uiInstance.transform.SetParent(hudCanvas.transform, false); // Lo encastramos en el HUD
                    currentShieldUI = uiInstance.GetComponent<ShieldStatusUI>();
                }
            }

            Debug.Log($"Escudo ACTIVADO! Salud: {currentShieldHealth}, Duración: {shieldData.duration}s");

            // A duration of zero or less starts no timer, so the shield lasts until its health
            // runs out.
            if (shieldData.duration > 0)
            {
                shieldDurationCoroutine = StartCoroutine(ShieldDurationCoroutine(shieldData.duration));
            }
        }
        else
        {
            // currentShieldInstance is not nulled here.
            Debug.LogError("El Prefab del escudo no tiene el script ShieldController. Destruyendo instancia.");
            Destroy(currentShieldInstance);
        }
    }

    /// <summary>
    /// Llamado por el ShieldController para aplicar daño a la barra del escudo.
    /// </summary>
    public void TakeShieldDamage(float amount)
    {
        // Ignores hits that arrive after teardown, when the instance reference has already been
        // cleared.
        if (!IsShieldActive) return;

        currentShieldHealth -= amount;
        Debug.Log($"Escudo recibió {amount} de daño. Salud restante: {currentShieldHealth}");

        // --- Reacción al Impacto ---
        if (shieldImpactSound != null && AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySFX(shieldImpactSound, shieldImpactVolume);
        }

        if (shieldImpactVFX != null)
        {
            // The impact effect is spawned at the player's position, not parented, so it does not
            // follow the player.
            Instantiate(shieldImpactVFX, transform.position, Quaternion.identity);
        }

        if (CameraShake.Instance != null && playerHealth != null)
        {
            // Reuses the shake settings PlayerHealth uses for normal damage, so shield hits feel
            // the same.
            CameraShake.Instance.TriggerShake(playerHealth.DamageTakenShakeDuration, playerHealth.DamageTakenShakeMagnitude);
        }
        // -------------------------

        if (currentShieldHealth <= 0)
        {
            // At zero or below, the shield explodes instead of updating visuals. For example, 10
            // damage against 8 remaining health gives -2, which triggers the explosion.
            TriggerShieldExplosion();
        }
        else
        {
            currentShieldController.UpdateShieldVisuals(currentShieldHealth);
        }
    }

    /// <summary>
    /// Se llama cuando la salud del escudo llega a cero.
    /// </summary>
    private void TriggerShieldExplosion()
    {
        DeactivateShield(true);
    }

    /// <summary>
    /// Desactiva el escudo, opcionalmente con una explosión.
    /// </summary>
    private void DeactivateShield(bool explode)
    {
        if (!IsShieldActive) return;

        // The timer is stopped first so it cannot call DeactivateShield a second time after this
        // teardown.
        if (shieldDurationCoroutine != null)
        {
            StopCoroutine(shieldDurationCoroutine);
            shieldDurationCoroutine = null;
        }

        // The explosion reads currentShieldData, so it must run before that field is cleared
        // below.
        if (explode)
        {
            Debug.Log("Escudo DESTRUIDO! Activando explosión.");

            // SFX de Explosión
            if (currentShieldData != null && currentShieldData.explosionSound != null && AudioManager.Instance != null)
            {
                AudioManager.Instance.PlaySFXAtPoint(currentShieldData.explosionSound, transform.position, currentShieldData.explosionSoundVolume);
            }
            
            if (shieldExplosionVFX != null)
            {
                Instantiate(shieldExplosionVFX, transform.position, Quaternion.identity);
            }

            // Everything within explosionRadius is checked. Enemies take explosionDamage through
            // IDamageable, enemy projectiles are destroyed, and other colliders are ignored.
            Collider2D[] hitObjects = Physics2D.OverlapCircleAll(transform.position, currentShieldData.explosionRadius);
            foreach (var collider in hitObjects)
            {
                if (collider.CompareTag("Enemy"))
                {
                    collider.GetComponent<IDamageable>()?.TakeDamage(currentShieldData.explosionDamage);
                }
                else if (collider.CompareTag("EnemyProjectile"))
                {
                    Destroy(collider.gameObject);
                }
            }
        }
        else
        {
            Debug.Log("Escudo desactivado sin explosión.");
        }

        // Destroy takes effect later in the frame, so the references are nulled right away to make
        // IsShieldActive false immediately.
        Destroy(currentShieldInstance);
        if (currentShieldUI != null)
        {
            Destroy(currentShieldUI.gameObject);
        }

        currentShieldInstance = null;
        currentShieldController = null;
        currentShieldData = null;
        currentShieldUI = null;

        // Invulnerability is removed last, after every shield object has been released.
        playerHealth.SetInvulnerable(false);
    }

    /// <summary>
    /// Temporizador para desactivar el escudo.
    /// </summary>
    private System.Collections.IEnumerator ShieldDurationCoroutine(float duration)
    {
        // The timer counts down by each frame's deltaTime and reports the remaining fraction. For
        // example, with duration 8, after 2 seconds the UI receives 0.75.
        float remainingTime = duration;
        // With a duration of zero or less, the loop never runs and the shield explodes as soon as
        // the coroutine starts.
        while (remainingTime > 0)
        {
            if (currentShieldUI != null)
            {
                currentShieldUI.UpdateTimer(remainingTime / duration);
            }
            remainingTime -= Time.deltaTime;
            yield return null;
        }
        
        Debug.Log("El tiempo del escudo ha expirado.");
        // Expiry uses the same path as breaking: the explosion, area damage and teardown all
        // happen.
        DeactivateShield(true); // El escudo explota al expirar.
    }

    /// <summary>
    /// Coroutine para la regeneración de salud.
    /// </summary>
    private System.Collections.IEnumerator HealthRegenCoroutine(float duration, float totalAmountToHeal)
    {
        Debug.Log($"Regeneración de Salud ACTIVADA! Total a curar: {totalAmountToHeal} durante {duration}s.");
            
        if (healthRegenVisual != null)
        {
            healthRegenVisual.SetActive(true);
        }

        float amountHealed = 0f;
        // Healing is spread evenly over time. For example, 40 health over 4 seconds is 10 per
        // second, about 0.17 per frame at 60 frames per second.
        float healPerSecond = totalAmountToHeal / duration;

        // The loop ends on the frame when the running total reaches the target, so the last frame
        // can heal slightly more than totalAmountToHeal.
        while (amountHealed < totalAmountToHeal)
        {
            float healThisFrame = healPerSecond * Time.deltaTime;
            playerHealth.Heal(healThisFrame);
            amountHealed += healThisFrame;
            yield return null;
        }
            
        Debug.Log("Regeneración de Salud TERMINADA.");

        if (healthRegenVisual != null)
        {
            healthRegenVisual.SetActive(false);
        }
            
        // The registry entry is cleared so a later ApplyPowerUp does not try to stop a finished
        // coroutine.
        activePowerUpCoroutines[PowerUpType.HealthRegen] = null;
    }
    
    /// <summary>
    /// Gizmo de depuración para visualizar el radio de explosión del escudo.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        // Gizmos are drawn only in the editor, and only while a shield with data is active.
        if (IsShieldActive && currentShieldData != null)
        {
            // Semi-transparent red.
            Gizmos.color = new Color(1, 0, 0, 0.5f);
            Gizmos.DrawWireSphere(transform.position, currentShieldData.explosionRadius);
        }
    }

    /// <summary>
    /// Activa el escudo reactivo que explota cuando recibe daño.
    /// </summary>
    public void ActivateReactiveShield(float duration = 3f, float shieldHealth = 50f)
    {
        if (shieldPrefab == null)
        {
            Debug.LogError("No se ha asignado el Prefab del escudo en el PlayerPowerUpManager.");
            return;
        }

        if (IsShieldActive)
        {
            DeactivateShield(false);
        }

        // The data object exists only at runtime. DeactivateShield reads the explosion values from
        // it.
        PowerUpData tempShieldData = ScriptableObject.CreateInstance<PowerUpData>();
        tempShieldData.powerUpType = PowerUpType.Shield;
        tempShieldData.duration = duration;
        tempShieldData.shieldMaxHealth = shieldHealth;
        tempShieldData.explosionDamage = 100f;
        tempShieldData.explosionRadius = 3f;
        tempShieldData.shieldStartColor = new Color(0.2f, 0.8f, 1f, 1f);
        tempShieldData.shieldEndColor = new Color(0f, 0.5f, 1f, 1f);
        // Without a sound, DeactivateShield's explosion skips audio but still deals damage and
        // spawns the effect.
        tempShieldData.explosionSound = null; 
        tempShieldData.explosionSoundVolume = 0.8f;
        
        currentShieldData = tempShieldData;
        currentShieldHealth = tempShieldData.shieldMaxHealth;
        currentShieldInstance = Instantiate(shieldPrefab, transform.position, transform.rotation, transform);
        currentShieldController = currentShieldInstance.GetComponent<ShieldController>();
        
        if (currentShieldController != null)
        {
            currentShieldController.Initialize(this, currentShieldHealth, tempShieldData.shieldStartColor, tempShieldData.shieldEndColor);
            playerHealth.SetInvulnerable(true);

            // Unlike ActivateShield, a missing canvas here skips the widget without logging an
            // error.
            if (shieldStatusUIPrefab != null && hudCanvas != null)
            {
                GameObject uiInstance = Instantiate(shieldStatusUIPrefab);
                uiInstance.transform.SetParent(hudCanvas.transform, false);
                currentShieldUI = uiInstance.GetComponent<ShieldStatusUI>();
            }

            Debug.Log($"<color=cyan>¡ESCUDO REACTIVO ACTIVADO! Duración: {duration}s, Vida: {shieldHealth}</color>");
            // The timer always starts here, without ActivateShield's duration > 0 check.
            shieldDurationCoroutine = StartCoroutine(ShieldDurationCoroutine(duration));
        }
        else
        {
            Debug.LogError("El Prefab del escudo no tiene el script ShieldController.");
            Destroy(currentShieldInstance);
        }
    }

    /// <summary>
    /// Activa el escudo dorado especial del level up con explosión al finalizar.
    /// </summary>
    public void ActivateGoldenLevelUpShield(float duration = 8f, float explosionDamage = 500f, float explosionRadius = 7f)
    {
        if (shieldPrefab == null)
        {
            Debug.LogError("No se ha asignado el Prefab del escudo en el PlayerPowerUpManager.");
            return;
        }

        if (IsShieldActive)
        {
            DeactivateShield(false);
        }

        PowerUpData tempShieldData = ScriptableObject.CreateInstance<PowerUpData>();
        tempShieldData.powerUpType = PowerUpType.Shield;
        tempShieldData.duration = duration;
        // The 9999 health means damage rarely breaks this shield, so it usually ends on the timer
        // and explodes then.
        tempShieldData.shieldMaxHealth = 9999f;
        tempShieldData.explosionDamage = explosionDamage;
        tempShieldData.explosionRadius = explosionRadius;
        tempShieldData.shieldStartColor = new Color(1f, 0.84f, 0f, 1f);
        tempShieldData.shieldEndColor = new Color(1f, 0.65f, 0f, 1f);
        // The golden sound and volume are copied into the data so the shared explosion code in
        // DeactivateShield plays them.
        tempShieldData.explosionSound = goldenShieldExplosionSound;
        tempShieldData.explosionSoundVolume = goldenShieldExplosionVolume;
        
        currentShieldData = tempShieldData;
        currentShieldHealth = tempShieldData.shieldMaxHealth;
        currentShieldInstance = Instantiate(shieldPrefab, transform.position, transform.rotation, transform);
        currentShieldController = currentShieldInstance.GetComponent<ShieldController>();
        
        if (currentShieldController != null)
        {
            currentShieldController.Initialize(this, currentShieldHealth, tempShieldData.shieldStartColor, tempShieldData.shieldEndColor);
            playerHealth.SetInvulnerable(true);
            
            if (shieldStatusUIPrefab != null && hudCanvas != null)
            {
                GameObject uiInstance = Instantiate(shieldStatusUIPrefab);
                uiInstance.transform.SetParent(hudCanvas.transform, false); 
                currentShieldUI = uiInstance.GetComponent<ShieldStatusUI>();
            }
            
            Debug.Log($"<color=gold>¡ESCUDO DORADO ACTIVADO! Duración: {duration}s, Explosión: {explosionDamage} daño en {explosionRadius}m radio</color>");
            
            // This only logs whether a sound is set; the shield behaves the same either way apart
            // from the explosion audio.
            if (goldenShieldExplosionSound != null)
            {
                Debug.Log($"<color=gold>Sonido específico del escudo dorado configurado: {goldenShieldExplosionSound.name}</color>");
            }
            else
            {
                Debug.LogWarning("No se ha asignado un sonido específico para la explosión del escudo dorado. Revisa el campo 'Golden Shield Explosion Sound' en el Inspector.");
            }
            
            // As with the reactive shield, the timer always starts and the shield explodes when it
            // expires.
            shieldDurationCoroutine = StartCoroutine(ShieldDurationCoroutine(duration));
        }
        else
        {
            Debug.LogError("El Prefab del escudo no tiene el script ShieldController.");
            Destroy(currentShieldInstance);
        }
    }
}
