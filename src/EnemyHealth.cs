using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Gestiona la salud y muerte de un enemigo.
/// Puede ser configurado a través de un asset de tipo EnemyData.
/// </summary>
[RequireComponent(typeof(Collider2D))]
[RequireComponent(typeof(Rigidbody2D))]
public class EnemyHealth : MonoBehaviour, IDamageable, IBattable
{
    [Header("Data")]
    [Tooltip("La 'ficha técnica' de este enemigo, usada para calcular sus estadísticas dinámicamente.")]
    [SerializeField] private EnemyData enemyData;

    [Header("Health & Score")]
    [SerializeField] private float maxHealth = 10f;
    [SerializeField] private int scoreValue = 10;
    [SerializeField] private int xpValue = 15;
    [SerializeField] private int currencyDropAmount = 5;
    private float contactDamage = 1f; // Cuánto daño hace este enemigo al tocar al jugador

    [Header("Death Effects")]
    [SerializeField] private GameObject deathEffectPrefab;
    [SerializeField] private GameObject cutPrefab; // Variante de efecto de muerte para "cortes"
    [SerializeField] private float enemyDeathShakeDuration = 0.2f;
    [SerializeField] private float enemyDeathShakeMagnitude = 0.15f;
    [Tooltip("Lista de sonidos de explosión para este enemigo. Se elegirá uno al azar.")]
    [SerializeField] private List<AudioClip> enemyExplosionSounds = new List<AudioClip>(); // Para sonidos de explosión
    [Tooltip("Volumen para el sonido de explosión de este enemigo.")]
    [SerializeField, Range(0f, 1f)] private float enemyExplosionVolume = 0.8f; // Volumen para sonidos de explosión

    [Header("Drops")]
    [Tooltip("Lista de posibles power-ups que este enemigo puede soltar.")]
    [SerializeField] private List<PowerUpData> potentialDrops = new List<PowerUpData>();
    [Tooltip("Probabilidad (de 0.0 a 1.0) de que este enemigo suelte un power-up al morir.")]
    [SerializeField, Range(0f, 1f)] private float dropChance = 0.1f;
    [Tooltip("El prefab del objeto de moneda que suelta este enemigo.")]
    [SerializeField] private GameObject currencyPickupPrefab;

    [Header("Health Bar Settings")]
    [SerializeField] private GameObject healthBarPrefab;
    [SerializeField] private Vector3 healthBarOffset = new Vector3(0, 1.5f, 0);

    [Header("Knockback Settings")]
    [Tooltip("Si es true, este enemigo puede ser empujado por knockback.")]
    [SerializeField] private bool canBeKnockedBack = true;
    [Tooltip("Multiplicador para la fuerza de knockback recibida. Útil para enemigos pesados/ligeros.")]
    [SerializeField] private float knockbackResistanceFactor = 1f;

    [Header("Damage Feedback")]
    [Tooltip("Duración del Camera Shake cuando este enemigo recibe daño.")]
    [SerializeField] private float damageTakenShakeDuration = 0.08f;
    [Tooltip("Magnitud del Camera Shake cuando este enemigo recibe daño.")]
    [SerializeField] private float damageTakenShakeMagnitude = 0.05f;
    
    [Header("Damage Number Color")]
    [Tooltip("El color con el que se mostrarán los números de daño para este enemigo.")]
    [SerializeField] private Color damageNumberColor = Color.white;

    [Header("Battable Settings")]
    [Tooltip("¿Puede este enemigo ser bateado por el jugador?")]
    [SerializeField] private bool canBeBatted = true;
    [Tooltip("Peso del enemigo para el sistema de bateo (1=ligero, 3=pesado)")]
    [SerializeField, Range(1f, 3f)] private float battingWeight = 1f;
    [Tooltip("Velocidad cuando es bateado (se ajusta por peso)")]
    [SerializeField] private float battedSpeed = 25f;
    [Tooltip("Daño que causa este enemigo al impactar con otros enemigos")]
    [SerializeField] private float battedDamage = 10f;
    
    [Header("Batting Phase Durations")]
    [Tooltip("Tiempo máximo que el enemigo permanece en estado bateado (en segundos)")]
    [SerializeField] private float battedLifetime = 8f;
    [Tooltip("Duración del efecto de alejamiento después del batting (en segundos)")]
    [SerializeField] private float knockbackDuration = 0.4f;
    [Tooltip("Velocidad del efecto de alejamiento (se ajusta por peso del enemigo)")]
    [SerializeField] private float knockbackSpeed = 8f;
    [Tooltip("Variación angular aleatoria del alejamiento en grados (±)")]
    [SerializeField, Range(0f, 45f)] private float knockbackAngleVariation = 20f;
    [Tooltip("Velocidad de rotación durante el knockback (grados por segundo). 0 = sin rotación")]
    [SerializeField] private float knockbackSpinSpeed = 720f; // Grados por segundo
    
    [Tooltip("Daño que recibe este enemigo al ser bateado. 0 = sin daño")]
    [SerializeField] private float battingDamageReceived = 5f; // Daño por recibir bateo
    
