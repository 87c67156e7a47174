using UnityEngine;
using System;
using System.Text;

/// <summary>
/// Manages a boss's unique health, score, phases, and potential phase triggers.
/// Supports knockback and other boss-specific traits.
/// </summary>
[RequireComponent(typeof(Collider2D))]
[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(BossController))]
[RequireComponent(typeof(BossMovement))]
public class BossHealth : MonoBehaviour, IDamageable
{
    [Header("Data")]
    [Tooltip("La 'ficha técnica' del Jefe, usada para calcular sus estadísticas dinámicamente.")]
    [SerializeField] private EnemyData bossData;
    [Header("Health & Score")]
    [SerializeField] private float maxHealth = 100f;
    [SerializeField] private int scoreValue = 500;
    [SerializeField] private int xpValue = 1000;
    [SerializeField] private int currencyDropAmount = 100;
    [Header("Death Effects")]
    [SerializeField] private GameObject deathEffectPrefab;
    [SerializeField] private GameObject cutPrefab; // Prefab para el efecto de corte
    [SerializeField] private float bossDeathShakeDuration = 1.0f;
    [SerializeField] private float bossDeathShakeMagnitude = 0.5f;
    [Tooltip("Volumen para el sonido de explosión del jefe.")]
    [SerializeField] [Range(0f, 1f)] private float bossExplosionVolume = 1.0f;
    [SerializeField] private AudioClip bossExplosionSound;
    [Header("Health Bar Settings")]
    [SerializeField] private GameObject healthBarPrefab;
    [SerializeField] private Vector3 healthBarOffset = new Vector3(0f, 3f, 0f);
    [Header("Boss Phases")]
    [SerializeField, Range(0.01f, 1f)] private float phase2HealthPercentage = 0.75f;
    [SerializeField, Range(0.01f, 1f)] private float phase3HealthPercentage = 0.4f;

    [Header("Knockback Settings")]
    [Tooltip("Si es true, este jefe puede ser empujado por knockback.")]
    [SerializeField] private bool canBeKnockedBack = true;
    [Tooltip("Multiplicador para la fuerza de knockback recibida. Útil para jefes pesados/ligeros.")]
    [SerializeField] private float knockbackResistanceFactor = 2f; // Example: Boss is 2x harder to knock back

    [Header("Damage Feedback")]
    [Tooltip("Duración del Camera Shake cuando el jefe recibe daño.")]
    [SerializeField] private float damageTakenShakeDuration = 0.12f;
    [Tooltip("Magnitud del Camera Shake cuando el jefe recibe daño.")]
    [SerializeField] private float damageTakenShakeMagnitude = 0.10f;

    [Header("Damage Number Color")]
    [Tooltip("El color con el que se mostrarán los números de daño para el jefe.")]
    [SerializeField] private Color damageNumberColor = Color.yellow;

    [Header("Deflection Settings")]
    [Tooltip("Tag del proyectil del jugador que puede ser deflectado.")]
    [SerializeField] private string playerProjectileTagToDeflect = "PlayerPlasma";
    [Tooltip("Velocidad del proyectil deflectado.")]
    [SerializeField] private float deflectedProjectileSpeed = 25f;
    [Tooltip("Daño del proyectil deflectado.")]
    [SerializeField] private float deflectedProjectileDamage = 20f;
    [Tooltip("Cooldown en segundos para la habilidad de deflexión.")]
    [SerializeField] private float deflectionCooldown = 0.5f;
    [Tooltip("Duración de la animación/efecto visual de giro al deflectar.")]
    [SerializeField] private float deflectSpinDuration = 0.2f;

    [Tooltip("Lista de posibles power-ups que este jefe puede soltar. A menudo soltará uno garantizado.")]
    [SerializeField] private System.Collections.Generic.List<PowerUpData> potentialDrops = new System.Collections.Generic.List<PowerUpData>();
    [Tooltip("Probabilidad (de 0.0 a 1.0) de que este jefe suelte un power-up al morir.")]
    [SerializeField, Range(0f, 1f)] private float dropChance = 1.0f;

    [Tooltip("Efecto visual al deflectar.")]
    [SerializeField] private GameObject deflectVFXPrefab;
    [Tooltip("Sonido al deflectar.")]
    [SerializeField] private AudioClip deflectSFX;
    [Tooltip("Punto de origen opcional para el proyectil deflectado. Si es null, usa la posición del jefe.")]
    [SerializeField] private Transform deflectFirePoint;
    [Tooltip("Prefab del proyectil que el jefe dispara de vuelta.")]
    [SerializeField] private GameObject deflectedProjectilePrefab;
    
