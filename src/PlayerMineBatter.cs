using UnityEngine;
using UnityEngine.InputSystem; // Para el nuevo sistema de Input
using System.Collections;
using System.Collections.Generic; // Necesario para usar listas

/// <summary>
/// Maneja la habilidad del jugador de batear minas y enemigos hacia un objetivo.
/// El jugador mantiene su control normal durante el bateo.
/// Incluye la funcionalidad para batear enemigos Y activar el Deflect of Destiny.
/// </summary>
[RequireComponent(typeof(PlayerInput))]
public class PlayerMineBatter : MonoBehaviour
{
    [Header("Configuración")]
    [Tooltip("El trigger para la animación de 'bateo' en el Animator del jugador.")]
    [SerializeField] private string batAnimationTrigger = "BatMine";
    [Tooltip("El GameObject hijo que contiene el collider para el 'bateo'.")]
    [SerializeField] private GameObject deflectTriggerObject;
    [Tooltip("La duración en segundos que el trigger de deflexión permanecerá activo.")]
    [SerializeField] private float deflectWindowDuration = 0.2f;

    [Header("Efectos")]
    [Tooltip("El prefab del VFX que se instancia al batear una mina con éxito.")]
    [SerializeField] private GameObject batVFX;
    [Tooltip("El prefab del VFX que se reproduce en el jugador al iniciar el 'Deflect'.")]
    [SerializeField] private GameObject deflectVFX;
    [Tooltip("El sonido que se reproduce al iniciar el 'Deflect'.")]
    [SerializeField] private AudioClip deflectSFX;
    [Tooltip("Volumen para el sonido de inicio de 'Deflect'.")]
    [SerializeField][Range(0f, 1f)] private float deflectSFXVolume = 0.7f;
    [Tooltip("El sonido que se reproduce al batear una mina con éxito.")]
    [SerializeField] private AudioClip batSFX;
    [Tooltip("Volumen para el sonido de bateo exitoso.")]
    [SerializeField][Range(0f, 1f)] private float batSFXVolume = 1f;

    [Header("Impact Feel")]
    [Tooltip("Duración de la micro-congelación de tiempo (Hit Stop) al batear.")]
    [SerializeField] private float hitStopDuration = 0.08f;
    [Tooltip("Intensidad del temblor de cámara al batear.")]
    [SerializeField] private float shakeIntensity = 0.2f;
    [Tooltip("Duración del temblor de cámara al batear.")]
    [SerializeField] private float shakeDuration = 0.15f;
    [Tooltip("Si es true, activa screen flash al batear exitosamente.")]
    [SerializeField] private bool enableScreenFlash = true;

    [Header("Enemy Batting System")]
    [Tooltip("¿Puede el jugador batear enemigos además de proyectiles?")]
    [SerializeField] private bool canBatEnemies = true;
    [Tooltip("Distancia máxima para batear enemigos (en unidades de mundo)")]
    [SerializeField] private float maxEnemyBatDistance = 3.0f;
    [Tooltip("Multiplicador de efectos para el bateo de enemigos vs proyectiles")]
    [SerializeField] private float enemyBatEffectMultiplier = 2.0f; // Más efectos por batear enemigos
    [Tooltip("¿Permitir batear múltiples enemigos simultáneamente?")]
    [SerializeField] private bool allowMultipleBats = true;
    [Tooltip("Cooldown individual por enemigo para evitar batear el mismo enemigo repetidamente")]
    [SerializeField] private float perEnemyBatCooldown = 0.5f;

    // Diccionario para trackear cooldowns individuales por enemigo
    private Dictionary<GameObject, float> enemyBatCooldowns = new Dictionary<GameObject, float>();

    private PlayerMovement playerMovement;
    private EnemySpawner enemySpawner;
    private Animator playerAnimator;
    private PlayerInput playerInput;
    private PlayerShooting playerShooting; // Referencia para screen flash

    // Control para el Deflect of Destiny
    private InputAction deflectAction;
    private Coroutine deflectCoroutine;
    public bool IsDeflectActive { get; private set; } = false;

    // Contador para debugging y métricas
    private int totalObjectsBatted = 0;

    // Variable para controlar cuando el deflect viene del ataque especial
    private bool isSpecialAttackDeflect = false;

