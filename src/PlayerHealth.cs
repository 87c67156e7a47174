using UnityEngine;
using System.Collections;
using UnityEngine.InputSystem;
using System.Collections.Generic;

[RequireComponent(typeof(Collider2D))]
[RequireComponent(typeof(SpriteRenderer))]
[RequireComponent(typeof(PlayerCounterAttack))]
[RequireComponent(typeof(PlayerStats))] // Asegurarse de que PlayerStats esté presente
public class PlayerHealth : MonoBehaviour, IDamageable
{
    [Header("Death Effects")]
    [SerializeField] private GameObject deathEffectPrefab;
    [SerializeField] private GameObject deathAnimationPrefab;
    [SerializeField] private float deathSequenceDelay = 1.5f;

    [SerializeField] private float playerDeathShakeDuration = 0.5f;
    [SerializeField] private float playerDeathShakeMagnitude = 0.3f;

    [Header("Death Sound FX")]
    [Tooltip("Lista de sonidos de explosión para la muerte del jugador. Se elegirá uno al azar.")]
    [SerializeField] private List<AudioClip> deathExplosionSounds = new List<AudioClip>();
    [Tooltip("Volumen para los sonidos de explosión de la muerte del jugador.")]
    [SerializeField] [Range(0f, 1f)] private float deathExplosionVolume = 1f;
    
    [Header("Collision Behavior")]
    [Tooltip("El porcentaje de vida máxima al que se queda el jugador tras la primera colisión (ej: 0.1 para 10%).")]
    [SerializeField] [Range(0.01f, 0.5f)] private float collisionHealthPercentage = 0.1f;
    [Tooltip("Si la vida del jugador está por debajo de este porcentaje, la siguiente colisión es letal.")]
    [SerializeField] [Range(0.01f, 0.5f)] private float criticalHealthThresholdPercentage = 0.11f;
    [Header("Intangibility")]
    [SerializeField] private string intangibleLayerName = "PlayerIntangible";
    
    [Header("Visual Feedback")]
    [SerializeField] [Range(0f, 1f)] private float intangibleAlpha = 0.5f; // Transparency when intangible
    
    [Header("Health Bar UI")]
    [SerializeField] private HealthBar playerHealthBarInstance;
    
    [Header("Damage Blinking")]
    [Tooltip("Velocidad del parpadeo cuando el jugador recibe daño (parpadeos por segundo).")]
    [SerializeField] private float blinkSpeed = 10f; // Velocidad del parpadeo
    [Tooltip("Si es true, usa parpadeo rápido. Si es false, usa transparencia fija.")]
    [SerializeField] private bool useBlinkEffect = true; // Si usar parpadeo o transparencia fija

    [Header("Player Knockback Settings")]
    [Tooltip("Si es true, el jugador puede ser empujado por knockback.")]
    [SerializeField] private bool canBeKnockedBackByEnemies = true;
    [Tooltip("Distancia que el jugador es empujado hacia atrás visualmente.")]
    [SerializeField] private float visualKnockbackDistance = 0.5f;
    [Tooltip("Duración del desplazamiento visual del knockback.")]
    [SerializeField] private float visualKnockbackDuration = 0.15f;

    [Header("Damage Feedback")]
    [Tooltip("Duración del Camera Shake cuando el jugador recibe daño.")]
    [SerializeField] private float damageTakenShakeDuration = 0.1f;
    [Tooltip("Magnitud del Camera Shake cuando el jugador recibe daño.")]
    [SerializeField] private float damageTakenShakeMagnitude = 0.08f;

    public float DamageTakenShakeDuration => damageTakenShakeDuration;
    public float DamageTakenShakeMagnitude => damageTakenShakeMagnitude;

    public static event System.Action OnPlayerActuallyDestroyed;

    public UnityEngine.Events.UnityEvent OnPlayerDeath; // Event triggered when the player dies

    private float currentHealth;
    private bool isDead = false;
    private int originalLayer;
    private int intangibleLayer;
    private bool isIntangible = false;
    private bool isInvulnerable = false; // Tracks if player is invulnerable
    private SpriteRenderer spriteRenderer;
    private Collider2D playerCollider;
    private Color originalColor;
    private PlayerCounterAttack _playerCounterAttack;
    private PlayerStats playerStats; // Referencia directa a PlayerStats
    private Coroutine blinkCoroutine;
    private bool isBlinking = false;
    private PlayerPowerUpManager playerPowerUpManager; // Referencia al PowerUpManager
    private PlayerVisualAttachments visualAttachments;