    [Tooltip("Curva de velocidad del knockback (X=tiempo normalizado 0-1, Y=multiplicador velocidad). Permite knockback más suave")]
    [SerializeField] private AnimationCurve knockbackCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0.1f);

    // Evento estático para notificar destrucción del enemigo
    public static event System.Action<GameObject> OnEnemyDestroyed;

    // --- Propiedades públicas para acceso a estadísticas del enemigo ---
    public EnemyData Data { get => enemyData; set => enemyData = value; }
    public float MaxHealth => maxHealth;
    public float CurrentHealth => currentHealth;
    public bool IsDying => isDead;
    public bool IsBatted => isBatted;

    private float currentHealth;
    private bool isDead = false;
    private bool isInitialized = false;
    private HealthBar _healthBarInstance;
    
    // Variables para el sistema de batting
    private Rigidbody2D rb;
    private bool isBatted = false;
    private Transform battedTarget;
    private Vector3 battedDirection;
    
    // Scripts de movimiento a desactivar
    private EnemyMovement enemyMovement;

    void Awake()
    {
        rb = GetComponent<Rigidbody2D>(); // Get Rigidbody2D early
        enemyMovement = GetComponent<EnemyMovement>();
        
        if (rb == null)
        {
            Debug.LogError($"EnemyHealth on {gameObject.name} requires a Rigidbody2D for knockback, but it was not found!");
            canBeKnockedBack = false; // Can't be knocked back if no RB
        }

        if (rb != null && rb.isKinematic && canBeKnockedBack)
        {
            // This only warns. Knockback in TakeDamage is still skipped while the body is
            // kinematic, and Bat later forces it non-kinematic.
            Debug.LogWarning($"EnemyHealth on {gameObject.name}: Rigidbody2D is Kinematic but canBeKnockedBack is true. Knockback might not work as expected unless Rigidbody is non-Kinematic.");
        }
    }

    void Start()
    {
        // A spawner may already have called Initialize with a difficulty level before Start runs.
        // Only when it has not does the enemy fall back to level 0, so a scaled setup is never
        // overwritten.
        if (!isInitialized)
        {
            // Inicialización por defecto si no fue inicializado externamente
            Initialize(0);
        }

        // The health bar is created after initialization so that its first update shows the final
        // maxHealth. The null check on the instance prevents a second bar.
        if (healthBarPrefab != null && _healthBarInstance == null)
        {
            GameObject healthBarGo = Instantiate(healthBarPrefab, transform.position + healthBarOffset, Quaternion.identity);
            _healthBarInstance = healthBarGo.GetComponent<HealthBar>();
            if (_healthBarInstance != null)
            {
                _healthBarInstance.UpdateHealthBar(currentHealth, maxHealth);
            }
            else
            {
                Debug.LogError("HealthBar component not found on the instantiated healthBarPrefab for " + gameObject.name + ". Health bar will not function.");
                // A bar without a HealthBar component is removed at once, so no object is left
                // behind that would never follow the enemy or be destroyed on death.
                Destroy(healthBarGo);
            }
        }
        
        // Validate knockback curve
        ValidateKnockbackCurve();
    }

    /// <summary>
    /// Valida y configura la curva de knockback para asegurar comportamiento suave
    /// </summary>
    void ValidateKnockbackCurve()
    {
        // A curve with fewer than two keys cannot describe a slowdown, so it is replaced by the
        // default ease from 1 to 0.1. Bad key times are only reported, never corrected.
        if (knockbackCurve == null || knockbackCurve.keys.Length < 2)
        {
            Debug.Log($"<color=cyan>Configurando curva de knockback suave por defecto para {gameObject.name}</color>");
            knockbackCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0.1f);
        }
        
        // Asegurar que la curva empiece en 1 (máxima velocidad) y termine cerca de 0
        if (knockbackCurve.keys.Length > 0)
        {
            Keyframe firstKey = knockbackCurve.keys[0];
            if (firstKey.time != 0f)
            {
                Debug.LogWarning($"<color=yellow>La curva de knockback de {gameObject.name} no empieza en tiempo 0. Se recomienda que empiece en 0 para mejor efecto</color>");
            }
            
            Keyframe lastKey = knockbackCurve.keys[knockbackCurve.keys.Length - 1];
            if (lastKey.time < 0.8f || lastKey.time > 1.2f)
            {
                Debug.LogWarning($"<color=yellow>La curva de knockback de {gameObject.name} termina en tiempo {lastKey.time:F2}. Se recomienda que termine cerca de 1.0</color>");
            }
        }
    }
    
    /// <summary>
    /// Inicializa el enemigo con estadísticas ajustadas por el nivel de dificultad.
    /// </summary>
    public void Initialize(int difficultyLevel)
    {
        if (enemyData == null)
        {
            Debug.LogWarning($"Enemy '{gameObject.name}' no tiene EnemyData asignado. Usando valores serializados por defecto.", this);
            // Without EnemyData, the serialized maxHealth is used as is, and contact damage stays
            // at its field default.
            currentHealth = maxHealth;
        }
        else
        {
            // Calcular las estadísticas finales usando los datos base y la dificultad
            maxHealth = enemyData.baseMaxHealth * (1 + (difficultyLevel * 0.15f));
            // Contact damage grows 10% per level, so a base of 2 at level 5 gives 2 * 1.5 = 3.
            // Score and currency are not scaled here; only XP is taken from the data, unscaled.
            contactDamage = enemyData.baseContactDamage * (1 + (difficultyLevel * 0.1f));
            xpValue = enemyData.experienceValue;
            
            currentHealth = maxHealth;
            Debug.Log($"<color=cyan>Enemy '{enemyData.enemyName}' inicializado en Nivel de Dificultad {difficultyLevel}. Salud: {maxHealth}, Daño Contacto: {contactDamage}</color>", this);
        }
        
        isDead = false;
        isInitialized = true;

        if (_healthBarInstance != null)
        {
            _healthBarInstance.UpdateHealthBar(currentHealth, maxHealth);
        }
    }

    void LateUpdate()
    {
        if (_healthBarInstance != null && _healthBarInstance.gameObject.activeSelf) 
        {
            // The bar is a separate object, not a child, so it is moved after all Update work to
            // follow the enemy without lagging a frame.
            _healthBarInstance.transform.position = transform.position + healthBarOffset;
        }
    }

    public void TakeDamage(float damageAmount, Vector3 hitPoint = default, Vector3 knockbackDirection = default, float knockbackForce = 0f, bool projectileHaltsMomentum = false, GameObject damageSource = null)
    {
        // This guard stops hits that land in the same frame as death, or after it, from
        // subtracting health again or triggering a second Die.
        if (isDead || currentHealth <= 0) return;

        // Mostrar número de daño
        if (DamageNumberManager.Instance != null)
        {
            // The number shows the requested amount rounded to the nearest integer, not the health
            // actually removed. A 3.6 hit shows 4, even on an enemy with 1 health left.
            DamageNumberManager.Instance.ShowDamageNumber(hitPoint, Mathf.RoundToInt(damageAmount), damageNumberColor);
        }
        
        // Health may go below zero. Nothing clamps it, and the death check below uses <= 0.
        currentHealth -= damageAmount;
        
        // Activar Camera Shake cuando el enemigo recibe daño
        if (damageTakenShakeMagnitude > 0 && damageTakenShakeDuration > 0 && CameraShake.Instance != null)
        {
            CameraShake.Instance.TriggerShake(damageTakenShakeDuration, damageTakenShakeMagnitude);
        }

        if (_healthBarInstance != null)
        {
            _healthBarInstance.UpdateHealthBar(currentHealth, maxHealth);
        }

        // Apply knockback force if enabled and Rigidbody is available
        if (canBeKnockedBack && knockbackForce > 0 && rb != null && !rb.isKinematic)
        {
            // The force is divided by the resistance factor, floored at 0.01 so a zero factor
            // cannot divide by zero. A factor of 2 halves the push, and 0.5 doubles it.
            float actualKnockbackForce = knockbackForce / Mathf.Max(0.01f, knockbackResistanceFactor); // Prevent division by zero

            // An impulse is applied once per hit and is added to any existing velocity. A zero
            // direction therefore adds nothing.
            rb.AddForce(knockbackDirection * actualKnockbackForce, ForceMode2D.Impulse);
        }

        // Knockback is applied before death so that the order matches other hits. Die destroys the
        // object at the end of the frame.
        if (currentHealth <= 0)
        {
            Die(); // Llama al método Die sin argumentos, así que grantRewards será true por defecto.
        }
    }

    private void GrantRewards()
    {
        // Dar puntuación al GameManager para compatibilidad con sistema existente
        if (GameManager.Instance != null)
        {
            GameManager.Instance.AddScore(scoreValue);
        }
        
        // Dar recompensas via EnemyRewardSystem si está disponible
        if (EnemyRewardSystem.Instance != null)
        {
            // Determinar categoría del enemigo automáticamente
            string rewardCategory = GetRewardCategory();
            // When the reward system exists, it replaces the legacy coin drop entirely. Score is
            // added in both cases.
            EnemyRewardSystem.Instance.GiveReward(rewardCategory, transform.position);
        }
        else
        {
            // Fallback al sistema anterior si EnemyRewardSystem no está disponible
            GrantOldCurrencyRewards();
        }
        
        // Dar experiencia al jugador
        PlayerProgression player = FindObjectOfType<PlayerProgression>();
        if (player != null)
        {
            player.AddXP(xpValue);
        }
    }
    
    /// <summary>
    /// Determina la categoría de recompensa basándose en el enemigo actual.
    /// </summary>
    private string GetRewardCategory()
    {
        // Intentar obtener del EnemyIdentifier primero
        EnemyIdentifier enemyIdentifier = GetComponent<EnemyIdentifier>();
        if (enemyIdentifier != null)
        {
            return enemyIdentifier.GetRewardCategory();
        }
        
        // Intentar determinar por EnemyData
        if (enemyData != null)
        {
            return enemyData.GetRewardCategory();
        }
        
        // Fallback: determinar por tag
        string tag = gameObject.tag.ToLower();
        // The tag is only used when it is something other than the generic "enemy" tag or Unity's
        // default "Untagged". Those would say nothing about the category.
        if (tag != "enemy" && tag != "untagged")
        {
            return tag;
        }
        
        // Fallback final: determinar por nombre
        return GetRewardCategoryFromName();
    }
    
    /// <summary>
    /// Determina la categoría de recompensa basándose en el nombre del enemigo.
    /// </summary>
    private string GetRewardCategoryFromName()
    {
        string enemyName = gameObject.name.ToLower();
        
        // "miniboss" must be tested before "boss", because every name containing "miniboss" also
        // contains "boss" and would otherwise be classed as a boss.
        if (enemyName.Contains("miniboss"))
            return "miniboss";
        
        if (enemyName.Contains("boss"))
            return "boss";
        
        if (enemyName.Contains("elite"))
            return "elite";
        
        if (enemyName.Contains("heavy"))
            return "heavy";
        
        if (enemyName.Contains("flying"))
            return "flying";
            
        return "basic";
    }
    
    /// <summary>
    /// Sistema de recompensas legacy para compatibilidad.
    /// </summary>
    private void GrantOldCurrencyRewards()
    {
        // Instanciar moneda si está configurada
        if (currencyPickupPrefab != null && currencyDropAmount > 0)
        {
            // Calcular multiplicador de combo
            var comboManager = ComboManager.Instance;
            var comboMultiplier = comboManager != null ? comboManager.CurrentComboMultiplier : 1f;

            // Aplicar multiplicador de combo a la moneda
            var finalCurrencyAmount = Mathf.CeilToInt(currencyDropAmount * comboMultiplier);

            GameObject coinGo = Instantiate(currencyPickupPrefab, transform.position, Quaternion.identity);
            var currencyPickup = coinGo.GetComponent<CurrencyPickup>();
            if (currencyPickup != null)
            {
                currencyPickup.SetAmount(finalCurrencyAmount);
            }
        }
    }

    /// <summary>
    /// Muere el enemigo, destruyéndolo.
    /// </summary>
    private void Die(bool grantRewards = true)
    {
        // Every death path sets isDead before doing any work. Rewards, combo and the destroyed
        // event therefore fire at most once, even if several hits or triggers arrive together.
        if (isDead) return; // Prevenir múltiples llamadas a Die

        isDead = true;
        
        // Notificar kill al sistema de combo
        if (ComboManager.Instance != null)
        {
            // The combo counts the kill even when rewards are withheld, and it is counted before
            // GrantRewards, so the combo multiplier read for legacy currency already includes this
            // kill.
            ComboManager.Instance.AddCombo();
        }
        
        // Otorgar puntos y XP solo si se solicita
        if (grantRewards)
        {
            GrantRewards();
        }

        // Lógica para soltar power-up
        HandlePowerUpDrop();
        
        // Ocultar o destruir la barra de vida antes de destruir el enemigo
        if (_healthBarInstance != null)
        {
            Destroy(_healthBarInstance.gameObject); 
        }

        // Reproducir sonido de explosión si está configurado
        if (enemyExplosionSounds != null && enemyExplosionSounds.Count > 0 && AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayRandomSFXAtPoint(enemyExplosionSounds, transform.position, enemyExplosionVolume);
        }

        // Spawnear efecto de muerte
        if (deathEffectPrefab != null)
        {
            Instantiate(deathEffectPrefab, transform.position, Quaternion.identity);
        }

        // Activar Camera Shake en la muerte del enemigo
        if (CameraShake.Instance != null)
        {
            CameraShake.Instance.TriggerShake(enemyDeathShakeDuration, enemyDeathShakeMagnitude);
        }

        // Notificar para el sistema de puntos rojos
        OnEnemyDestroyed?.Invoke(this.gameObject);

        // Destruir el GameObject del enemigo
        Destroy(gameObject); // Esto también destruirá sus hijos
    }

    /// <summary>
    /// Muere por ataque especial con múltiples sensores. Otorga recompensas solo si grantRewards es true.
    /// </summary>
    public void DieFromSpecialAttack(bool grantRewards = true)
    {
        if (isDead) return;

        isDead = true;
        
        // Notificar kill al sistema de combo
        if (ComboManager.Instance != null)
        {
            ComboManager.Instance.AddCombo();
        }
        
        // Otorgar recompensas solo si se solicita
        if (grantRewards)
        {
            GrantRewards();
        }

        HandlePowerUpDrop();
        
        if (_healthBarInstance != null)
        {
            Destroy(_healthBarInstance.gameObject);
        }

        if (enemyExplosionSounds != null && enemyExplosionSounds.Count > 0 && AudioManager.Instance != null)
        {
            // No reproducir sonido de explosión si es DiveBombEnemy (ya tiene sonido específico)
            if (GetComponent<DiveBombMovement>() == null)
            {
                AudioManager.Instance.PlayRandomSFXAtPoint(enemyExplosionSounds, transform.position, enemyExplosionVolume);
            }
        }

        // Spawnear efecto de muerte
        if (cutPrefab != null)
        {
            // Instantiate the cut, aligning it with the enemy's transform
            Instantiate(cutPrefab, transform.position, transform.rotation); 
        }
        else if (deathEffectPrefab != null) // Fallback si no hay cutPrefab
        {
            Instantiate(deathEffectPrefab, transform.position, Quaternion.identity);
        }

        if (CameraShake.Instance != null)
        {
            CameraShake.Instance.TriggerShake(enemyDeathShakeDuration, enemyDeathShakeMagnitude);
        }

        OnEnemyDestroyed?.Invoke(this.gameObject);
        Destroy(gameObject);
    }

    /// <summary>
    /// Muere silenciosamente cuando está fuera de pantalla. No otorga recompensas y no hace efectos visibles.
    /// </summary>
    public void DieSilentlyOffScreen()
    {
        if (isDead) return;

        isDead = true;
        
        // Sin recompensas, sin efectos visuales, sin sonidos
        
        // Ocultar o destruir la barra de vida antes de destruir el enemigo
        if (_healthBarInstance != null)
        {
            Destroy(_healthBarInstance.gameObject); 
        }

        // Notificar para el sistema de puntos rojos
        OnEnemyDestroyed?.Invoke(this.gameObject);

        // Destruir silenciosamente
        Destroy(gameObject);
    }

    private void HandlePowerUpDrop()
    {
        if (potentialDrops.Count == 0 || dropChance <= 0) return;

        // Tirar el dado
        if (Random.value <= dropChance)
        {
            // Seleccionar un objeto al azar de la lista
            int randomIndex = Random.Range(0, potentialDrops.Count);
            PowerUpData itemToDrop = potentialDrops[randomIndex];

            // A null entry or an entry without a prefab uses up the successful roll and drops
            // nothing. There is no second pick.
            if (itemToDrop != null && itemToDrop.pickupPrefab != null)
            {
                // Spawnear el item en el mundo
                Instantiate(itemToDrop.pickupPrefab, transform.position, Quaternion.identity);
                Debug.Log("Enemigo " + gameObject.name + " ha soltado el power-up: " + itemToDrop.name);
            }
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        // Solo procesar daño si el enemigo está completamente inicializado
        if (isDead || !isInitialized) return;

        if (collision.gameObject.CompareTag("Player"))
        {
            PlayerHealth playerHealth = collision.gameObject.GetComponent<PlayerHealth>();
            if (playerHealth != null)
            {
                // El daño de PlayerHealth usa el valor de contactDamage del enemigo, no el knockback.
                playerHealth.TakeDamage(contactDamage, Vector3.zero, Vector3.zero, 0f);
            }
        }
        // Las balas enemigas se manejan en EnemyBullet.cs, así que EnemyHealth no necesita lógica para ellas aquí.
    }

    // ============ IBATTABLE IMPLEMENTATION ============
    
    /// <summary>
    /// Implementación de IBattable.Bat() - activa el estado bateado del enemigo
    /// </summary>
    public void Bat(Transform newTarget)
    {
        if (!CanBeBatted())
        {
            return;
        }

        Debug.Log($"<color=orange>¡ENEMIGO BATEADO!</color> {gameObject.name} → {(newTarget != null ? newTarget.name : "rebote")}");

        // ¡IMPORTANTE! Aplicar daño ANTES de cambiar estado
        if (battingDamageReceived > 0)
        {
            TakeDamage(battingDamageReceived, Vector3.zero, Vector3.zero, 0f, false, null);
            Debug.Log($"<color=magenta>Enemigo {gameObject.name} recibió {battingDamageReceived} de daño por batting</color>");
            
            // Si el daño lo mató, no continuar con el estado batted
            if (isDead)
            {
                Debug.Log($"<color=red>Enemigo {gameObject.name} murió por el daño del batting</color>");
                return;
            }
        }

        // Activar estado bateado (después del daño)
        isBatted = true;
        battedTarget = newTarget;
        
        // DESACTIVAR TODOS los scripts de movimiento PRIMERO
        DisableAllMovementScripts();
        
        // Configurar física
        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero; // Limpiar velocidad actual
            rb.angularVelocity = 0f; // Limpiar rotación actual
            
            // CONFIGURACIÓN SIMPLIFICADA para knockback con rotación (como el jugador)
            rb.linearDamping = 0f;
            rb.angularDamping = 0f; // SIN amortiguación rotacional para que gire libremente como el jugador
            rb.gravityScale = 0f; // Sin gravedad
            rb.isKinematic = false; // Asegurar que no es kinematic
            rb.freezeRotation = false; // CRÍTICO: Permitir rotación
            
            Debug.Log($"<color=green>RB configurado para bateo: freezeRotation={rb.freezeRotation}, angularDamping={rb.angularDamping}</color>");
        }
        
        // Calcular dirección
        if (newTarget != null)
        {
            // Volar hacia el nuevo target
            battedDirection = (newTarget.position - transform.position).normalized;
        }
        else
        {
            // Sin target = rebota en dirección opuesta al jugador con variación aleatoria
            battedDirection = (transform.position - GameObject.FindGameObjectWithTag("Player").transform.position).normalized;
            
            // Añadir variación aleatoria para que no vaya siempre en línea recta
            float randomAngle = Random.Range(-45f, 45f);
            battedDirection = Quaternion.Euler(0, 0, randomAngle) * battedDirection;
        }
        
        // Aplicar velocidad inicial (considerando peso)
        float actualSpeed = battedSpeed / Mathf.Max(0.5f, battingWeight);
        rb.linearVelocity = battedDirection * actualSpeed;
        
        Debug.Log($"<color=cyan>Velocidad aplicada: {actualSpeed} en dirección {battedDirection}</color>");
        
        // Cambiar layer para detectar colisiones diferentes
        gameObject.layer = LayerMask.NameToLayer("BattedProjectiles");
        
        // Iniciar vuelo del enemigo bateado
        StartCoroutine(BattedStateCoroutine());
    }
    
    /// <summary>
    /// Desactiva TODOS los scripts de movimiento del enemigo
    /// </summary>
    private void DisableAllMovementScripts()
    {
        // Desactivar el script de movimiento principal
        if (enemyMovement != null)
        {
            // Movement is stopped through its own API before the component is disabled, and it is
            // re-enabled in the reverse order on restore.
            enemyMovement.SetMovementActive(false);
            enemyMovement.enabled = false;
        }
        
        // Desactivar otros scripts de movimiento específicos si existen
        SwarmMovement swarmMovement = GetComponent<SwarmMovement>();
        if (swarmMovement != null)
        {
            swarmMovement.enabled = false;
        }
        
        ZigZagMovement zigZagMovement = GetComponent<ZigZagMovement>();
        if (zigZagMovement != null)
        {
            zigZagMovement.enabled = false;
        }
        
        SineWaveMovement sineWaveMovement = GetComponent<SineWaveMovement>();
        if (sineWaveMovement != null)
        {
            sineWaveMovement.enabled = false;
        }
        
        MirroredSineWaveMovement mirroredSineMovement = GetComponent<MirroredSineWaveMovement>();
        if (mirroredSineMovement != null)
        {
            mirroredSineMovement.enabled = false;
        }
        
        PatrolEnemyMovement patrolMovement = GetComponent<PatrolEnemyMovement>();
        if (patrolMovement != null)
        {
            patrolMovement.enabled = false;
        }
        
        TracerMovement tracerMovement = GetComponent<TracerMovement>();
        if (tracerMovement != null)
        {
            tracerMovement.enabled = false;
        }
        
        DiveBombMovement diveBombMovement = GetComponent<DiveBombMovement>();
        if (diveBombMovement != null)
        {
            diveBombMovement.enabled = false;
        }
        
        MineSpawnerMovement mineSpawnerMovement = GetComponent<MineSpawnerMovement>();
        if (mineSpawnerMovement != null)
        {
            mineSpawnerMovement.enabled = false;
        }
        
        // ASEGURAR que el RB permite rotación
        if (rb != null)
        {
            bool wasRotationFrozen = rb.freezeRotation;
            rb.freezeRotation = false;
            
            if (wasRotationFrozen)
            {
                Debug.Log($"<color=red>¡IMPORTANTE! {gameObject.name} tenía freezeRotation=true, se ha corregido</color>");
            }
            
            Debug.Log($"<color=yellow>Scripts de movimiento desactivados en {gameObject.name} - Rotación libre: {!rb.freezeRotation}</color>");
        }
        else
        {
            Debug.Log($"<color=yellow>Todos los scripts de movimiento desactivados en {gameObject.name}</color>");
        }
    }
    
    /// <summary>
    /// Verifica si este enemigo puede ser bateado
    /// </summary>
    private bool CanBeBatted()
    {
        // These flags are checked before the type, so an enemy already in flight cannot be batted
        // again and restart the coroutine.
        if (!canBeBatted || isBatted || isDead)
        {
            return false;
        }

        Debug.Log($"<color=lightblue>Verificando CanBeBatted para {gameObject.name}: canBeBatted={canBeBatted}, isBatted={isBatted}, isDead={isDead}</color>");
        
        // Verificar tipo de enemigo (algunos tipos pueden ser inmunes)
        if (enemyData != null)
        {
            switch (enemyData.enemyType)
            {
                case EnemyType.Basic:
                case EnemyType.Flying:
                    return true; // Siempre se pueden batear
                    
                case EnemyType.Elite:
                    return battingWeight <= 2f; // Solo elites ligeros
                    
                // Los demás tipos son inmunes por defecto
                default:
                    return false;
            }
        }
        
        return true; // Por defecto, se puede batear
    }
    
    /// <summary>
    /// Maneja el estado bateado del enemigo - vuela hasta que golpea algo o tiempo límite
    /// </summary>
    private IEnumerator BattedStateCoroutine()
    {
        float timer = 0f;
        // This repeats the speed formula from Bat, so the flight keeps the launch speed.
        float actualSpeed = battedSpeed / Mathf.Max(0.5f, battingWeight);
        
        // The loop runs once per physics step, because it resumes after WaitForFixedUpdate. It
        // ends on lifetime, on death, or when isBatted is cleared.
        while (timer < battedLifetime && isBatted && !isDead)
        {
            timer += Time.deltaTime;
            
            // Mantener velocidad constante hacia el objetivo y RESET de rotación
            if (rb != null)
            {
                if (battedTarget != null)
                {
                    // Si hay target, volar hacia él
                    Vector3 directionToTarget = (battedTarget.position - transform.position).normalized;
                    rb.linearVelocity = directionToTarget * actualSpeed;
                    
                    // Si el target está muy cerca, acelerar recta
                    if (Vector3.Distance(transform.position, battedTarget.position) < 1f)
                    {
                        rb.linearVelocity = battedDirection * actualSpeed;
                    }
                }
                else
                {
                    // Sin target, seguir recto en la dirección inicial
                    rb.linearVelocity = battedDirection * actualSpeed;
                }
                
                // Asegurar velocidad constante (anti-ralentización)
                if (rb.linearVelocity.magnitude < actualSpeed * 0.8f)
                {
                    Vector3 correctionDirection = rb.linearVelocity.normalized;
                    if (correctionDirection == Vector3.zero) correctionDirection = battedDirection;
                    rb.linearVelocity = correctionDirection * actualSpeed;
                }
                
                // Sin rotación durante el vuelo
                rb.angularVelocity = 0f;
            }
            
            // Verificar si salió completamente de la pantalla
            if (IsOffScreen())
            {
                // Eliminar el enemigo silenciosamente (sin recompensas ni efectos visibles)
                DieSilentlyOffScreen();
                yield break; // Terminar todo
            }
            
            yield return new WaitForFixedUpdate();
        }
        
        // The recovery runs only when the flight ended without a death, whether by lifetime or by
        // isBatted being cleared.
        if (!isDead)
        {
            // Aplicar efecto de knockback/alejamiento antes de restaurar estado normal
            yield return StartCoroutine(ApplyKnockbackEffect());
            
            // Restaurar estado normal
            RestoreNormalState();
        }
    }
    
    /// <summary>
    /// Aplica un efecto de alejamiento rápido antes de terminar el estado bateado
    /// </summary>
    private IEnumerator ApplyKnockbackEffect()
    {
        if (isDead || rb == null) yield break;
        
        // Obtener dirección de alejamiento (desde la posición del enemigo hacia afuera del jugador)
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        Vector2 knockbackDirection = Vector2.zero;
        
        if (player != null)
        {
            knockbackDirection = (transform.position - player.transform.position).normalized;
        }
        else
        {
            // Fallback: alejarse hacia la derecha
            knockbackDirection = Vector2.right;
        }
        
        // Añadir variación angular aleatoria
        float randomAngle = Random.Range(-knockbackAngleVariation, knockbackAngleVariation);
        knockbackDirection = Quaternion.Euler(0, 0, randomAngle) * knockbackDirection;
        
        // Velocidad inicial del alejamiento (se ajusta por peso)
        float actualKnockbackSpeed = knockbackSpeed / Mathf.Max(0.8f, battingWeight);
        
        // CONFIGURACIÓN FORZADA: Asegurar que el RB puede rotar durante el spin
        if (rb != null)
        {
            rb.freezeRotation = false; // OBLIGATORIO: Permitir rotación libre
            Debug.Log($"<color=cyan>RB Config antes del spin: freezeRotation={rb.freezeRotation}, angularDamping={rb.angularDamping}</color>");
        }
        
        // Rotación aleatoria sutil
        float actualSpinSpeed = 0f;
        float spinDirection = 1f; // 1 = horario, -1 = antihorario  
        if (knockbackSpinSpeed > 0f)
        {
            // The spin direction is chosen at random, with equal chance, once per knockback.
            spinDirection = Random.Range(0f, 1f) > 0.5f ? 1f : -1f;
            actualSpinSpeed = knockbackSpinSpeed * spinDirection;
            Debug.Log($"<color=lightblue>Aplicando efecto de alejamiento + spin a {gameObject.name} - Velocidad: {actualKnockbackSpeed}, Spin: {actualSpinSpeed}°/s</color>");
        }
        else
        {
            Debug.Log($"<color=lightblue>Aplicando efecto de alejamiento a {gameObject.name} - Velocidad: {actualKnockbackSpeed}</color>");
        }
        
        // Aplicar velocidad inicial del knockback
        rb.linearVelocity = knockbackDirection * actualKnockbackSpeed;
        
        // Aplicar rotación si está habilitada - SOLO velocidad angular inicial (como el jugador)
        if (actualSpinSpeed != 0f)
        {
            rb.angularVelocity = actualSpinSpeed; // Rigidbody2D usa grados por segundo
            Debug.Log($"<color=yellow>Angular velocity aplicada: {rb.angularVelocity}°/s</color>");
        }
        
        float timer = 0f;
        while (timer < knockbackDuration && !isDead)
        {
            timer += Time.deltaTime;
            
            // Progreso normalizado (0 a 1)
            float normalizedTime = timer / knockbackDuration;
            
            // Aplicar curva de velocidad
            float speedMultiplier = knockbackCurve.Evaluate(normalizedTime);
            
            // Aplicar velocidad con curva
            rb.linearVelocity = knockbackDirection * actualKnockbackSpeed * speedMultiplier;
            
            // VERIFICACIÓN EN TIEMPO REAL durante knockback
            if (actualSpinSpeed != 0f) // Usar variable en lugar de knockbackSpinSpeed
            {
                float currentAngularVelocity = actualSpinSpeed * speedMultiplier;
                rb.angularVelocity = currentAngularVelocity;
                
                // Log cada 0.5 segundos para ver la curva funcionando
                if (Mathf.FloorToInt(timer * 10) % 5 == 0)
                {
                    Debug.Log($"<color=orange>Smooth knockback: velocidad={speedMultiplier:F2}x, spin={currentAngularVelocity:F1}°/s, progreso={normalizedTime:F2}</color>");
                }
            }
            
            yield return new WaitForFixedUpdate();
        }
        
        // Resetear rotación al final
        if (rb != null)
        {
            // Velocity and spin are zeroed so that the movement scripts take over from a
            // standstill.
            rb.linearVelocity = Vector2.zero;
            rb.angularVelocity = 0f; // Resetear rotación
        }
        
        Debug.Log($"<color=lightgreen>Efecto de alejamiento y spin completado para {gameObject.name}</color>");
    }
    
    /// <summary>
    /// Restaura el estado normal del enemigo después del batting
    /// </summary>
    private void RestoreNormalState()
    {
        // When a death happened during the knockback, the object is already queued for destruction
        // and must not re-enable its movement.
        if (isDead) return; // El enemigo ya está siendo destruido
        
        // Desactivar estado bateado
        isBatted = false;
        battedTarget = null;
        
        // Restaurar física normal
        if (rb != null)
        {
            // Restaurar configuración original
            rb.linearDamping = 0f; // Sin amortiguación lineal
            // Damping is set to fixed values, not to the ones the body had before Bat.
            rb.angularDamping = 0.05f; // Restaurar amortiguación angular normal
            rb.gravityScale = 0f; // Mantener sin gravedad para movimiento controlado por script
        }
        
        // Reactivar TODOS los scripts de movimiento
        EnableAllMovementScripts();
        
        // Restaurar layer original
        gameObject.layer = LayerMask.NameToLayer("Enemy");
        
        Debug.Log($"<color=green>Estado normal restaurado para {gameObject.name}</color>");
    }
    
    /// <summary>
    /// Reactiva todos los scripts de movimiento del enemigo
    /// </summary>
    private void EnableAllMovementScripts()
    {
        // Reactivar el script de movimiento principal
        if (enemyMovement != null)
        {
            enemyMovement.enabled = true;
            enemyMovement.SetMovementActive(true);
        }
        
        // Reactivar otros scripts de movimiento específicos si existen
        SwarmMovement swarmMovement = GetComponent<SwarmMovement>();
        if (swarmMovement != null)
        {
            swarmMovement.enabled = true;
        }
        
        ZigZagMovement zigZagMovement = GetComponent<ZigZagMovement>();
        if (zigZagMovement != null)
        {
            zigZagMovement.enabled = true;
        }
        
        SineWaveMovement sineWaveMovement = GetComponent<SineWaveMovement>();
        if (sineWaveMovement != null)
        {
            sineWaveMovement.enabled = true;
        }
        
        MirroredSineWaveMovement mirroredSineMovement = GetComponent<MirroredSineWaveMovement>();
        if (mirroredSineMovement != null)
        {
            mirroredSineMovement.enabled = true;
        }
        
        PatrolEnemyMovement patrolMovement = GetComponent<PatrolEnemyMovement>();
        if (patrolMovement != null)
        {
            patrolMovement.enabled = true;
        }
        
        TracerMovement tracerMovement = GetComponent<TracerMovement>();
        if (tracerMovement != null)
        {
            tracerMovement.enabled = true;
        }
        
        DiveBombMovement diveBombMovement = GetComponent<DiveBombMovement>();
        if (diveBombMovement != null)
        {
            diveBombMovement.enabled = true;
        }
        
        MineSpawnerMovement mineSpawnerMovement = GetComponent<MineSpawnerMovement>();
        if (mineSpawnerMovement != null)
        {
            mineSpawnerMovement.enabled = true;
        }
    }
    
    /// <summary>
    /// Verifica si el enemigo salió completamente de la pantalla
    /// </summary>
    private bool IsOffScreen()
    {
        Camera cam = Camera.main;
        if (cam == null) return false;
        
        // Viewport coordinates run from 0 to 1 across the camera view. The 0.1 margin means the
        // centre must be 10% of the view beyond an edge. Without a main camera, nothing is ever
        // off screen.
        Vector3 screenPoint = cam.WorldToViewportPoint(transform.position);
        
        // El enemigo está fuera de pantalla si está completamente fuera de los límites (con margen)
        return (screenPoint.x < -0.1f || screenPoint.x > 1.1f ||
                screenPoint.y < -0.1f || screenPoint.y > 1.1f);
    }
    
    /// <summary>
    /// Maneja colisiones cuando está en estado bateado
    /// </summary>
    void OnTriggerEnter2D(Collider2D other)
    {
        // Solo procesar si está en estado bateado
        if (isBatted)
        {
            // Colisión con enemigos
            if (other.CompareTag("Enemy"))
            {
                EnemyHealth otherEnemyHealth = other.GetComponent<EnemyHealth>();
                // Only enemies not in flight are hit, so two batted enemies passing each other do
                // not damage or kill one another.
                if (otherEnemyHealth != null && !otherEnemyHealth.isBatted)
                {
                    Debug.Log($"<color=yellow>¡IMPACTO ENEMIGO-A-ENEMIGO!</color> {gameObject.name} → {other.name}");
                    
                    // Aplicar daño al otro enemigo
                    otherEnemyHealth.TakeDamage(battedDamage, transform.position, Vector3.zero, 0f, false, null);
                    
                    // Este enemigo también muere (doble muerte épica)
                    Die(true);
                    
                    // Efecto visual especial
                    if (CameraShake.Instance != null)
                    {
                        // This shake is in addition to the death shake triggered by Die.
                        CameraShake.Instance.TriggerShake(0.1f, 0.2f);
                    }
                }
            }
        }
    }
}