    void Awake()
    {
        playerMovement = GetComponent<PlayerMovement>();
        enemySpawner = EnemySpawner.Instance;
        playerAnimator = GetComponentInChildren<Animator>();
        playerInput = GetComponent<PlayerInput>();
        playerShooting = GetComponent<PlayerShooting>();

        // Obtenemos la acción "Deflect" del Input Asset.
        if (playerInput != null)
        {
            deflectAction = playerInput.actions["Deflect"];
        }

        if (deflectTriggerObject != null)
        {
            deflectTriggerObject.SetActive(false);
        }
    }

    void OnEnable()
    {
        if (deflectAction != null)
        {
            deflectAction.performed += OnDeflectPressed;
        }
    }

    void OnDisable()
    {
        if (deflectAction != null)
        {
            deflectAction.performed -= OnDeflectPressed;
        }

        // A window cut short by deactivation is closed here as its coroutine would have closed
        // it, so the next press opens a new one.
        if (deflectCoroutine != null)
        {
            deflectCoroutine = null;
            IsDeflectActive = false;
            isSpecialAttackDeflect = false;
            if (deflectTriggerObject != null) deflectTriggerObject.SetActive(false);
            Collider2D playerCollider = GetComponent<Collider2D>();
            if (playerCollider != null) playerCollider.enabled = true;
        }
    }

    private void OnDeflectPressed(InputAction.CallbackContext context)
    {
        // Presses during an open window are ignored; the field is cleared only when the running
        // coroutine ends, so one window runs at a time for either entry point.
        if (deflectCoroutine == null)
        {
            deflectCoroutine = StartCoroutine(DeflectWindowCoroutine());
        }
    }

    /// <summary>
    /// Activa el Deflect of Destiny desde un script (usado por el ataque especial)
    /// </summary>
    public void TriggerDeflectFromScript()
    {
        // Shares the same coroutine slot as the button path, so a scripted deflect is skipped
        // while a normal window is open and vice versa.
        if (deflectCoroutine == null)
        {
            Debug.Log("<color=cyan>Deflect activado por script (Ataque Especial alternativo)</color>");
            deflectCoroutine = StartCoroutine(SpecialAttackDeflectCoroutine());
        }
    }

    /// <summary>
    /// Versión especial del deflect que se ejecuta durante el ataque especial
    /// </summary>
    private IEnumerator SpecialAttackDeflectCoroutine()
    {
        IsDeflectActive = true;
        // Read by BateMine while the window is open to scale hit-stop, shake, VFX and volume;
        // cleared at the end of this coroutine.
        isSpecialAttackDeflect = true; // Marcar que este deflect vino del ataque especial

        // Deshabilitar el Collider2D del jugador durante el deflect
        Collider2D playerCollider = GetComponent<Collider2D>();
        // Remembers the prior state so the collider is restored as it was, not forced on; if there
        // is no collider, nothing is restored.
        bool colliderWasEnabled = false;

        if (playerCollider != null)
        {
            colliderWasEnabled = playerCollider.enabled;
            playerCollider.enabled = false;
        }

        // Activar animación de deflect
        if (playerAnimator != null && !string.IsNullOrEmpty(batAnimationTrigger))
        {
            playerAnimator.SetTrigger(batAnimationTrigger);
        }

        // SFX especial para deflect del ataque especial
        if (deflectSFX != null && AudioManager.Instance != null)
        {
            // Reproducir sonido de deflect con volumen especial
            AudioManager.Instance.PlaySFXAtPoint(deflectSFX, transform.position, deflectSFXVolume * 1.2f);
        }

        // VFX especial en el jugador
        if (deflectVFX != null)
        {
            // Both instances are parented to the player, so they follow it during the window.
            Instantiate(deflectVFX, transform.position, transform.rotation, transform);

            // Instanciar un efecto adicional para el ataque especial
            Instantiate(deflectVFX, transform.position + Vector3.up * 0.5f, transform.rotation, transform);
        }

        // Activar collider de deflect
        if (deflectTriggerObject != null)
        {
            deflectTriggerObject.SetActive(true);
        }

        // Ventana de deflect más larga para el ataque especial
        float extendedDeflectDuration = deflectWindowDuration * 1.5f; // 50% más tiempo
        // With the default 0.2 s window this waits 0.3 s; WaitForSeconds uses scaled time, so
        // hit-stop can lengthen it.
        yield return new WaitForSeconds(extendedDeflectDuration);

        // Desactivar collider de deflect
        if (deflectTriggerObject != null)
        {
            deflectTriggerObject.SetActive(false);
        }

        // Restaurar el Collider2D del jugador
        if (playerCollider != null)
        {
            // If the object is disabled mid-window the coroutine stops before this, and OnDisable
            // closes the window.
            playerCollider.enabled = colliderWasEnabled;
        }

        IsDeflectActive = false;
        isSpecialAttackDeflect = false; // Resetear flag
        // Clearing this last reopens the slot checked by OnDeflectPressed and
        // TriggerDeflectFromScript.
        deflectCoroutine = null;

        Debug.Log("<color=cyan>Ataque Especial de Bateo completado</color>");
    }