    private Coroutine temporaryIntangibilityCoroutine;
    public bool IsDead => isDead;
    
    public float CurrentHealth => currentHealth;

    void Awake()
    {
        playerStats = GetComponent<PlayerStats>();
        playerPowerUpManager = GetComponent<PlayerPowerUpManager>(); // Obtener referencia al PowerUpManager
        visualAttachments = GetComponent<PlayerVisualAttachments>();
        currentHealth = playerStats.maxHealth; // Inicializar con la vida máxima de PlayerStats
        isDead = false;
        spriteRenderer = GetComponent<SpriteRenderer>(); 
        playerCollider = GetComponent<Collider2D>(); 
        originalColor = spriteRenderer.color;
        
        // Store the original layer and get intangible layer index
        originalLayer = gameObject.layer;
        intangibleLayer = LayerMask.NameToLayer(intangibleLayerName);
        
        if (intangibleLayer == -1)
        {
            Debug.LogError($"PlayerHealth: Layer '{intangibleLayerName}' not found! Please create it in Tags and Layers.");
        }
        
        _playerCounterAttack = GetComponent<PlayerCounterAttack>();
        if (_playerCounterAttack == null)
        {
            Debug.LogError("PlayerHealth: PlayerCounterAttack component not found on this GameObject!");
        }

        UpdateHealthBar(); // Ensure health bar is initialized at start
    }

    void UpdateHealthBar()
    {
        if (playerHealthBarInstance != null)
        {
            // El 'currentHealth' de PlayerHealth ya es el número entero
            playerHealthBarInstance.UpdateHealthBar(currentHealth, playerStats.maxHealth);
            playerHealthBarInstance.SetActive(true); // Ensure it's visible
        }
        else
        {
            if (gameObject.activeInHierarchy) // Only warn if the player is active
            {
                Debug.LogWarning("PlayerHealthBarInstance is not assigned in the Inspector for PlayerHealth. Player health will not be displayed.");
            }
        }
    }

    // Método para manejar cambios en la vida máxima (cuando se recoge un power-up)
    public void OnMaxHealthChanged(float amountIncreased)
    {
        // Health rises by the same amount as the max, so the missing health stays the same. For
        // example, 60/100 with +20 becomes 80/120.
        currentHealth += amountIncreased;
        currentHealth = Mathf.Min(currentHealth, playerStats.maxHealth);
        UpdateHealthBar();
    }

    // Recibe un Vector3 para la dirección del knockback y si el proyectil detiene momentum
    public void TakeDamage(float damageAmount, Vector3 hitPoint = default, Vector3 knockbackDirection = default, float knockbackForce = 0f, bool projectileHaltsMomentum = false, GameObject damageSource = null)
    {
        // Also blocks anything after death, so the death sequence can never start twice from
        // damage.
        if (isDead || isIntangible || isInvulnerable)
        {
            return;
        }

        // Verificar si tiene defensa Batter activa
        PlayerMineBatter playerMineBatter = GetComponent<PlayerMineBatter>();
        if (playerMineBatter != null && playerMineBatter.IsDeflectActive)
        {
            // Try to bate the damage source if it's batteable
            if (damageSource != null)
            {
                IBattable battable = damageSource.GetComponent<IBattable>();
                if (battable != null)
                {
                    playerMineBatter.BateMine(battable);
                }
            }
            
            return; // Block the damage but don't destroy the projectile
        }

        // Verificar si tiene escudo activo
        if (playerPowerUpManager != null && playerPowerUpManager.IsShieldActive)
        {
            playerPowerUpManager.TakeShieldDamage(damageAmount);
            return; // No aplicar daño a la salud
        }

        // Aplicar reducción de daño mediante PlayerStats
        float finalDamage = damageAmount;
        if (playerStats != null)
        {
            finalDamage = playerStats.ApplyDamageReduction(damageAmount);
        }

        // Health is not clamped at zero, so it can go negative before Die runs.
        currentHealth -= finalDamage; // Use final reduced damage

        // Notify PlayerStats about damage taken for extinguishable power-up
        if (playerStats != null)
        {
            playerStats.OnTakeDamage();
        }

        // Romper el combo cuando el jugador recibe daño
        if (ComboManager.Instance != null)
        {
            ComboManager.Instance.BreakCombo();
        }

        // Añadir Camera Shake cuando el jugador recibe daño (ej. por bola mala)
        if (damageTakenShakeMagnitude > 0f && damageTakenShakeDuration > 0f && CameraShake.Instance != null)
        {
            CameraShake.Instance.TriggerShake(damageTakenShakeDuration, damageTakenShakeMagnitude);
        }

        UpdateHealthBar(); // Update health bar after taking damage

        // Notify PlayerCounterAttack that the player was hit
        if (_playerCounterAttack != null)
        {
            _playerCounterAttack.NotifyPlayerHit();
        }

        // Apply visual knockback to player if can be knocked back
        if (canBeKnockedBackByEnemies && knockbackForce > 0)
        {
            PlayerMovement playerMovement = GetComponent<PlayerMovement>();
            if (playerMovement != null)
            {
                // Direccion proviene del KnockbackReceiver.
                playerMovement.ApplyVisualKnockback(knockbackDirection, visualKnockbackDistance, visualKnockbackDuration);
                Debug.Log($"Player visual knockback initiated. Direction: {knockbackDirection}");
            }
        }

        // Die runs after every other hit reaction, so a fatal hit still breaks the combo, shakes
        // the camera and notifies the counterattack.
        if (currentHealth <= 0)
        {
            Die();
        }
    }