    [Header("Drops")]
    [Tooltip("El prefab del objeto de moneda que suelta este jefe.")]
    [SerializeField] private GameObject currencyPickupPrefab;

    private float currentHealth;
    private bool isDead = false;
    private HealthBar _healthBarInstance;
    private Rigidbody2D rb;
    private bool _isInvulnerable = false;
    private bool isInitialized = false;
    private BossController _bossController;
    private BossMovement _bossMovement;
    private int currentPhase = 1;

    private float _lastDeflectionTime; // For deflection cooldown

    public static event Action<GameObject> OnBossDefeated;
    public event Action<int> OnPhaseChanged; 
    public int CurrentPhase => currentPhase;

    public float CurrentHealth => currentHealth;

    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            Debug.LogError($"BossHealth on {gameObject.name} requires a Rigidbody2D for knockback, but it was not found!");
            // Automatically disable knockback if no RB, as it won't work
            canBeKnockedBack = false;
        }
        // A kinematic body ignores AddForce, so knockback would do nothing while the flag is still
        // true.
        if (rb != null && rb.isKinematic && canBeKnockedBack)
        {
            // If canBeKnockedBack is true, RB should ideally be non-kinematic.
            // This is a log, not an error, as designer might have intentional settings. But it's a warning.
            Debug.LogWarning($"BossHealth on {gameObject.name}: Rigidbody2D is Kinematic but canBeKnockedBack is true. Knockback might not work as expected unless Rigidbody is non-Kinematic.");
        }
        _bossController = GetComponent<BossController>();
        _bossMovement = GetComponent<BossMovement>();
    }

    void Start()
    {
        // Ensure initialized if not done so externally
        if (!isInitialized)
        {
            // Bosses spawned without an external Initialize call get difficulty 0, meaning the
            // base health from EnemyData.
            Initialize(0);
        }

        // Start runs once per object, and the null check also skips instantiating if a bar already
        // exists.
        if (healthBarPrefab != null && _healthBarInstance == null) // Instantiate only once
        {
            GameObject healthBarGO = Instantiate(healthBarPrefab);
            _healthBarInstance = healthBarGO.GetComponent<HealthBar>();
            if (_healthBarInstance != null)
            {
                _healthBarInstance.UpdateHealthBar(currentHealth, maxHealth);
                _healthBarInstance.SetActive(true);
            }
            else
            {
                Debug.LogError($"HealthBar component not found on the instantiated healthBarPrefab for {gameObject.name}. Boss health bar will not function.");
                Destroy(healthBarGO); // Clean up if invalid
            }
        }
    }

    /// <summary>
    /// Inicializa los atributos del jefe usando la información de EnemyData y el nivel de dificultad.
    /// </summary>
    /// <param name="difficultyLevel">El índice del spawn actual (0, 1, 2...) para escalar estadísticas.</param>
    public void Initialize(int difficultyLevel)
    {
        if (bossData == null)
        {
            Debug.LogWarning($"Jefe '{gameObject.name}' no tiene EnemyData (BossData) asignado. Usando valores por defecto.", this);
            // Without EnemyData the Inspector maxHealth and xpValue stay as they are; only health
            // is refilled.
            this.currentHealth = this.maxHealth; // Usa los valores que pongas en el Inspector
        }
        else
        {
            // Calcular estadísticas a partir del ScriptableObject
            this.maxHealth = bossData.baseMaxHealth * (1 + (difficultyLevel * 0.25f)); // +25% de vida por cada escalón de dificultad
            this.xpValue = bossData.experienceValue;
            
            // Establecer salud actual
            this.currentHealth = this.maxHealth;
            
            Debug.Log($"<color=magenta>JEFE '{bossData.enemyName}' inicializado en Nivel de Dificultad {difficultyLevel}. Salud: {this.maxHealth}</color>", this);
        }

        // Resetting state lets Initialize reuse the same boss after a previous fight; the phase
        // event fires so listeners start at phase 1.
        this.isDead = false;
        this.currentPhase = 1;
        this.isInitialized = true;

        if (_healthBarInstance != null)
        {
            _healthBarInstance.UpdateHealthBar(currentHealth, maxHealth);
        }
        OnPhaseChanged?.Invoke(currentPhase);
    }
    
    private void LateUpdate()
    {
        // Update health bar position if it's in world space and not parented
        // This ensures it follows the boss without the boss's essential logic being in a UI script.
        if (_healthBarInstance != null && _healthBarInstance.gameObject.activeSelf)
        {
            Canvas canvas = _healthBarInstance.GetComponentInParent<Canvas>();
            // Only a world-space bar without a parent is moved by hand; a parented or screen-space
            // bar is left to its own layout.
            if (canvas != null && canvas.renderMode == RenderMode.WorldSpace && _healthBarInstance.transform.parent == null)
            {
                _healthBarInstance.transform.position = transform.position + healthBarOffset;
            }
        }
    }

    public void SetInvulnerable(bool isInvulnerable)
    {
        _isInvulnerable = isInvulnerable;
    }

    // IDamageable Implementation with Knockback
    public void TakeDamage(float damageAmount, Vector3 hitPoint = default, Vector3 knockbackDirection = default, float knockbackForce = 0f, bool projectileHaltsMomentum = false, GameObject damageSource = null)
    {
        // Dead, already at zero, or invulnerable bosses ignore the hit entirely: no damage number,
        // shake, knockback or phase check.
        if (isDead || currentHealth <= 0 || _isInvulnerable)
        {
            return;
        }

        // Mostrar número de daño en el punto de impacto, usando el color configurado
        if (DamageNumberManager.Instance != null)
        {
            // The number shows the raw damage rounded, not the health actually removed, so a 30
            // hit on a boss with 10 left still shows 30.
            DamageNumberManager.Instance.ShowDamageNumber(hitPoint, Mathf.RoundToInt(damageAmount), damageNumberColor);
        }

        // Health is clamped at zero so the health bar and phase percentage never go negative;
        // death is decided from the clamped value below.
        currentHealth -= damageAmount;
        currentHealth = Mathf.Max(currentHealth, 0); // Ensure health doesn't go below zero

        if (damageTakenShakeMagnitude > 0 && damageTakenShakeDuration > 0 && CameraShake.Instance != null)
        {
            CameraShake.Instance.TriggerShake(damageTakenShakeDuration, damageTakenShakeMagnitude);
        }

        if (_healthBarInstance != null)
        {
            _healthBarInstance.UpdateHealthBar(currentHealth, maxHealth);
        }

        // Knockback Logic
        if (canBeKnockedBack && knockbackForce > 0 && rb != null && !rb.isKinematic)
        {
            // Aplica directamente la fuerza de knockback, respetando la dirección recibida.
            // Se usa knockbackResistanceFactor para reducir el empuje si el jefe es más pesado.
            float effectiveKnockbackForce = knockbackForce / Mathf.Max(0.01f, knockbackResistanceFactor);

            // The direction is used as passed, not normalized, so its length also scales the
            // impulse; a default (zero) direction applies no push.
            rb.AddForce(knockbackDirection * effectiveKnockbackForce, ForceMode2D.Impulse);
        }

        // Phases are checked before Die so a killing blow still raises the phase event, since Die
        // sets isDead and the check returns early after that.
        CheckAndTriggerPhaseChange(); // Check for phase changes after damage

        if (currentHealth <= 0)
        {
            Die();
        }
    }
    
    private void CheckAndTriggerPhaseChange()
    {
        if (isDead) return;

        int nextPhase = currentPhase;
        // With health 30 of 100 this is 0.3, which is at or below both the 0.75 and 0.4 defaults,
        // so phase 3 is reached in one step.
        float healthPercentage = currentHealth / maxHealth;

        // Phases only move forward: nothing here lowers currentPhase, so healing back above a
        // threshold does not revert the phase.
        if (currentPhase == 1 && healthPercentage <= phase2HealthPercentage)
        {
            nextPhase = 2;
        }

        // Checking phase 3 separately lets one large hit go from phase 1 straight to 3; only one
        // OnPhaseChanged fires, with 3, and phase 2 is skipped.
        if (currentPhase <= 2 && healthPercentage <= phase3HealthPercentage) // Note: `currentPhase <= 2` to allow jumping from P1 to P3 if damage is high
        {
            nextPhase = 3;
        }

        if (nextPhase != currentPhase)
        {
            currentPhase = nextPhase;
            Debug.Log($"{gameObject.name} entered Phase {currentPhase}!");
            OnPhaseChanged?.Invoke(currentPhase);
        }
    }

    private void Die()
    {
        // Guard so a second call in the same frame cannot grant rewards or fire OnBossDefeated
        // twice.
        if (isDead) return;
        isDead = true;

        Debug.Log($"{gameObject.name} has been defeated!");

        // 1. Dar recompensas primero (score, xp, power-ups)
        GrantRewards();

        // Drop de power-ups - SE LLAMA DESPUÉS DE CALCULAR RECOMPENSAS
        HandlePowerUpDrop();

        // 2. Destruir la barra de vida INMEDIATAMENTE
        if (_healthBarInstance != null)
        {
            // Destruir el GameObject completo de la barra de vida
            Destroy(_healthBarInstance.gameObject);
        }

        // Sonido de explosión del jefe
        if (bossExplosionSound != null && AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySFXAtPoint(bossExplosionSound, transform.position, bossExplosionVolume);
        }

        // 3. Instanciar efecto de muerte/corte si existe
        if (cutPrefab != null)
        {
            Instantiate(cutPrefab, transform.position, transform.rotation);
        }
        else if (deathEffectPrefab != null)
        {
            Instantiate(deathEffectPrefab, transform.position, Quaternion.identity);
        }

        // 4. Disparar evento OnBossDefeated y destruir el objeto del jefe
        if (CameraShake.Instance != null)
        {
            CameraShake.Instance.TriggerShake(bossDeathShakeDuration, bossDeathShakeMagnitude);
        }

        OnBossDefeated?.Invoke(gameObject);
        // Destruction is delayed 0.1 s so OnBossDefeated listeners can still read this GameObject
        // this frame.
        Destroy(gameObject, 0.1f); // Small delay for effects or other listeners
    }

    private void GrantRewards()
    {
        // Score: siempre del GameManager
        if (GameManager.Instance != null)
        {
            GameManager.Instance.AddScore(scoreValue);
        }
        
        // Currency con modo dual legacy/nuevo
        if (EnemyRewardSystem.Instance != null)
        {
            // === MODO NUEVO ===
            string rewardCategory = GetRewardCategory();
            EnemyRewardSystem.Instance.GiveReward(rewardCategory, transform.position);
        }
        else
        {
            // === MODO LEGACY (fallback) ===
            GrantOldCurrencyRewards();
        }
        
        // Experiencia: siempre fija
        PlayerProgression playerProgression = FindObjectOfType<PlayerProgression>();
        if (playerProgression != null)
        {
            playerProgression.AddXP(xpValue);
        }
    }

    private string GetRewardCategory()
    {
        // 1. Usar EnemyIdentifier si está presente
        EnemyIdentifier identifier = GetComponent<EnemyIdentifier>();
        if (identifier != null)
        {
            return identifier.GetRewardCategory();
        }

        // 2. Usar BossData si está presente
        if (bossData != null)
        {
            return bossData.GetRewardCategory();
        }

        // 3. Intentar determinar basado en tag (Unity's default "Untagged" says nothing either)
        string tag = gameObject.tag.ToLower();
        if (tag != "enemy" && tag != "untagged")
        {
            return tag; // Si tiene tag específico, usarlo
        }

        // 4. Intentar determinar basado en nombre
        return GetRewardCategoryFromName();
    }
    private string GetRewardCategoryFromName()
    {
        string name = gameObject.name.ToLower();
        
        // Order matters: "miniboss" contains "boss", so it is checked first, or a name like
        // "MiniBoss" would return "boss".
        if (name.Contains("miniboss")) return "miniboss";
        if (name.Contains("boss")) return "boss";
        if (name.Contains("jefe")) return "boss";
        if (name.Contains("elite")) return "elite";

        // Jefes son típicamente "boss" por defecto
        return "boss";
    }

    /// <summary>
    /// MÉTODO LEGACY: Mantiene compatibilidad con el sistema anterior
    /// </summary>
    private void GrantOldCurrencyRewards()
    {
        if (currencyPickupPrefab != null && currencyDropAmount > 0)
        {
            float comboMultiplier = 1f;
            if (ComboManager.Instance != null)
            {
                comboMultiplier = ComboManager.Instance.CurrentComboMultiplier;
            }
            // Rounded up so any positive multiplier leaves at least one coin; 100 at a 1.25 combo
            // gives 125, and 100 at 1.001 gives 101.
            int finalCurrencyDrop = Mathf.CeilToInt(currencyDropAmount * comboMultiplier);
            
            GameObject currencyObj = Instantiate(currencyPickupPrefab, transform.position, Quaternion.identity);
            CurrencyPickup cp = currencyObj.GetComponent<CurrencyPickup>();
            if (cp != null)
            {
                cp.SetAmount(finalCurrencyDrop);
            }
        }
    }

    private void HandlePowerUpDrop()
    {
        // An empty list or zero chance drops nothing; a chance of 1 always passes since
        // Random.value never exceeds 1.
        if (potentialDrops.Count == 0 || dropChance <= 0) return;

        if (UnityEngine.Random.value <= dropChance)
        {
            // The int overload of Random.Range excludes the upper bound, so the index is always
            // valid for the list.
            int index = UnityEngine.Random.Range(0, potentialDrops.Count);
            PowerUpData powerUpToDrop = potentialDrops[index];

            if (powerUpToDrop != null && powerUpToDrop.pickupPrefab != null)
            {
                Instantiate(powerUpToDrop.pickupPrefab, transform.position, Quaternion.identity);
                Debug.Log($"Jefe {gameObject.name} ha soltado el power-up: {powerUpToDrop.name}");
            }
        }
    }

    /// <summary>
    /// Attempts to deflect a projectile passed to it.
    /// </summary>
    /// <param name="projectileToDeflect">The projectile GameObject to deflect.</param>
    /// <returns>True if the projectile was deflected, false otherwise.</returns>
    public bool TryDeflectProjectile(GameObject projectileToDeflect)
    {
        // Invulnerable or dead bosses never deflect, matching TakeDamage so shots are not
        // reflected during invulnerable windows.
        if (projectileToDeflect == null || isDead || _isInvulnerable) return false;

        // Verificar si es un proyectil del jugador que se puede deflectar
        if (projectileToDeflect.CompareTag(playerProjectileTagToDeflect)) 
        {
            // Verificar si el jefe está en un estado donde puede deflectar
            bool canDeflectNow = _bossController != null ? _bossController.CanCurrentlyDeflect() : false;
            // Only successful deflections reset the timer; rejected attempts leave it, so the next
            // shot may deflect as soon as the cooldown ends.
            bool cooldownReady = Time.time >= _lastDeflectionTime + deflectionCooldown;

            if (canDeflectNow && cooldownReady)
            {
                _lastDeflectionTime = Time.time;

                if (_bossMovement != null) 
                {
                    _bossMovement.TriggerDeflectVisual(deflectSpinDuration);
                }

                if (deflectSFX != null && _bossController.BossAudioSource != null)
                {
                    _bossController.BossAudioSource.PlayOneShot(deflectSFX);
                }
                if (deflectVFXPrefab != null)
                {
                    Instantiate(deflectVFXPrefab, projectileToDeflect.transform.position, Quaternion.identity);
                }
                
                if (deflectedProjectilePrefab != null && _bossController.PlayerTransform != null)
                {
                    Vector3 spawnPosition = deflectFirePoint != null ? deflectFirePoint.position : transform.position;
                    Vector3 directionToPlayer = (_bossController.PlayerTransform.position - spawnPosition).normalized;
                    // If the player stands exactly at the spawn point the normalized vector is
                    // zero; fall back to the boss's down direction so the rotation stays defined.
                    if (directionToPlayer == Vector3.zero) directionToPlayer = -transform.up;

                    // LookRotation with forward as Z turns the sprite's up axis toward the player,
                    // the usual 2D aiming convention.
                    Quaternion rotation = Quaternion.LookRotation(Vector3.forward, directionToPlayer);
                    GameObject deflectedProj = Instantiate(deflectedProjectilePrefab, spawnPosition, rotation);
                    
                    // Compatibilidad con antiguo (EnemyProjectile)
                    EnemyProjectile enemyProj = deflectedProj.GetComponent<EnemyProjectile>();
                    if (enemyProj != null)
                    {
                        // Knockback comes from the prefab asset's EnemyProjectile, or 0 if the
                        // prefab lacks one.
                        enemyProj.Initialize(deflectedProjectileSpeed, deflectedProjectileDamage, deflectedProjectilePrefab.GetComponent<EnemyProjectile>()?.defaultKnockbackForce ?? 0f);
                    }

                    // Proyectil de láser de jefe
                    BossLaserProjectile laserProj = deflectedProj.GetComponent<BossLaserProjectile>();
                    if (laserProj != null)
                    {
                        laserProj.Initialize(transform, deflectedProjectileSpeed, deflectedProjectileDamage, false, 0f, null, isDeflected: true);
                    }

                    // A plain Rigidbody2D is only driven directly when neither projectile script
                    // is present, so scripted projectiles are not given a second velocity.
                    if (enemyProj == null && laserProj == null)
                    {
                        Rigidbody2D projRb = deflectedProj.GetComponent<Rigidbody2D>();
                        if (projRb != null)
                        {
                            projRb.linearVelocity = directionToPlayer * deflectedProjectileSpeed; 
                        }
                        else
                        {
                            Debug.LogWarning("[BossHealth.TryDeflect] Deflected projectile prefab has no recognized script or Rigidbody2D.");
                        }
                    }
                }

                // The original projectile is destroyed even when no return shot was spawned, so a
                // successful deflection always removes the player's shot.
                Destroy(projectileToDeflect);
                return true;
            }
        }
        return false;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
    }

    // Comprehensive boss information for debugging and monitoring
    public string GetBossInfo()
    {
        StringBuilder info = new StringBuilder();
        info.AppendLine("=== BOSS INFORMATION ===");
        info.AppendLine($"Name: {gameObject.name}");
        
        // Boss Info
        info.AppendLine($"Health: {currentHealth}/{maxHealth} ({(currentHealth/maxHealth*100f):F1}%)");
        info.AppendLine($"Phase: {currentPhase}");
        info.AppendLine($"Reward Category: {GetRewardCategory()}");
        info.AppendLine($"Is Dead: {isDead}");
        info.AppendLine($"Is Invulnerable: {_isInvulnerable}");
        
        // BossData Info
        if (bossData != null)
        {
            info.AppendLine($"Boss Data: {bossData.name}");
            info.AppendLine($"Enemy Type: {bossData.enemyType}");
            info.AppendLine($"Enemy Class: {bossData.enemyClass}");
            info.AppendLine($"Rarity: {bossData.rarity}");
            info.AppendLine($"Reward Multiplier: {bossData.rewardMultiplier}x");
            info.AppendLine($"Threat Level: {bossData.GetThreatLevel()}");
        }
        else
        {
            info.AppendLine("Boss Data: None (usando valores por defecto)");
        }
        
        // EnemyIdentifier Info
        EnemyIdentifier identifier = GetComponent<EnemyIdentifier>();
        if (identifier != null)
        {
            info.AppendLine("Enemy Identifier: Present");
            info.AppendLine($"Identification Method: {identifier.preferredMethod}");
            info.AppendLine($"Is Special: {identifier.isSpecialEnemy}");
            info.AppendLine($"Is Event: {identifier.isEventEnemy}");
            
            // customTags must not be null here, since Length is read without a check.
            if (identifier.customTags.Length > 0)
            {
                info.AppendLine($"Custom Tags: {string.Join(", ", identifier.customTags)}");
            }
        }
        else
        {
            info.AppendLine("Enemy Identifier: None");
        }
        
        return info.ToString();
    }

    /// <summary>
    /// MÉTODO DE TEST: Prueba las recompensas para los jefes
    /// </summary>
    public void TestBossRewards()
    {
        Debug.Log("=== TESTING BOSS REWARDS ===");
        
        string rewardCategory = GetRewardCategory();
        Debug.Log($"Boss Reward Category: {rewardCategory}");
        
        if (EnemyRewardSystem.Instance != null)
        {
            // Ejecutar test de recompensas
            EnemyRewardSystem.Instance.TestRewardCategory(rewardCategory);
        }
        else
        {
            Debug.LogWarning("EnemyRewardSystem.Instance is null! Cannot test rewards.");
        }
    }
    
    /// <summary>
    /// MÉTODO DE UTILIDAD: Configura el jefe para que use la categoría "boss"
    /// </summary>
    [ContextMenu("Configure as Boss Type")]
    public void ConfigureAsBossType()
    {
        // Configurar EnemyData como Boss
        if (bossData != null)
        {
            // This writes into the shared EnemyData asset, so every enemy using that asset changes
            // too.
            bossData.enemyType = EnemyType.Boss;
            bossData.rarity = EnemyRarity.Epic;
            
            if (string.IsNullOrEmpty(bossData.rewardCategory))
            {
                bossData.rewardCategory = "boss";
            }
            
            Debug.Log($"<color=yellow>Boss {gameObject.name} configurado como tipo Boss en EnemyData</color>");
        }
        else
        {
            Debug.LogWarning("No hay BossData asignado para configurar.");
        }
    }
    
    /// <summary>
    /// MÉTODO DE UTILIDAD: Otorga recompensas de prueba
    /// </summary>
    [ContextMenu("Grant Test Rewards")]
    public void GrantTestRewards()
    {
        GrantRewards();
        Debug.Log($"<color=green>Recompensas de prueba otorgadas por {gameObject.name}</color>");
    }
}