    private IEnumerator DeflectWindowCoroutine()
    {
        IsDeflectActive = true;

        // Deshabilitar el Collider2D del jugador durante el deflect
        Collider2D playerCollider = GetComponent<Collider2D>();
        // Same restore rule as the special path: the collider returns to whatever state it had
        // when the window opened.
        bool colliderWasEnabled = false;

        if (playerCollider != null)
        {
            colliderWasEnabled = playerCollider.enabled;
            playerCollider.enabled = false;
        }

        if (playerAnimator != null && !string.IsNullOrEmpty(batAnimationTrigger))
        {
            playerAnimator.SetTrigger(batAnimationTrigger);
        }

        // Reproducir sonido del deflect
        if (deflectSFX != null && AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySFXAtPoint(deflectSFX, transform.position, deflectSFXVolume);
        }

        // Instanciar VFX en el jugador.
        if (deflectVFX != null)
        {
            Instantiate(deflectVFX, transform.position, transform.rotation, transform);
        }

        if (deflectTriggerObject != null)
        {
            deflectTriggerObject.SetActive(true);
        }

        // Scaled time, so a hit-stop triggered by a bat during the window stretches how long the
        // trigger stays on.
        yield return new WaitForSeconds(deflectWindowDuration);

        if (deflectTriggerObject != null)
        {
            deflectTriggerObject.SetActive(false);
        }

        // Restaurar el Collider2D del jugador
        if (playerCollider != null)
        {
            playerCollider.enabled = colliderWasEnabled;
        }

        IsDeflectActive = false;
        deflectCoroutine = null;
    }