    void Die()
    {
        // Collisions call Die directly, bypassing TakeDamage's guard, so this check stops the
        // death sequence from running twice.
        if (isDead) return;
        
        // The flag is set before the event fires, so listeners already see IsDead as true.
        isDead = true;
        Debug.Log("Player Died! Starting death sequence...");

        // Invoke any UnityEvents
        OnPlayerDeath?.Invoke();

        // Start the death sequence coroutine
        StartCoroutine(DeathSequenceCoroutine());
    }

    /// <summary>
    /// Coroutine that handles the complete death sequence with effects and delay
    /// </summary>
    private IEnumerator DeathSequenceCoroutine()
    {
        // 1. Hide the health bar immediately
        if (playerHealthBarInstance != null)
        {
            playerHealthBarInstance.SetActive(false);
        }
        
        // 2. Disable player input and clean up visual effects
        PlayerInput playerInput = GetComponent<PlayerInput>();
        PlayerMovement playerMovement = GetComponent<PlayerMovement>();
        PlayerShooting playerShooting = GetComponent<PlayerShooting>();
        PlayerCounterAttack playerCounterAttack = GetComponent<PlayerCounterAttack>();
        
        // Disable input
        if (playerInput != null)
        {
            playerInput.DeactivateInput();
        }
        
        // Clear ALL visual attachments and status effects using PlayerVisualAttachments system
        if (visualAttachments != null)
        {
            visualAttachments.ClearAllAttachments();
        }
        
        if (playerMovement != null)
        {
            playerMovement.StopEngineFlame();
            playerMovement.CleanUpDashEffects(); // Clean any remaining dash echoes as backup
        }
        
        // Clean up any remaining echo effects with PlayerAfterimage tag
        GameObject[] afterimages = GameObject.FindGameObjectsWithTag("PlayerAfterimage");
        foreach (GameObject afterimage in afterimages)
        {
            UnityEngine.Object.Destroy(afterimage);
        }
        
        if (playerShooting != null)
        {
            playerShooting.StopAndClearTracers();
            playerShooting.StopMachineGunSound(); // Stop machine gun audio
        }
        
        // 3. Add camera shake effect
        if (CameraShake.Instance != null)
        {
            CameraShake.Instance.TriggerShake(playerDeathShakeDuration, playerDeathShakeMagnitude);
        }
        
        // Play random death explosion sound
        if (AudioManager.Instance != null && deathExplosionSounds != null && deathExplosionSounds.Count > 0)
        {
            AudioManager.Instance.PlayRandomSFXAtPoint(deathExplosionSounds, transform.position, deathExplosionVolume);
        }
        
        // 4. Instantiate death effects
        if (deathEffectPrefab != null)
        {
            Instantiate(deathEffectPrefab, transform.position, Quaternion.identity);
        }
        
        if (deathAnimationPrefab != null)
        {
            Instantiate(deathAnimationPrefab, transform.position, Quaternion.identity);
        }
        
        // 5. Hide the player sprite and disable collider during death sequence
        if (spriteRenderer != null)
        {
            // The sprite and collider are turned off rather than destroying the object, so this
            // coroutine keeps running through the delay.
            spriteRenderer.enabled = false;
        }
        
        if (playerCollider != null)
        {
            playerCollider.enabled = false;
        }
        
        // 6. Hide wing visuals
        if (playerCounterAttack != null)
        {
            if (playerCounterAttack.playerRightWingVisual != null)
                playerCounterAttack.playerRightWingVisual.SetActive(false);
            if (playerCounterAttack.playerLeftWingVisual != null)
                playerCounterAttack.playerLeftWingVisual.SetActive(false);
            playerCounterAttack.enabled = false;
        }
        
        // 7. Disable movement and shooting
        if (playerMovement != null)
        {
            playerMovement.enabled = false;
        }
        
        if (playerShooting != null)
        {
            playerShooting.enabled = false;
        }
        
        // 8. Wait for effects to play out
        yield return new WaitForSeconds(deathSequenceDelay);
        
        // 9. Now actually destroy the player and let GameManager handle the rest
        if (GameManager.Instance != null)
        {
            GameManager.Instance.PlayerDied();
        }
        
        Destroy(gameObject);
    }

