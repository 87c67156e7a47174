/*
 * Drives a mine that sits idle until the player comes within range, charges in place with a shake,
 * then chases the player and explodes on contact. Update runs a state machine over MineState, and
 * ChargeSequence moves it from Charging to Seeking. A call to Bat redirects it toward an enemy, or
 * toward a bounce point it then flies past in a straight line. Collisions hurt the player only
 * while Seeking and hurt enemies only while Batted. There are three ways to die: Die plays
 * effects, DieFromSpecialAttack plays stronger ones, and SilentDeath removes the mine with no
 * effects once it leaves the screen. All three share the isDead guard.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(Rigidbody2D), typeof(CircleCollider2D))]
public class HomingMine : MonoBehaviour, IBattable, IDamageable
{
    /// <summary>
    /// Charging has no case in Update's switch, so the mine holds still while ChargeSequence runs.
    /// </summary>
    public enum MineState { Idle, Charging, Seeking, Batted, Bounced }
    private MineState _currentState = MineState.Idle;
    
    [Header("Behavior")]
    [Tooltip("Radio en el que la mina detecta al jugador para empezar a cargarse.")]
    [SerializeField] private float activationRadius = 8f;
    [Tooltip("Tiempo en segundos que la mina se carga antes de lanzarse.")]
    [SerializeField] private float chargeDuration = 0.5f;
    [Tooltip("Velocidad a la que la mina persigue a su objetivo. Es un movimiento directo y agresivo.")]
    [SerializeField] private float seekSpeed = 7f;
    [Tooltip("Daño que hace la mina al explotar.")]
    [SerializeField] private int damage = 20;

    [Header("Health")]
    [Tooltip("Vida máxima de la mina. Si recibe daño, puede ser destruida antes de explotar.")]
    [SerializeField] private float maxHealth = 50f;
    /// <summary>
    /// Filled from maxHealth in Awake, so an inspector change to maxHealth applies to each new
    /// mine.
    /// </summary>
    private float currentHealth;
    /// <summary>
    /// Set once by any of the three death paths; it stops Update and makes every later death or
    /// damage call return at once.
    /// </summary>
    private bool isDead = false;
    
    [Header("Batted State Settings")]
    [Tooltip("Velocidad de la mina cuando es bateada hacia un enemigo.")]
    [SerializeField] private float battedSpeed = 15f;
    [Tooltip("Color de la estela del afterimage cuando la mina es bateada.")]
    [SerializeField] private Color battedAfterimageColor = Color.cyan;
    [Tooltip("Frecuencia de spawn del afterimage (imágenes por segundo).")]
    [SerializeField] private float afterimageSpawnRate = 25f;
    [Tooltip("Tiempo de vida de cada imagen de la estela.")]
    [SerializeField] private float afterimageLifetime = 0.2f;
    [Tooltip("El prefab del afterimage para usar cuando la mina es bateada.")]
    [SerializeField] private GameObject afterimagePrefab;
    
    [Header("Effects")]
    [SerializeField] private GameObject chargeVFX;
    [SerializeField] private GameObject explosionVFX;
    [SerializeField] private GameObject cutPrefab;
    [SerializeField] private AudioClip chargeSFX;
    [SerializeField] private AudioClip explosionSFX;

    [Header("Camera Shake")]
    [SerializeField] private float chargeShakeMagnitude = 0.05f;
    [SerializeField] private float chargeShakeDuration = 0.2f;
    [SerializeField] private float explosionShakeMagnitude = 0.15f;
    [SerializeField] private float explosionShakeDuration = 0.2f;
    
    [Header("Interaction Layers")]
    [SerializeField] private LayerMask playerLayer;
    [SerializeField] private LayerMask enemyLayer;
    
    [Header("Off-Screen Management")]
    [Tooltip("Margen extra fuera de la pantalla antes de silent death (en unidades)")]
    [SerializeField] private float offScreenMargin = 5f;
    [Tooltip("¿Activar silent death automático cuando sale de pantalla?")]
    [SerializeField] private bool enableOffScreenCleanup = true;
    
    [Header("Debug")]
    [Tooltip("Mostrar información de debug sobre off-screen detection")]
    [SerializeField] private bool enableDebug = false;

    /// <summary>
    /// The transform the mine moves toward. It is the player while Seeking and the batted target
    /// otherwise, and null once a bounce target has been reached.
    /// </summary>
    private Transform currentTarget;
    private Transform playerTransform;
    /// <summary>
    /// Zero means there is no straight-line bounce to continue once currentTarget is cleared.
    /// </summary>
    private Vector3 bounceDirection;
    private Coroutine chargeShakeCoroutine;
    private CircleCollider2D circleCollider;
    private SpriteRenderer spriteRenderer;
    /// <summary>
    /// Holds every afterimage spawned so a death can destroy them all; images drop out early only
    /// through RemoveAfterimage.
    /// </summary>
    private List<GameObject> activeAfterimages = new List<GameObject>(); // Lista para manejar los afterimages
    private Coroutine afterimageCoroutine;
    
    // Off-screen detection
    private Camera mainCamera;
    private Vector2 screenBounds;
    /// <summary>
    /// Stays false until the mine has been inside the expanded viewport once, so mines spawned
    /// off-screen are not culled before they enter.
    /// </summary>
    private bool hasBeenOnScreen = false;

    public MineState currentState => _currentState;

    private void Awake()
    {
        circleCollider = GetComponent<CircleCollider2D>();
        // May be null; afterimages are then still instantiated but never initialized with a
        // sprite.
        spriteRenderer = GetComponent<SpriteRenderer>();
        
        // Init health
        currentHealth = maxHealth;
        
        if (circleCollider != null)
        {
            // Usar colisión normal en lugar de trigger para mayor fiabilidad
            circleCollider.isTrigger = false;
            // With this collider solid, OnTriggerEnter2D still fires against colliders that are
            // triggers and OnCollisionEnter2D against solid ones, and both feed HandleCollision.
            Debug.Log("[HomingMine] Collider configurado como NORMAL para soportar detección híbrida (Trigger + Collision).");
            
            // Log de configuración de capas para debugging
            Debug.Log($"[HomingMine] PlayerLayer configurado: {playerLayer.value}, EnemyLayer: {enemyLayer.value}");
        }

        // Looked up only once; without a tagged player, playerTransform stays null and the Idle
        // case never activates the mine.
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player != null)
        {
            playerTransform = player.transform;
            Debug.Log($"[HomingMine] Jugador encontrado en la capa: {player.layer} ({LayerMask.LayerToName(player.layer)})");
        }
        else
        {
            Debug.LogError("[HomingMine] ¡No se encontró el jugador con tag 'Player'!");
        }
        
        // Inicializar sistema de off-screen detection
        InitializeOffScreenDetection();
    }

    /// <summary>
    /// Stops only the two coroutines whose handles are kept.
    /// </summary>
    private void OnDisable()
    {
        if (chargeShakeCoroutine != null)
        {
            StopCoroutine(chargeShakeCoroutine);
        }
        if (afterimageCoroutine != null)
        {
            StopCoroutine(afterimageCoroutine);
        }
    }

    private void Update()
    {
        // Check if already dead to prevent double-death
        if (isDead) return;
        
        // Check off-screen bounds para silent death
        if (enableOffScreenCleanup)
        {
            CheckOffScreenBounds();
        }
        
        switch (_currentState)
        {
            case MineState.Idle:
                // Strict comparison: with radius 8, a player at 7.9 units starts charging but one
                // at exactly 8 does not.
                if (playerTransform != null && Vector2.Distance(transform.position, playerTransform.position) < activationRadius)
                {
                    // The state changes before the coroutine starts, so the Idle check cannot
                    // start a second ChargeSequence on a later frame.
                    _currentState = MineState.Charging;
                    StartCoroutine(ChargeSequence());
                }
                break;

            case MineState.Seeking:
                if (currentTarget != null)
                {
                    // MoveTowards never overshoots: at 7 units/s and 60 fps each step is about
                    // 0.117 units, clamped to the remaining distance.
                    transform.position = Vector2.MoveTowards(transform.position, currentTarget.position, seekSpeed * Time.deltaTime);
                }
                else
                {
                    // The target transform is gone, for example the player was destroyed, so the
                    // mine blows up in place.
                    Explode();
                }
                break;

            case MineState.Batted:
                if (currentTarget != null)
                {
                    // Contact with the enemy is resolved in HandleCollision; this case only moves
                    // the mine.
                    transform.position = Vector2.MoveTowards(transform.position, currentTarget.position, battedSpeed * Time.deltaTime);
                }
                else
                {
                    Explode();
                }
                break;
                
            case MineState.Bounced:
                if (currentTarget != null)
                {
                    // Flies to the bounce point first; within 0.1 units it switches to the
                    // straight-line branch below.
                    Vector3 previousPosition = transform.position;
                    transform.position = Vector2.MoveTowards(transform.position, currentTarget.position, battedSpeed * Time.deltaTime);
                    if (Vector2.Distance(transform.position, currentTarget.position) < 0.1f)
                    {
                        // Taken from the position before this frame's step, which may have landed
                        // exactly on the target; it is normalized and only its heading matters.
                        bounceDirection = (currentTarget.position - previousPosition).normalized;
                        currentTarget = null;
                    }
                }
                else if (bounceDirection != Vector3.zero)
                {
                     transform.position += bounceDirection * battedSpeed * Time.deltaTime;
                }
                break;
        }
    }

    private IEnumerator ChargeSequence()
    {
        if (chargeVFX != null) chargeVFX.SetActive(true);
        if (chargeSFX != null) AudioManager.Instance?.PlaySFXAtPoint(chargeSFX, transform.position);
        // The shake runs alongside the charge wait; with the defaults it lasts 0.2 s of the 0.5 s
        // charge.
        if (chargeShakeMagnitude > 0) chargeShakeCoroutine = StartCoroutine(ShakePosition());

        yield return new WaitForSeconds(chargeDuration);

        if (chargeVFX != null) chargeVFX.SetActive(false);
        // Stopped only when chargeShakeDuration outlasts chargeDuration; otherwise it has already
        // ended.
        if (chargeShakeCoroutine != null) StopCoroutine(chargeShakeCoroutine);

        // Bat calls StopAllCoroutines, so after a bat this switch to Seeking never happens.
        _currentState = MineState.Seeking;
        currentTarget = playerTransform;
        Debug.Log("¡Mina cargada! Persiguiendo al jugador.");
    }
    
    private IEnumerator ShakePosition()
    {
        // Jitters around the position captured at the start and restores it when its loop ends.
        Vector3 originalPosition = transform.position;
        float elapsed = 0.0f;

        while (elapsed < chargeShakeDuration)
        {
            float x = UnityEngine.Random.Range(-1f, 1f) * chargeShakeMagnitude;
            float y = UnityEngine.Random.Range(-1f, 1f) * chargeShakeMagnitude;
            transform.position = originalPosition + new Vector3(x, y, 0f);
            elapsed += Time.deltaTime;
            yield return null;
        }

        transform.position = originalPosition;
    }

    /// <summary>
    /// Stops the charge sequence and shake, and also the afterimage coroutine, whose handle is
    /// cleared so the trail starts again below.
    /// </summary>
    public void Bat(Transform newTarget)
    {
        StopAllCoroutines();
        afterimageCoroutine = null;
        if (chargeVFX != null) chargeVFX.SetActive(false);

        // Verificar si es un objetivo de rebote temporal
if (newTarget != null && newTarget.name.Contains("TempBounceTarget"))
{
    // A target whose name contains TempBounceTarget is treated as a bounce point, not something to
    // hit.
    Debug.Log($"<color=cyan>¡MINA REBOTANDO!</color> Dirección de rebote hacia: {newTarget.position}");
    _currentState = MineState.Bounced;
    // A first heading only; Update recomputes bounceDirection when the mine reaches the point.
    bounceDirection = (newTarget.position - transform.position).normalized;
}
else // Es un bateo normal o un ataque desde Enemigo3
{
    Debug.Log("¡Mina bateada! Nuevo objetivo: " + newTarget.name);
    _currentState = MineState.Batted;
    // Clearing the heading stops a leftover bounce from taking over if this target later
    // disappears, though Batted then explodes instead.
    bounceDirection = Vector3.zero; // Anular rebote anterior
}

        // Set in both branches: Batted homes on it, and Bounced flies to it before going straight.
        currentTarget = newTarget;

        // Iniciar el sistema de afterimage
        if (afterimagePrefab != null && afterimageCoroutine == null)
        {
            // The handle was cleared above, so a fresh trail starts on every bat when a prefab is
            // assigned.
            afterimageCoroutine = StartCoroutine(SpawnAfterimagesCoroutine());
        }
    }

    public void Explode()
    {
        // Every explosion, whether from contact, a lost target or health reaching zero, goes
        // through Die.
        Die();
    }

    private IEnumerator SpawnAfterimagesCoroutine()
    {
        float spawnInterval = 1f / afterimageSpawnRate;
        float timer = 0f;

        while (true) // Se detiene cuando muere
        {   
            // The timer starts at 0, so the first image appears on the frame the trail starts; the
            // loop only ends when coroutines are stopped or the mine is destroyed.
            timer -= Time.deltaTime;
            if (timer <= 0f)
            {
                timer = spawnInterval;
                CreateAfterimage();
            }
            yield return null;
        }
    }

    private void CreateAfterimage()
    {
        // Spawned at the mine's current pose, so a row of them traces the flight path.
        GameObject afterimageObj = Instantiate(afterimagePrefab, transform.position, transform.rotation);
        activeAfterimages.Add(afterimageObj);
        AfterimageController controller = afterimageObj.GetComponent<AfterimageController>();
        if (controller != null && spriteRenderer != null)
        {
            // Lets an image remove itself from activeAfterimages when it is destroyed; images
            // without the controller stay listed until the mine dies.
            controller.OnAfterimageDestroyed += RemoveAfterimage;
            controller.Initialize(spriteRenderer.sprite, afterimageLifetime, battedAfterimageColor, spriteRenderer.color.a);
        }
    }
    
    public void RemoveAfterimage(GameObject imageToRemove)
    {
        if (imageToRemove != null)
        {
            // List.Remove does nothing if the image is no longer listed.
            activeAfterimages.Remove(imageToRemove);
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        HandleCollision(other.gameObject, "Trigger");
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        HandleCollision(collision.gameObject, "Collision");
    }

    /// <summary>
    /// Only two state and layer pairs do anything; contacts while Idle, Charging or Bounced are
    /// ignored.
    /// </summary>
    private void HandleCollision(GameObject otherGameObject, string detectionType)
    {
        // Turned into a single bit to test against the masks: layer 8 gives 1 << 8 = 256, which
        // passes if bit 256 is set in the mask.
        int otherLayer = otherGameObject.layer;

        // --- LÓGICA DE DAÑO AL JUGADOR ---
        if (_currentState == MineState.Seeking && ((1 << otherLayer) & playerLayer) != 0)
        {
            // Usamos GetComponentInParent<IDamageable>() para encontrar al componente sin importar la jerarquía.
            IDamageable damageable = otherGameObject.GetComponentInParent<IDamageable>();
            if (damageable != null)
            {
                // Llama a TakeDamage aunque el collider sea hijo del que tiene el script.
                damageable.TakeDamage(damage, transform.position);
            }
            
            // The mine explodes on player contact whether or not an IDamageable was found.
            Explode();
        }
        // --- LÓGICA DE DAÑO AL ENEMIGO ---
        else if (_currentState == MineState.Batted && ((1 << otherLayer) & enemyLayer) != 0)
        {
            Debug.Log("[HomingMine] CONDICIÓN CUMPLIDA: Estado es Batted y la capa es la del enemigo.");
            
            IDamageable damageable = otherGameObject.GetComponentInParent<IDamageable>();
            if (damageable != null)
            {
                Debug.Log($"[HomingMine] ¡IDamageable encontrado en {damageable}! Aplicando daño.");
                // Llama a TakeDamage aunque el collider sea hijo del que tiene el script.
                damageable.TakeDamage(damage, transform.position);
            }
            else
            {
                Debug.LogError("[HomingMine] ¡ERROR! Se esperaba un componente IDamageable en los padres de '" + otherGameObject.name + "', pero no se encontró.");
            }
            
            // The mine explodes even when the enemy had no IDamageable.
            Explode();
        }
    }
    
    // Métodos IDamageable implementation
    public void TakeDamage(float damageAmount, Vector3 hitPoint = default, Vector3 knockbackDirection = default, float knockbackForce = 0f, bool projectileHaltsMomentum = false, GameObject damageSource = null)
    {
        // Only damageAmount is used; the hit point, knockback and source arguments are ignored.
        if (isDead) return;
        
        // With 50 health, hits of 30 and 30 leave 20 and then -10, and the second hit calls Die.
        currentHealth -= damageAmount;
        Debug.Log($"HomingMine took {damageAmount} damage, health remaining: {currentHealth}");

        if (currentHealth <= 0)
        {
            Die();
        }
    }
    
    public void Die()
    {
        // Both this check and Destroy are needed, because Destroy takes effect only at the end of
        // the frame and other callbacks may still run.
        if (isDead) return; // Prevent double-death
        
        isDead = true;

        // Limpiar afterimages
        foreach (GameObject img in activeAfterimages)
        {
            // Null entries are skipped because images may already have destroyed themselves.
            if (img != null) Destroy(img);
        }
        activeAfterimages.Clear();

        if (explosionVFX != null)
        {
            Instantiate(explosionVFX, transform.position, Quaternion.identity);
        }

        if (explosionSFX != null && AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySFXAtPoint(explosionSFX, transform.position);
        }

        if (CameraShake.Instance != null)
        {
            CameraShake.Instance.TriggerShake(explosionShakeDuration, explosionShakeMagnitude);
        }

        // Explosion damage is not area-based here; only the contact in HandleCollision deals
        // damage.
        Destroy(gameObject);
    }
    
    /// <summary>
    /// Same teardown as Die, but it spawns cutPrefab when one is assigned and shakes harder.
    /// </summary>
    public void DieFromSpecialAttack()
    {
        if (isDead) return;
        
        isDead = true;
        
        Debug.Log($"<color=cyan>¡MINA CORTADA POR SPECIAL ATTACK!</color> {gameObject.name}");
        
        // Limpiar afterimages
        foreach (GameObject img in activeAfterimages)
        {
            if (img != null) Destroy(img);
        }
        activeAfterimages.Clear();
        
        // Especial de corte - puede tener efecto visual diferente
        if (cutPrefab != null)
        {
            // Uses the mine's rotation rather than identity, so the cut effect keeps the mine's
            // orientation.
            Instantiate(cutPrefab, transform.position, transform.rotation);
        }
        else if (explosionVFX != null)
        {
            Instantiate(explosionVFX, transform.position, Quaternion.identity);
        }
        
        // Efecto de sonido especial para corte
        if (explosionSFX != null && AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySFXAtPoint(explosionSFX, transform.position);
        }
        
        // Camera shake más fuerte por ser ataque especial
        if (CameraShake.Instance != null)
        {
            // With the defaults this shakes for 0.2 × 1.2 = 0.24 s at 0.15 × 1.3 = 0.195.
            CameraShake.Instance.TriggerShake(explosionShakeDuration * 1.2f, explosionShakeMagnitude * 1.3f);
        }
        
        Destroy(gameObject);
    }
    
    // =================================================================================
    // SILENT DEATH - Sistema de limpieza fuera de pantalla
    // =================================================================================
    
    public void SilentDeath()
    {
        // Silent death SOLO para off-screen cleanup (sin efectos visuales/audio)
        if (isDead) return;
        
        // Marked dead before anything else, so a pending CheckInvisibilityDeath or a later Update
        // does nothing.
        isDead = true;
        
        if (enableDebug && Application.isEditor)
        {
            Debug.Log($"[HomingMine] Silent Death ejecutado en {gameObject.name} - Fuera de pantalla");
        }
        
        // Limpiar afterimages sin efectos
        CleanupAfterimages();
        
        // Detener todas las coroutines
        StopAllCoroutines();
        
        // Destruir inmediatamente sin efectos
        Destroy(gameObject);
    }
    
    // =================================================================================
    // OFF-SCREEN DETECTION METHODS
    // =================================================================================
    
    private void InitializeOffScreenDetection()
    {
        // Obtener cámara principal
        mainCamera = Camera.main;
        // Without a main camera, the viewport check cannot run.
        if (mainCamera == null)
        {
            Debug.LogWarning("[HomingMine] No se encontró Camera.main - Silent death deshabilitado");
            // Clearing the flag also makes OnBecameInvisible and CheckInvisibilityDeath skip,
            // turning off both cleanup paths.
            enableOffScreenCleanup = false;
            return;
        }
        
        // Calcular bounds de pantalla una vez
        UpdateScreenBounds();
    }
    
    private void UpdateScreenBounds()
    {
        if (mainCamera == null) return;
        
        // Obtener bounds en world coordinates
        Vector3 bottomLeft = mainCamera.ViewportToWorldPoint(new Vector3(0, 0, mainCamera.nearClipPlane));
        Vector3 topRight = mainCamera.ViewportToWorldPoint(new Vector3(1, 1, mainCamera.nearClipPlane));
        
        // Holds the visible world size plus the margin on each side: a 17.8 × 10 view with margin
        // 5 gives 27.8 × 20.
        screenBounds = new Vector2(
            topRight.x - bottomLeft.x + (offScreenMargin * 2),
            topRight.y - bottomLeft.y + (offScreenMargin * 2)
        );
    }
    
    private void CheckOffScreenBounds()
    {
        // SilentDeath can clear enableOffScreenCleanup's effect indirectly through isDead, but
        // this flag check also covers InitializeOffScreenDetection turning it off.
        if (mainCamera == null || !enableOffScreenCleanup) return;
        
        // Verificar si está completamente fuera de pantalla (incluyendo margen)
        Vector3 viewportPos = mainCamera.WorldToViewportPoint(transform.position);
        
        // Si está fuera de los bounds expandidos (incluyendo margen)
        bool isOutsideScreen = viewportPos.x < -offScreenMargin/10f || 
                              viewportPos.x > 1 + offScreenMargin/10f || 
                              viewportPos.y < -offScreenMargin/10f || 
                              viewportPos.y > 1 + offScreenMargin/10f ||
                              viewportPos.z <= 0; // También verificar si está detrás de la cámara
        
        // With a margin of 5, the limits are -0.5 and 1.5 in viewport units, so the mine dies half
        // a screen beyond any edge; z of 0 or less means it is at or behind the camera plane.
        if (isOutsideScreen)
        {
            // Mines that start outside the expanded view are left alone until they have been seen.
            if (hasBeenOnScreen)
            {
                SilentDeath();
            }
        }
        else
        {
            // Never reset, so after one sighting any later exit counts.
            hasBeenOnScreen = true;
        }
    }
    
    private void CleanupAfterimages()
    {
        foreach (GameObject img in activeAfterimages)
        {
            if (img != null) Destroy(img);
        }
        activeAfterimages.Clear();
        
        // The coroutine is stopped here as well as by StopAllCoroutines in SilentDeath, and its
        // handle is cleared.
        if (afterimageCoroutine != null)
        {
            StopCoroutine(afterimageCoroutine);
            afterimageCoroutine = null;
        }
    }
    
    // Backup: OnBecameInvisible para Main Camera solamente
    private void OnBecameInvisible()
    {
        // Fires when the renderer is no longer seen by any camera; the kill is delayed 2 s and
        // cancelled by OnBecameVisible.
        if (enableOffScreenCleanup && hasBeenOnScreen && !isDead)
        {
            // Debounce para evitar false positives
            Invoke(nameof(CheckInvisibilityDeath), 2f);
        }
    }

    // Back on screen within the two seconds: the pending check is dropped.
    private void OnBecameVisible()
    {
        CancelInvoke(nameof(CheckInvisibilityDeath));
    }
    
    private void CheckInvisibilityDeath()
    {
        // Rechecked because the mine may have died by another path during the delay.
        if (!isDead && enableOffScreenCleanup)
        {
            SilentDeath();
        }
    }
}