    /// <summary>
    /// Método principal para batear cualquier objeto que implemente IBattable (mina o enemigo)
    /// </summary>
    /// <param name="objectToBat">El objeto que se va a batear</param>
    public void BateMine(IBattable objectToBat)
    {
        if (objectToBat == null) return;

        MonoBehaviour objectComponent = objectToBat as MonoBehaviour;
        // Bat effects and positions need a transform, so a non-MonoBehaviour IBattable is ignored.
        if (objectComponent == null) return;

        // Determinar si es un enemigo o una mina para aplicar efectos diferentes
        bool isEnemy = objectComponent.GetComponent<EnemyHealth>() != null;

        // Verificar si se puede batear
        if (isEnemy && !CanBatEnemy(objectComponent))
        {
            Debug.Log($"<color=red>No se puede batear enemigo {objectComponent.name}</color> - Restricciones no cumplidas");
            return;
        }

        // Registrar el bateo en el cooldown individual del enemigo
        if (isEnemy)
        {
            // Stamped before the target is chosen, so the cooldown starts even if no bat effects
            // follow.
            enemyBatCooldowns[objectComponent.gameObject] = Time.time;
        }

        // Determinar dirección: si hay target lockeado, ir hacia él; si no, hacia el enemigo más cercano
        Transform batTarget = null;
        // Lock-on wins over proximity; the closest enemy is measured from the batted object, not
        // from the player.
        if (playerMovement.IsLockOnActive && playerMovement.LockedOnEnemy != null)
        {
            batTarget = playerMovement.LockedOnEnemy;
        }
        else
        {
            // Si no hay target lockeado, buscar el enemigo más cercano
            GameObject closestEnemy = enemySpawner.GetClosestEnemy(objectComponent.transform.position);
            if (closestEnemy != null)
            {
                batTarget = closestEnemy.transform;
            }
        }

        bool batSucceeded = false;

        if (batTarget != null)
        {
            // Unity's overloaded null check also catches objects destroyed earlier in the same
            // frame.
            if (objectComponent != null && objectComponent.gameObject != null)
            {
                // Redirigir hacia el target
                objectToBat.Bat(batTarget);

                // Verificar si el objeto sigue existiendo después de ser bateado
                if (objectComponent != null && objectComponent.gameObject != null)
                {
                    // If Bat destroyed the object, effects are skipped because they read its
                    // position.
                    batSucceeded = true;
                }
            }
        }
        else if (objectComponent != null && objectComponent.gameObject != null)
        {
            // Si todavía no hay target, la mina rebotará hacia un lado aleatorio
            BounceObject(objectToBat, objectComponent);

            // Verificar si el objeto sigue existiendo después del rebote
            if (objectComponent != null && objectComponent.gameObject != null)
            {
                batSucceeded = true;
            }
        }

        // Procesar efectos visuales, de audio y de cámara del bateo exitoso
        if (batSucceeded)
        {
            // Multiplicador de efectos según el tipo de objetivo
            float effectMultiplier = isEnemy ? enemyBatEffectMultiplier : 1f;

            // BONUS para bateo de ataque especial
            if (isSpecialAttackDeflect)
            {
                // Stacks with the enemy multiplier: an enemy batted during the special deflect
                // gets 2.0 × 1.5 = 3.0, so a 0.08 s hit-stop becomes 0.24 s.
                effectMultiplier *= 1.5f; // 50% más efectos durante ataque especial
                Debug.Log("<color=gold>¡BATEO DE ATAQUE ESPECIAL!</color> Efectos aumentados aplicados.");
            }

            // Aplicar Hit Stop
            if (TimeManager.Instance != null && hitStopDuration > 0)
            {
                // Only duration scales here; hitStopDuration of zero or less disables hit-stop
                // entirely.
                TimeManager.Instance.DoHitStop(hitStopDuration * effectMultiplier);
            }

            // Aplicar Camera Shake
            if (CameraShake.Instance != null && shakeIntensity > 0)
            {
                // Both duration and intensity scale, e.g. a 3.0 multiplier gives 0.45 s at 0.6
                // intensity from the defaults.
                CameraShake.Instance.TriggerShake(shakeDuration * effectMultiplier, shakeIntensity * effectMultiplier);
            }

            // Aplicar Screen Flash
            if (playerShooting != null && enableScreenFlash)
            {
                playerShooting.TriggerScreenFlash();
            }

            // Spawn VFX
            if (batVFX != null)
            {
                Instantiate(batVFX, objectComponent.transform.position, Quaternion.identity);

                // VFX extra para ataque especial
                if (isSpecialAttackDeflect)
                {
                    Instantiate(batVFX, objectComponent.transform.position + Vector3.up * 0.3f, Quaternion.identity);
                }
            }

            // Reproducir sonido de bateo
            if (batSFX != null && AudioManager.Instance != null)
            {
                // Sonido más intenso para ataque especial
                float specialVolume = isSpecialAttackDeflect ? 1.3f : 1f;
                // The product can exceed 1, e.g. 1.0 × 1.3 = 1.3 during the special deflect.
                AudioManager.Instance.PlaySFXAtPoint(batSFX, objectComponent.transform.position, batSFXVolume * specialVolume);
            }

            // Incrementar contador
            totalObjectsBatted++;
        }
    }

    /// <summary>
    /// Verifica si un enemigo puede ser bateado según las restricciones configuradas
    /// </summary>
    private bool CanBatEnemy(MonoBehaviour enemyObject)
    {
        if (!canBatEnemies) return false;

        // Verificar cooldown individual por enemigo
        if (!allowMultipleBats && enemyBatCooldowns.ContainsKey(enemyObject.gameObject))
        {
            // With allowMultipleBats on, this whole check is skipped and the per-enemy cooldown
            // has no effect.
            float timeSinceLastBat = Time.time - enemyBatCooldowns[enemyObject.gameObject];
            if (timeSinceLastBat < perEnemyBatCooldown)
            {
                Debug.Log($"<color=yellow>Enemigo {enemyObject.name} en cooldown individual</color> ({perEnemyBatCooldown - timeSinceLastBat:F1}s restantes)");
                return false;
            }
        }

        // Verificar distancia máxima
        float distance = Vector3.Distance(transform.position, enemyObject.transform.position);
        // Distance is measured from the player to the enemy in 3D, so a z offset counts too.
        if (distance > maxEnemyBatDistance)
        {
            Debug.Log($"<color=yellow>Enemigo demasiado lejos para batear</color> ({distance:F1} > {maxEnemyBatDistance})");
            return false;
        }

        // Verificar que el enemigo tenga EnemyHealth (es justamente batable)
        if (enemyObject.GetComponent<EnemyHealth>() == null) return false;

        string multipleMessage = allowMultipleBats ? "Múltiples bateos permitidos" : "Cooldown individual OK";
        Debug.Log($"<color=green>✅ Enemigo {enemyObject.name} puede ser bateado</color> (distancia: {distance:F1}m, {multipleMessage})");

        return true;
    }