    public void Heal(float amountToHeal)
    {
        // Healing is capped at max health. A negative amount would lower health without ever
        // triggering death.
        if (isDead) return; // Can't heal if dead

        currentHealth += amountToHeal;
        currentHealth = Mathf.Min(currentHealth, playerStats.maxHealth); // Cap with PlayerStats maxHealth
        UpdateHealthBar(); // Update health bar after healing
        Debug.Log($"Player healed for {amountToHeal}. Current health: {currentHealth}");
    }

    /// <summary>
    /// Sets the player's invulnerability status directly.
    /// </summary>
    /// <param name="isInvulnerableStatus">True to make the player invulnerable, false otherwise.</param>
    public void SetInvulnerable(bool isInvulnerableStatus)
    {
        isInvulnerable = isInvulnerableStatus;
        Debug.Log($"Player invulnerability set to: {isInvulnerable}");
    }

    /// <summary>
    /// Activates a period of temporary intangibility with visual feedback.
    /// </summary>
    /// <param name="duration">The duration of the intangibility.</param>
    public void ActivateTemporaryIntangibility(float duration)
    {
        // Stop any existing intangibility timer to prevent conflicts
        if (temporaryIntangibilityCoroutine != null)
        {
            StopCoroutine(temporaryIntangibilityCoroutine);
        }
        temporaryIntangibilityCoroutine = StartCoroutine(TemporaryIntangibilityCoroutine(duration));
    }

    private IEnumerator TemporaryIntangibilityCoroutine(float duration)
    {
        SetIntangible(true);
        yield return new WaitForSeconds(duration);
        SetIntangible(false);
        temporaryIntangibilityCoroutine = null;
    }
    
    /// <summary>
    /// Sets the player's intangible status by changing layers and setting transparency
    /// </summary>
    /// <param name="intangible">True to make the player intangible, false otherwise.</param>
    public void SetIntangible(bool intangible)
    {
        // If the layer is missing, intangibility does nothing at all, and the collision grace
        // period gives no protection.
        if (intangibleLayer == -1)
        {
            return;
        }
        
        // Repeated calls with the same state are ignored, so blinking is not restarted and the
        // stored layer is not overwritten.
        if (intangible == isIntangible)
        {
            return;
        }
        
        if (intangible)
        {
            // Make player intangible
            gameObject.layer = intangibleLayer;
            isIntangible = true;
            
            // Start blinking effect
            if (useBlinkEffect)
            {
                StartBlinking();
            }
            else
            {
                // Fixed transparency
                Color intangibleColor = originalColor;
                intangibleColor.a = intangibleAlpha;
                spriteRenderer.color = intangibleColor;
            }
        }
        else
        {
            // Restore player to original state
            gameObject.layer = originalLayer;
            isIntangible = false;
            
            // Stop blinking and restore original color
            StopBlinking();
            spriteRenderer.color = originalColor;
        }
    }
    
    /// <summary>
    /// Starts the blinking effect for intangibility
    /// </summary>
    private void StartBlinking()
    {
        if (isBlinking)
        {
            return;
        }

        // Stop any existing blinking coroutine
        if (blinkCoroutine != null)
        {
            StopCoroutine(blinkCoroutine);
        }

        isBlinking = true;
        blinkCoroutine = StartCoroutine(BlinkCoroutine());
    }
    
    /// <summary>
    /// Stops the blinking effect
    /// </summary>
    private void StopBlinking()
    {
        if (!isBlinking)
        {
            return; // Not blinking, nothing to stop
        }
        
        isBlinking = false;
        
        if (blinkCoroutine != null)
        {
            StopCoroutine(blinkCoroutine);
            blinkCoroutine = null;
        }
    }
    
    /// <summary>
    /// Coroutine that handles the blinking effect
    /// </summary>
    private IEnumerator BlinkCoroutine()
    {
        // One full blink is an on phase plus an off phase. At 10 blinks per second each phase
        // lasts 0.05 seconds.
        float blinkInterval = 1f / (blinkSpeed * 2f); // Half the blink speed for on/off cycle
        
        while (isBlinking && isIntangible)
        {
            // Make player semi-transparent
            Color blinkColor = originalColor;
            blinkColor.a = intangibleAlpha;
            spriteRenderer.color = blinkColor;
            yield return new WaitForSeconds(blinkInterval);
            
            // Check if blinking should stop (StopBlinking was called)
            if (!isBlinking || !isIntangible)
            {
                break;
            }
            
            // Restore full visibility
            spriteRenderer.color = originalColor;
            yield return new WaitForSeconds(blinkInterval);
        }
        
        // Ensure proper visibility state when done
        if (!isIntangible)
        {
            spriteRenderer.color = originalColor;
        }
        
        // Clears the flag when the loop ends by itself, so a later StartBlinking is not refused.
        isBlinking = false;
        blinkCoroutine = null;
    }
    
    // Safety cleanup when player is destroyed
    void OnDestroy()
    {
        StopBlinking();
        
        // Disparar evento para notificar destrucción real
        OnPlayerActuallyDestroyed?.Invoke();
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // Check if colliding with an enemy and player is not intangible or dead

        if (isIntangible || isDead || isInvulnerable) return; // Also ignore if invulnerable

        // Buscar EnemyHealth en el objeto
        EnemyHealth enemy = other.GetComponent<EnemyHealth>();
        if (enemy != null)
        {
            Debug.Log($"Player collided with Enemy: {other.name}");

            // With 100 max health, 11 or less counts as critical. Since the threshold (0.11) is
            // above the post-collision level (0.10), a second collision during that state is
            // lethal.
            float healthThreshold = playerStats.maxHealth * criticalHealthThresholdPercentage;

            // Check if the player is already in critical health
            if (currentHealth <= healthThreshold)
            {
                // Player was already in critical state, this collision is lethal
                Debug.Log("Player was already in critical health. Collision is lethal.");
                Die();
            }
            else
            {
                // First collision: set health to a low value and activate temporary intangibility
                float damageNeeded = currentHealth - (playerStats.maxHealth * collisionHealthPercentage);
                if (damageNeeded > 0) // Only apply damage if health is actually decreasing
                {
                    TakeDamage(damageNeeded);
                }
                
                // Add temporary intangibility to prevent immediate consecutive death
                ActivateTemporaryIntangibility(1f); // 1 second of intangibility
            }

            // Invocar método Die() en el enemigo (que manejará su propia destrucción)
            enemy.SendMessage("Die", false, SendMessageOptions.DontRequireReceiver);
            return; 
        }

        // Boss collision
        BossHealth bossHealth = other.GetComponentInParent<BossHealth>();
        if (bossHealth != null)
        {
            Debug.Log($"Player collided with Boss: {other.name}");

            float healthThreshold = playerStats.maxHealth * criticalHealthThresholdPercentage;

            if (currentHealth <= healthThreshold)
            {
                Die();
            }
            else
            {
                float damageNeeded = currentHealth - (playerStats.maxHealth * collisionHealthPercentage);
                if (damageNeeded > 0)
                {
                    TakeDamage(damageNeeded);
                }
                ActivateTemporaryIntangibility(1f);
            }

            // Stun the boss after collision to prevent instant death cycles
            Stunnable stunnable = other.GetComponent<Stunnable>();
            if (stunnable != null)
            {
                stunnable.TriggerStun(1f);
            }
            return;
        }
    }
}