    /// <summary>
    /// Obtiene el número total de objetos bateados (para estadísticas y debug)
    /// </summary>
    public int GetTotalObjectsBatted()
    {
        return totalObjectsBatted;
    }

    /// <summary>
    /// Reinicia el contador de objetos bateados
    /// </summary>
    public void ResetBattingStats()
    {
        totalObjectsBatted = 0;
    }

    /// <summary>
    /// Limpia cooldowns de enemigos muertos para evitar memory leaks
    /// </summary>
    private void CleanupDestroyedEnemyCooldowns()
    {
        // Implementación simple sin LINQ
        List<GameObject> destroyedKeys = new List<GameObject>();

        // Identificar enemigos destruidos
        foreach (var kvp in enemyBatCooldowns)
        {
            // Destroyed GameObjects compare equal to null through Unity's operator, so dead
            // entries are found this way.
            if (kvp.Key == null)
            {
                destroyedKeys.Add(kvp.Key);
            }
        }

        // Limpiar enemigos destruidos del diccionario
        foreach (var key in destroyedKeys)
        {
            // Removal happens after the loop because changing a Dictionary while enumerating it
            // throws.
            enemyBatCooldowns.Remove(key);
        }
    }

    // Limpieza periódica de cooldowns para evitar memory leaks
    void Update()
    {
        // Limpiar cooldowns de enemigos destruidos cada 5 segundos
        if (Time.time % 5f < Time.deltaTime)
        {
            // Runs on the first frame after each multiple of 5 s; the remainder falls below
            // deltaTime about once per period, and a long frame can skip one.
            CleanupDestroyedEnemyCooldowns();
        }
    }

    /// <summary>
    /// Redirige las minas en una dirección aleatoria cuando no hay un target lockeado.
    /// </summary>
    /// <param name="objectToBat">El objeto que implementa IBattable.</param>
    /// <param name="monoBehaviour">El componente MonoBehaviour del objeto.</param>
    private void BounceObject(IBattable objectToBat, MonoBehaviour monoBehaviour)
    {
        // Algorithm: Bounce the object in a random direction away from the player
        Vector2 directionFromPlayer = ((Vector2)monoBehaviour.transform.position - (Vector2)transform.position).normalized;

        // Create a random angle variation (-60 to 60 degrees)
        float randomAngle = Random.Range(-60f, 60f);
        // Rotates the away-from-player direction by up to ±60° about z; if the object sits exactly
        // on the player the direction is zero and so is the result.
        Vector2 randomDirection = Quaternion.Euler(0, 0, randomAngle) * directionFromPlayer;

        // Set the new destination far away in the random direction
        Vector3 randomDestination = monoBehaviour.transform.position + (new Vector3(randomDirection.x, randomDirection.y, 0) * 20f);

        // Create a temporary target GameObject at the random destination
        GameObject tempTarget = new GameObject("TempBounceTarget");
        // Placed 20 units out so the object keeps heading in that direction instead of arriving
        // quickly.
        tempTarget.transform.position = randomDestination;

        // Use the existing Bat method with the temporary target
        objectToBat.Bat(tempTarget.transform);

        // Clean up the temporary target after a short delay
        StartCoroutine(DestroyTempTargetCoroutine(tempTarget));
    }

    /// <summary>
    /// Coroutine to destroy the temporary target after the mine has been redirected.
    /// </summary>
    /// <param name="tempTarget">The temporary target GameObject to destroy.</param>
    private IEnumerator DestroyTempTargetCoroutine(GameObject tempTarget)
    {
        // Wait a short time to allow the mine to start moving toward the target
        yield return new WaitForEndOfFrame();

        if (tempTarget != null)
        {
            // Destroyed at the end of the frame, so Bat must take what it needs from the target
            // within that frame.
            Destroy(tempTarget);
        }
    }

}
