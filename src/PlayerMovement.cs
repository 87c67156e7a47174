/*
 * Moves a 2D player ship every frame and runs its dash, lock-on and engine-flame visuals. Move
 * input comes from the Input System message methods and from SetMoveInput. The ship moves by a
 * speed taken from PlayerStats, and LateUpdate clamps it to the camera view. Update runs a fixed
 * order: choose the input, track the lock-on, advance the dash, count down the ghost, move only
 * when not dashing and movement is on, tick the cooldown, then update the flame from the velocity
 * just computed. PerformDash starts the timers, intangibility, afterimages and a ghost object, and
 * HandleDashState ends the dash. Knockback turns movement off while it lerps the position, then
 * restores the previous canMove flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// These attributes make the editor add the listed components alongside this script; Awake still
/// logs an error if the PlayerHealth or SpriteRenderer lookup comes back null.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(PlayerHealth))]
[RequireComponent(typeof(Collider2D))]
[RequireComponent(typeof(SpriteRenderer))]
[RequireComponent(typeof(PlayerStats))]
public class PlayerMovement : MonoBehaviour
{
    // --- Properties ---
    public bool CanControlRotation => _canControlRotation;
    /// <summary>
    /// Written only by MovePlayer and SetMovementEnabled, so during a dash it keeps the last
    /// walking value, and after movement is disabled it reads zero.
    /// </summary>
    public Vector3 CurrentVelocity => currentVelocity;
    /// <summary>
    /// A non-zero joystick vector takes priority over keyboard or gamepad input; HandleInput
    /// chooses between them each frame.
    /// </summary>
    public Vector2 CurrentMoveInput => currentMoveInput;
    public bool IsLockOnActive => isLockOnActive;
    public Transform LockedOnEnemy => lockedOnEnemy;

    [Header("Movement")]
    [Header("Dash")]
    [SerializeField] private float dashSpeed = 15f;
    /// <summary>
    /// Times both the dash translation in HandleDashState and the wait before
    /// EndDashIntangibilityMaybe clears intangibility.
    /// </summary>
    [SerializeField] private float dashDuration = 0.2f;
    [SerializeField] private float dashCooldown = 1f;
    /// <summary>
    /// Instantiated at the start of each moving dash and destroyed by HandleGhostState after
    /// ghostDuration seconds.
    /// </summary>
    [SerializeField] private GameObject ghostPrefab;
    [SerializeField] private float ghostDuration = 0.5f;
    [Tooltip("Nombre exacto de la Layer para el GhostCollider cuando está activo. Debe existir en Tags and Layers.")]
    [SerializeField] private string playerGhostLayerName = "PlayerGhostActive";

    [Header("Dash Camera Push")]
    [SerializeField] private float dashPushIntensity = 0.2f;
    [SerializeField] private float dashPushDuration = 0.15f;

    [Header("Dash Afterimage Effect")]
    [SerializeField] private GameObject afterimagePrefab;
    /// <summary>
    /// Afterimages per second; the spawn interval is its reciprocal, so 15 gives one about every
    /// 0.067 seconds. Afterimages spawn only when this is above zero.
    /// </summary>
    [SerializeField] private float afterimageSpawnRate = 15f;
    [SerializeField] private float afterimageLifetime = 0.3f;
    /// <summary>
    /// Passed to each afterimage together with the player sprite's current alpha.
    /// </summary>
    [SerializeField] private Color afterimageColor = Color.blue;

    [Header("Dash Effects")]
    [SerializeField] private GameObject dashStartEffectPrefab;
    [SerializeField] private GameObject dashEndEffectPrefab;

    [Tooltip("Lista de sonidos para el dash. Se elegirá uno al azar.")]
    [SerializeField] private List<AudioClip> dashSounds = new List<AudioClip>();

    [Header("Engine Flame Effect (Optional)")]
    [SerializeField] private ParticleSystem engineFlameParticles;
    [SerializeField] private float minFlameLifetime = 0.1f;
    /// <summary>
    /// The flame lifetime is interpolated between these two values according to vertical velocity
    /// when no override is active.
    /// </summary>
    [SerializeField] private float maxFlameLifetime = 0.5f;

    [Header("Engine Flame Plasticity")]
    [Tooltip("En grados, cuánto se inclina la llama al moverse lateralmente a máxima velocidad.")]
    [SerializeField] private float flameMaxTiltAngle = 25f;
    [Tooltip("Ratio de emisión de partículas base cuando la nave está quieta.")]
    [SerializeField] private float baseEmissionRate = 20f;
    [Tooltip("Cuántas partículas extra se emiten por segundo al ir a máxima velocidad.")]
    [SerializeField] private float extraEmissionAtMaxSpeed = 50f;
    [Tooltip("Multiplicador para el tamaño de la partícula a máxima velocidad. Ej: 1.5 lo hace 50% más grande.")]
    [SerializeField] private float sizeMultiplierAtMaxSpeed = 1.5f;

    [Header("Lock-On")]
    [Tooltip("El tag que identifica a los enemigos que se pueden fijar.")]
    [SerializeField] private string lockOnTag = "Enemy";
    [SerializeField] private GameObject lockOnReticlePrefab;
    /// <summary>
    /// Caps the turn toward the target; at 60 frames per second, 720 allows 12 degrees per frame.
    /// </summary>
    [SerializeField] private float lockOnRotationSpeed = 720f; // Grados por segundo
    /// <summary>
    /// Added to the target's position whenever the reticle is placed or moved.
    /// </summary>
    [SerializeField] private Vector3 reticleOffset = new Vector3(0, 0.5f, 0);
    /// <summary>
    /// Set by SetEngineFlameOverride; it replaces only the speed-based lifetime, while emission,
    /// size and tilt keep following speed.
    /// </summary>
    private float _overrideFlameLifetime = 0.1f; // Valor por defecto si no se especifica
    private bool _isEngineFlameOverridden = false;
    /// <summary>
    /// Captured in Awake from the particle start size and used as the base for the size
    /// interpolation.
    /// </summary>
    private float _originalStartSize;
    private Camera mainCamera;
    /// <summary>
    /// Written by SetMoveInput already clamped to length 1, while keyboardGamepadInput comes
    /// unchanged from OnMove.
    /// </summary>
    private Vector2 joystickInput = Vector2.zero;
    private Vector2 keyboardGamepadInput = Vector2.zero;
    private Vector2 currentMoveInput = Vector2.zero;
    private Vector3 currentVelocity = Vector3.zero;
    private bool canMove = true;
    /// <summary>
    /// World-space corners of the camera view, computed once in Awake by InitializeBounds.
    /// </summary>
    private Vector2 minBounds;
    private Vector2 maxBounds;
    /// <summary>
    /// Half-size of the collider, so clamping keeps the whole ship inside the bounds rather than
    /// just its pivot.
    /// </summary>
    private Vector2 playerExtent;
    private bool isDashing = false;
    /// <summary>
    /// Remaining dash time; the dash ends when it reaches zero or below.
    /// </summary>
    private float dashTimer = 0f;
    private Vector2 dashDirection = Vector2.zero;
    /// <summary>
    /// Seconds until another dash is allowed; PerformDash refuses while it is above zero.
    /// </summary>
    private float dashCooldownTimer = 0f;
    private GameObject ghostInstance;
    private float ghostTimer = 0f;
    private bool _canControlRotation = true;
    private PlayerHealth playerHealth;
    private SpriteRenderer spriteRenderer;
    private PlayerStats playerStats;
    private PauseManager pauseManager;
    private EnemySpawner enemySpawner;
    private Coroutine spawnAfterimagesCoroutine;
    /// <summary>
    /// Holds the spawned afterimages; entries are removed through the RemoveAfterimage callback.
    /// </summary>
    private List<GameObject> activeAfterimages = new List<GameObject>();
    private Coroutine _knockbackCoroutine;
    /// <summary>
    /// canMove as it was before the running knockback, so a replacing knockback can restore it.
    /// </summary>
    private bool _canMoveBeforeKnockback = true;
    /// <summary>
    /// Mirrors the lock-on button, while isLockOnActive is true only after a target has been
    /// acquired.
    /// </summary>
    private bool lockOnInputHeld = false;
    private bool isLockOnActive = false;
    private Transform lockedOnEnemy = null;
    private PlayerShooting playerShooting;
    /// <summary>
    /// The reticle is a separate scene object owned by this component; DeactivateLockOn and
    /// OnDestroy destroy it.
    /// </summary>
    private GameObject currentReticleInstance;
    private void Awake()
    {
        // Cached once; IsTargetVisible and InitializeBounds both depend on this camera.
        mainCamera = Camera.main;
        if (mainCamera == null)
        {
            Debug.LogError("PlayerMovement: ¡Camera.main es NULA! El Lock-On no puede funcionar.", this);
        }

        playerHealth = GetComponent<PlayerHealth>();
        if (playerHealth == null)
        {
            Debug.LogError("PlayerMovement requires a PlayerHealth component on the same GameObject!");
        }
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
        {
            Debug.LogError("PlayerMovement requires a SpriteRenderer!");
        }
        if (afterimagePrefab == null)
        {
            Debug.LogWarning("PlayerMovement: Afterimage Prefab not assigned.");
        }
        playerStats = GetComponent<PlayerStats>();
        pauseManager = FindObjectOfType<PauseManager>();
        enemySpawner = FindObjectOfType<EnemySpawner>();
        if (enemySpawner == null)
        {
            Debug.LogError("PlayerMovement: No se encontró un EnemySpawner en la escena. El Lock-On no funcionará.", this);
        }
        // Must run after mainCamera is assigned, because the bounds are computed from it.
        InitializeBounds();
        canMove = true;
        playerShooting = GetComponent<PlayerShooting>();

        if (engineFlameParticles != null)
        {
            // For a constant start size, constantMax is that constant value.
            _originalStartSize = engineFlameParticles.main.startSize.constantMax;
        }
    }

    private void Update()
    {
        HandleInput();
        HandleLockOn();
        HandleDashState();
        HandleGhostState();
        // A dash and normal movement never run in the same frame: while isDashing only
        // HandleDashState moves the ship.
        if (!isDashing && canMove) { MovePlayer(); }
        // The cooldown ticks during the dash too, so it counts from the moment the dash starts.
        if (dashCooldownTimer > 0) { dashCooldownTimer -= Time.deltaTime; }
        // Runs last so the flame reads the velocity that MovePlayer produced this frame.
        UpdateEngineFlame();
    }

    private void LateUpdate()
    {
        // Coroutines that yield null resume after Update, so clamping here also catches the dash
        // translation and the knockback steps made earlier in the frame.
        ClampPosition();
    }

    private void HandleInput()
    {
        // Keyboard or gamepad input is used only when the joystick vector is exactly zero.
        currentMoveInput = (joystickInput != Vector2.zero) ? joystickInput : keyboardGamepadInput;
    }

    /// <summary>
    /// While the button is held and nothing is locked, acquisition is retried every frame, so an
    /// enemy that comes into view is picked up without pressing again.
    /// </summary>
    private void HandleLockOn()
    {
        // Activar/Desactivar el Lock-On
        if (lockOnInputHeld)
        {
            if (!isLockOnActive)
            {
                TryActivateLockOn();
            }
        }
        else
        {
            if (isLockOnActive)
            {
                DeactivateLockOn();
            }
        }

        if (isLockOnActive)
        {
            // Si el objetivo ya no existe o su estado ha cambiado, desactivar
            if (lockedOnEnemy == null || !IsTargetVisible(lockedOnEnemy.gameObject))
            {
                DeactivateLockOn();
                if (lockOnInputHeld)
                {
                    TryActivateLockOn();
                }
                return;
            }

            Vector3 direction = (lockedOnEnemy.position - transform.position);
            // Atan2 measures the angle from +X; subtracting 90 points the sprite's up axis at the
            // target. An enemy straight to the right gives 0 - 90 = -90 degrees.
            float targetAngle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90f;
            Quaternion targetRotation = Quaternion.AngleAxis(targetAngle, Vector3.forward);

            // RotateTowards turns at most lockOnRotationSpeed times deltaTime degrees per frame,
            // so the turn is smooth rather than instant.
            transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, lockOnRotationSpeed * Time.deltaTime);

            // Mover la retícula hacia el objetivo
            if (currentReticleInstance != null)
            {
                currentReticleInstance.transform.position = lockedOnEnemy.position + reticleOffset;
            }
        }
    }

    /// <summary>
    /// Scans the spawner's list for visible enemies and keeps the first one that is strictly
    /// nearest. If none is visible, the lock-on state stays unchanged.
    /// </summary>
    private void TryActivateLockOn()
    {


        if (enemySpawner == null)
        {
            Debug.LogWarning("Intento de activar Lock-On, pero la referencia al EnemySpawner es nula.");
            return;
        }

        Debug.Log($"Intentando activar Lock-On. Hay {enemySpawner.ActiveEnemies.Count} enemigos activos en la lista del spawner.");

        // Buscamos el enemigo más cercano Y visible en la lista del spawner
        Transform nearestTarget = null;
        float nearestDistance = float.MaxValue;
        int visibleEnemyCount = 0;

        foreach (GameObject enemy in enemySpawner.ActiveEnemies)
        {
            if (enemy == null) continue;

            // Comprobamos si el objetivo está en pantalla
            if (IsTargetVisible(enemy))
            {
                visibleEnemyCount++;
                // Squared distance gives the same ordering as true distance without a square root.
                float distance = (transform.position - enemy.transform.position).sqrMagnitude;
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearestTarget = enemy.transform;
                }
            }
        }

        // Log al final de la búsqueda
        Debug.Log($"Búsqueda de Lock-On completada. Enemigos visibles encontrados: {visibleEnemyCount}. Enemigo más cercano: {(nearestTarget != null ? nearestTarget.name : "Ninguno")}");

        if (nearestTarget != null)
        {
            Debug.Log($"Lock On activado sobre: {nearestTarget.name}");
            lockedOnEnemy = nearestTarget;
            isLockOnActive = true;

            // Instanciar la retícula
            if (lockOnReticlePrefab != null)
            {
                // The reticle is created unparented at a world position; HandleLockOn moves it
                // after the target every frame.
                currentReticleInstance = Instantiate(lockOnReticlePrefab, lockedOnEnemy.position + reticleOffset, Quaternion.identity);
            }
        }
    }

    /// <summary>
    /// Viewport coordinates run from 0 to 1 across the screen, and z above 0 means in front of the
    /// camera. The strict comparisons exclude the exact edges, so a point at (0.5, 1.2, 10) is not
    /// visible.
    /// </summary>
    private bool IsTargetVisible(GameObject target)
    {
        if (target == null) return false;

        Vector3 screenPoint = mainCamera.WorldToViewportPoint(target.transform.position);
        return screenPoint.z > 0f && screenPoint.x > 0f && screenPoint.x < 1f && screenPoint.y > 0f && screenPoint.y < 1f;
    }

    private void DeactivateLockOn()
    {
        // Returns at once when nothing is locked, so calling this again does nothing.
        if (!isLockOnActive) return;

        Debug.Log($"Lock On desactivado de: {(lockedOnEnemy != null ? lockedOnEnemy.name : "N/A")}");
        isLockOnActive = false;
        lockedOnEnemy = null;

        // Destruir la retícula
        if (currentReticleInstance != null)
        {
            Destroy(currentReticleInstance);
            currentReticleInstance = null;
        }

        // Al salir del modo lock-on, la nave vuelve a orientarse hacia adelante.
        // (Solo si se le permite)
        if (_canControlRotation)
        {
            // The ship snaps back to identity rotation only while rotation control is allowed.
            transform.rotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// Cycles through visible enemies in the order of the spawner's list and wraps around. With
    /// three visible enemies and the current one at index 2, (2 + 1) % 3 selects index 0.
    /// </summary>
    private void CycleToNextTarget()
    {
        if (enemySpawner == null || lockedOnEnemy == null)
        {
            Debug.LogWarning("No se puede cambiar objetivo: enemySpawner o lockedOnEnemy es nulo.");
            return;
        }

        // 1. Obtener lista de enemigos visibles
        List<Transform> visibleEnemies = new List<Transform>();
        foreach (GameObject enemy in enemySpawner.ActiveEnemies)
        {
            if (enemy != null && IsTargetVisible(enemy))
            {
                visibleEnemies.Add(enemy.transform);
            }
        }

        if (visibleEnemies.Count <= 1)
        {
            Debug.Log("<color=yellow>Solo hay un enemigo visible, no se puede cambiar objetivo.</color>");
            return;
        }

        // 2. Encontrar el índice del enemigo actual
        int currentIndex = visibleEnemies.IndexOf(lockedOnEnemy);

        // The current target can be missing from the list, for example just after it leaves the
        // view; the lock then jumps to the first visible enemy.
        if (currentIndex == -1)
        {
            Debug.LogWarning("El enemigo actualmente lockeado no está en la lista de visibles.");
            if (visibleEnemies.Count > 0)
            {
                SwitchToNewTarget(visibleEnemies[0]);
            }
            return;
        }

        // 3. Seleccionar el siguiente índice
        int nextIndex = (currentIndex + 1) % visibleEnemies.Count;
        Transform newTarget = visibleEnemies[nextIndex];

        Debug.Log($"<color=lightgreen>Cambiando objetivo: {(lockedOnEnemy != null ? lockedOnEnemy.name : "null")} → {newTarget.name}</color>");

        // 4. Cambiar el objetivo
        SwitchToNewTarget(newTarget);
    }

    /// <summary>
    /// Changes only the target and the reticle; isLockOnActive is left as it is, and an existing
    /// reticle is moved rather than recreated.
    /// </summary>
    private void SwitchToNewTarget(Transform newTarget)
    {
        if (newTarget == null) return;

        lockedOnEnemy = newTarget;

        if (currentReticleInstance != null)
        {
            currentReticleInstance.transform.position = lockedOnEnemy.position + reticleOffset;
        }
        else if (lockOnReticlePrefab != null)
        {
            currentReticleInstance = Instantiate(lockOnReticlePrefab, lockedOnEnemy.position + reticleOffset, Quaternion.identity);
        }

        Debug.Log($"<color=cyan>Nuevo objetivo lockeado: {newTarget.name}</color>");
    }

    private void HandleDashState()
    {
        if (!isDashing) return;
        // Speed scales with dashDistance / 3. With the defaults of 15 and 0.2 s, the distance
        // covered is about dashDistance units: 15 × 0.2 / 3 = 1 per unit of dashDistance.
        float currentDashSpeed = dashSpeed * (playerStats.dashDistance / 3f);
        // Space.World keeps the dash along dashDirection whatever rotation the lock-on has given
        // the ship.
        transform.Translate(dashDirection * currentDashSpeed * Time.deltaTime, Space.World);
        dashTimer -= Time.deltaTime;
        // The last frame may overshoot by one frame's movement before the dash ends.
        if (dashTimer <= 0)
        {
            isDashing = false;
            // Instantiate dash end effect
            if (dashEndEffectPrefab != null)
            {
                Instantiate(dashEndEffectPrefab, transform.position, Quaternion.identity);
            }
            // Stops the afterimage spawner at once; the coroutine would otherwise exit on its next
            // check of isDashing.
            if (spawnAfterimagesCoroutine != null)
            {
                StopCoroutine(spawnAfterimagesCoroutine);
                spawnAfterimagesCoroutine = null;
            }
        }
    }

    private void HandleGhostState()
    {
        // ghostTimer counts down only while a ghost exists.
        if (ghostInstance != null)
        {
            ghostTimer -= Time.deltaTime;
            if (ghostTimer <= 0)
            {
                Destroy(ghostInstance);
                ghostInstance = null;
            }
        }
    }

    private void MovePlayer()
    {
        // Input length is at most 1 for the joystick after SetMoveInput's clamp, so full
        // deflection moves the ship at movementSpeed times the total multiplier.
        float currentMoveSpeed = playerStats.movementSpeed * playerStats.GetTotalSpeedMultiplier();
        Vector3 movement = new Vector3(currentMoveInput.x, currentMoveInput.y, 0f) * currentMoveSpeed * Time.deltaTime;
        transform.position += movement;
        // Calculate velocity based on the intended frame movement
        if (Time.deltaTime > 0f)
        {
            // This is displacement per second before LateUpdate clamps the position, so pushing
            // against a screen edge still reports a non-zero velocity.
            currentVelocity = movement / Time.deltaTime;
        }
        else
        {
            // deltaTime is zero when the time scale is zero; this branch avoids dividing by zero.
            currentVelocity = Vector3.zero;
        }
    }

    private void ClampPosition()
    {
        Vector3 clampedPosition = transform.position;
        // Example: with view x from -8 to 8 and extent 0.5, x is clamped to the range -7.5 to 7.5.
        clampedPosition.x = Mathf.Clamp(clampedPosition.x, minBounds.x + playerExtent.x, maxBounds.x - playerExtent.x);
        clampedPosition.y = Mathf.Clamp(clampedPosition.y, minBounds.y + playerExtent.y, maxBounds.y - playerExtent.y);
        transform.position = clampedPosition;
    }

    private void InitializeBounds()
    {
        if (mainCamera == null)
        {
            Debug.LogError("No main camera found!"); return;
        }
        Collider2D col = GetComponent<Collider2D>();
        // The viewport corners are converted at the near clip plane distance; only x and y are
        // kept in the Vector2 bounds.
        minBounds = mainCamera.ViewportToWorldPoint(new Vector3(0, 0, mainCamera.nearClipPlane));
        maxBounds = mainCamera.ViewportToWorldPoint(new Vector3(1, 1, mainCamera.nearClipPlane));
        if (col != null)
        {
            // extents are half the collider's world bounding box, measured at the rotation the
            // ship has in Awake.
            playerExtent = col.bounds.extents;
        }
        else
        {
            Debug.LogWarning("PlayerMovement: No Collider2D found to determine player size for bounds. Using zero extent.");
            playerExtent = Vector2.zero;
        }
    }

    /// <summary>
    /// Requires dashUnlocked and an expired cooldown. A zero direction still starts a dash in
    /// place, with intangibility, sound and start effect, but no afterimages or ghost.
    /// </summary>
    public void PerformDash(Vector2 direction)
    {
        if (!playerStats.dashUnlocked) return;
        if (dashCooldownTimer <= 0)
        {
            // --- WARP-SPEED DASH VFX ---
            if (CameraShake.Instance != null && direction != Vector2.zero)
            {
                CameraShake.Instance.TriggerDirectionalPush(direction, dashPushIntensity, dashPushDuration);
            }
            // ---------------------------------
            isDashing = true; dashTimer = dashDuration; dashCooldownTimer = playerStats.dashCooldown;
            dashDirection = direction.normalized;

            // Play random dash sound
            if (AudioManager.Instance != null)
            {
                AudioManager.Instance.PlayRandomSFX(dashSounds, 1f);
            }

            // Intangibility starts immediately; the coroutine clears it after dashDuration unless
            // slow motion is active then.
            if (playerHealth != null) { playerHealth.SetIntangible(true); StartCoroutine(EndDashIntangibilityMaybe()); }
            if (dashStartEffectPrefab != null) { Instantiate(dashStartEffectPrefab, transform.position, Quaternion.identity); }
            Debug.Log($"Dash iniciado. Direction: {dashDirection}, InPlace: {(direction == Vector2.zero)}");
            if (direction != Vector2.zero)
            {
                if (afterimagePrefab != null && afterimageSpawnRate > 0)
                {
                    // Any running spawner is stopped first, so only one afterimage coroutine runs
                    // at a time.
                    if (spawnAfterimagesCoroutine != null) { StopCoroutine(spawnAfterimagesCoroutine); }
                    spawnAfterimagesCoroutine = StartCoroutine(SpawnAfterimagesCoroutine());
                }
                if (ghostPrefab != null)
                {
                    // Any previous ghost is destroyed first, so at most one ghost exists.
                    if (ghostInstance != null) { Destroy(ghostInstance); }
                    ghostInstance = Instantiate(ghostPrefab, transform.position, transform.rotation);
                    int playerGhostLayer = LayerMask.NameToLayer(playerGhostLayerName);
                    if (playerGhostLayer == -1) { Debug.LogError($"PlayerMovement: La Layer llamada '{playerGhostLayerName}' no fue encontrada. Asegúrate de que existe en Tags and Layers y el nombre coincide EXACTAMENTE (mayúsculas/minúsculas). GhostCollider no se asignará a la layer correcta."); }
                    else { ghostInstance.layer = playerGhostLayer; }
                    ghostTimer = ghostDuration;
                }
            }
            else { Debug.Log("Dash en el lugar: Afterimages y GhostCollider omitidos."); }
        }
    }

    /// <summary>
    /// WaitForSeconds uses scaled time. If slow motion is active when the wait ends, intangibility
    /// stays on, and nothing in this class clears it afterwards.
    /// </summary>
    private IEnumerator EndDashIntangibilityMaybe()
    {
        yield return new WaitForSeconds(dashDuration);
        // Check if slow motion is NOT active before turning off intangibility
        if (TimeManager.Instance == null || !TimeManager.Instance.IsSlowMotionActive())
        {
            if (playerHealth != null) { playerHealth.SetIntangible(false); } // Solo desactiva aquí si NO hay slow motion
        }
    }

    private IEnumerator SpawnAfterimagesCoroutine()
    {
        // The timer starts at zero, so the first afterimage spawns on the coroutine's first frame.
        float spawnInterval = 1.0f / afterimageSpawnRate;
        float timer = 0f;
        while (isDashing)
        {
            timer -= Time.deltaTime;
            if (timer <= 0f)
            {
                timer = spawnInterval;
                GameObject anImage = Instantiate(afterimagePrefab, transform.position, transform.rotation);
                activeAfterimages.Add(anImage);
                AfterimageController imgController = anImage.GetComponent<AfterimageController>();
                if (imgController != null && spriteRenderer != null)
                {

                    // Subscribing lets the controller report its own destruction, so the entry is
                    // removed from activeAfterimages.
                    imgController.OnAfterimageDestroyed += RemoveAfterimage;
                    imgController.Initialize(spriteRenderer.sprite, afterimageLifetime, afterimageColor, spriteRenderer.color.a);
                }
                else if (imgController == null) { Debug.LogWarning("Afterimage prefab missing AfterimageController."); }
                else { Debug.LogWarning("Player is missing SpriteRenderer for afterimage."); }
            }
            yield return null;
        }
        spawnAfterimagesCoroutine = null;
    }

    public void OnMove(InputValue value)
    {
        // Stores the raw vector; it is used only while the joystick input is zero.
        keyboardGamepadInput = value.Get<Vector2>();
    }

    /// <summary>
    /// Picks the dash direction. Move input is used when present. With no input and a lock-on, the
    /// dash goes away from the enemy: an enemy at (0,5) and a player at the origin give (0,-1).
    /// With no input and no lock-on, the dash goes up.
    /// </summary>
    public void OnDash(InputValue value)
    {
        if (value.isPressed)
        {
            Vector2 currentDashDirection = currentMoveInput.normalized;
            Vector2 dashDir;
            if (isLockOnActive && currentDashDirection == Vector2.zero)
            {
                if (lockedOnEnemy != null)
                {
                    // The Vector3 difference converts to Vector2 by dropping z before it is
                    // normalized.
                    dashDir = (transform.position - lockedOnEnemy.position).normalized;
                    Debug.Log($"<color=cyan>Dash hacia atrás del enemigo lockeado: {lockedOnEnemy.name}</color>");
                }
                else
                {
                    // Fallback for an active lock-on whose target reference is already null.
                    dashDir = Vector2.down;
                }
            }
            else if (currentDashDirection == Vector2.zero)
            {
                dashDir = Vector2.up;
            }
            else
            {
                dashDir = currentDashDirection;
            }
            PerformDash(dashDir);
        }
    }

    public void OnPause(InputValue value)
    {
        // Toggles on every callback, without checking whether the button is pressed or released.
        if (pauseManager != null) pauseManager.TogglePause();
    }

    public void OnLockOn(InputValue value)
    {
        // El valor es 1 cuando se presiona, 0 cuando se suelta.
        lockOnInputHeld = value.isPressed;
        // Si se suelta el botón, también desactivamos el lock-on.
        if (!lockOnInputHeld && isLockOnActive)
        {
            DeactivateLockOn();
        }
    }
    public void OnLockOnCycleTarget(InputValue value)
    {
        // Solo cambiar objetivo cuando el botón está presionado Y ya hay un lock activo
        if (value.isPressed && isLockOnActive)
        {
            // Cycling is ignored unless a target is already locked.
            CycleToNextTarget();
        }
    }
    public void SetMoveInput(Vector2 input)
    {
        joystickInput = new Vector2(input.x, input.y);
        // Caps the length at 1 so diagonals are not faster: (1,1) becomes about (0.707, 0.707).
        joystickInput = Vector2.ClampMagnitude(joystickInput, 1.0f);
    }

    public void SetMovementEnabled(bool enabled)
    {
        canMove = enabled;
        // Zeroing the velocity returns the flame to its resting visuals on the next
        // UpdateEngineFlame.
        if (!canMove) { currentVelocity = Vector3.zero; }
    }

    public void CleanUpDashEffects()
    {
        // Only the ghost is removed here; afterimages and the dash state are left unchanged.
        if (ghostInstance != null)
        {
            Destroy(ghostInstance);
            ghostInstance = null;
        }
    }

    public void StopEngineFlame()
    {
        if (engineFlameParticles != null && engineFlameParticles.isEmitting)
        {
            // StopEmitting lets existing particles finish, and true applies to child systems too;
            // UpdateEngineFlame does not restart emission.
            engineFlameParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }
    }

    private void UpdateEngineFlame()
    {
        if (engineFlameParticles == null) return;

        // --- 1. Lógica de la duración ---
        var main = engineFlameParticles.main;
        float currentLifetime;
        if (_isEngineFlameOverridden)
        {
            currentLifetime = _overrideFlameLifetime;
        }
        else
        {
            float maxMoveSpeed = isDashing ? dashSpeed : playerStats.movementSpeed;
            if (maxMoveSpeed <= 0) maxMoveSpeed = 1f;
            float currentVerticalSpeed = this.currentVelocity.y;
            // Vertical velocity from -max to +max maps to 0..1. With movementSpeed 5, moving up at
            // 5 gives lifetime 0.5, standing still gives 0.3, and moving down at full speed gives
            // 0.1.
            float speedRatio = Mathf.InverseLerp(-maxMoveSpeed, maxMoveSpeed, currentVerticalSpeed);
            currentLifetime = Mathf.Lerp(minFlameLifetime, maxFlameLifetime, speedRatio);
        }
        main.startLifetime = currentLifetime;

        // --- 2. Lógica para modificar emisión y tamaño ---
        var emission = engineFlameParticles.emission;
        var shape = engineFlameParticles.shape;
        // Calculamos el ratio de velocidad (0 a 1) basado en la velocidad AHORA
        float currentSpeed = this.currentVelocity.magnitude;
        float maxSpeed = playerStats.movementSpeed;
        if (maxSpeed <= 0) maxSpeed = 1f;
        // Example: speed 2.5 with movementSpeed 5 gives ratio 0.5, so the emission rate is 35 and
        // the size is 1.25 times the original.
        float speedRatioForVisuals = Mathf.Clamp01(currentSpeed / maxSpeed);

        // Actualizamos la emisión y el tamaño
        emission.rateOverTime = Mathf.Lerp(baseEmissionRate, baseEmissionRate + extraEmissionAtMaxSpeed, speedRatioForVisuals);
        main.startSize = Mathf.Lerp(_originalStartSize, _originalStartSize * sizeMultiplierAtMaxSpeed, speedRatioForVisuals);

        // --- 3. Lógica para modificar la dirección de las partículas usando 'Shape' ---
        float horizontalSpeedRatio = Mathf.Clamp(this.currentVelocity.x / maxSpeed, -1f, 1f);

        // Dejamos que el sistema de partículas calcule la posición
        // Lo único que controlamos es la ROTACIÓN de esa forma
        shape.rotation = new Vector3(0f, 0f, horizontalSpeedRatio * flameMaxTiltAngle);
    }


    /// <summary>
    /// A negative lifetime, including the default -1, falls back to minFlameLifetime. Turning the
    /// override off keeps the stored lifetime, but it is no longer read.
    /// </summary>
    public void SetEngineFlameOverride(bool overrideActive, float lifetimeToUseIfOverridden = -1f)
    {
        _isEngineFlameOverridden = overrideActive;
        if (overrideActive)
        {
            // Usa el lifetime proporcionado si es válido, si no, el mínimo del script
            _overrideFlameLifetime = (lifetimeToUseIfOverridden >= 0) ? lifetimeToUseIfOverridden : minFlameLifetime;
        }

        // Llama a UpdateEngineFlame inmediatamente para reflejar el cambio
        // en lugar de esperar al próximo frame.
        if (engineFlameParticles != null)
        {
            UpdateEngineFlame();
        }
    }

    public void RemoveAfterimage(GameObject imageToRemove)
    {
        // Null is ignored; otherwise the first matching entry is removed from the list.
        if (imageToRemove != null) { activeAfterimages.Remove(imageToRemove); }
    }
    /// <summary>
    /// Because the flag is cleared before DeactivateLockOn runs, losing control also skips the
    /// reset to identity rotation.
    /// </summary>
    public void SetRotationControl(bool canControl)
    {
        _canControlRotation = canControl;

        // Si se pierde el control de rotación, también desactivamos el lock-on
        // para evitar conflictos.
        if (!_canControlRotation && isLockOnActive)
        {
            DeactivateLockOn();
        }
    }

    public void ApplyVisualKnockback(Vector3 direction, float distance, float duration)
    {
        // A new knockback cancels the running one and first puts back the canMove that one saved,
        // so the new coroutine saves and restores the state from before both.
        if (_knockbackCoroutine != null)
        {
            // Stopping the coroutine skips its own restore step, which is why the saved flag is
            // applied here.
            StopCoroutine(_knockbackCoroutine);
            SetMovementEnabled(_canMoveBeforeKnockback);
        }
        _knockbackCoroutine = StartCoroutine(VisualKnockbackCoroutine(direction, distance, duration));
    }

    private IEnumerator VisualKnockbackCoroutine(Vector3 direction, float distance, float duration)
    {
        // Guardamos el estado de movimiento original
        bool originalCanMove = canMove;
        // Stored in a field so a later ApplyVisualKnockback can restore it if this coroutine is
        // cut short.
        _canMoveBeforeKnockback = originalCanMove;
        SetMovementEnabled(false);

        // --- CALCULAMOS Y MANTENEMOS LA POSICIÓN Z INICIAL ---
        Vector3 startPosition = transform.position;
        // Only the x and y components count toward the direction; a zero direction gives no
        // movement.
        Vector2 knockbackDirection = new Vector2(direction.normalized.x, direction.normalized.y).normalized; // Normaliza solo X e Y
        Vector3 knockbackMovement = new Vector3(knockbackDirection.x, knockbackDirection.y, 0) * distance;
        Vector3 targetPosition = startPosition + knockbackMovement;
        float initialZ = startPosition.z; // Guardamos la Z original
        targetPosition.z = initialZ; // Nos aseguramos que el objetivo tenga la misma Z

        float elapsedTime = 0f;
        // With a duration of zero or less, the loop is skipped and the ship jumps straight to the
        // target.
        while (elapsedTime < duration)
        {
            // Interpolamos la posición, manteniendo la Z
            transform.position = Vector3.Lerp(startPosition, targetPosition, elapsedTime / duration);
            // --- ASEGURAMOS LA Z DURANTE TODO EL MOVIMIENTO ---
            Vector3 currentPos = transform.position;
            currentPos.z = initialZ;
            transform.position = currentPos;

            elapsedTime += Time.deltaTime;
            yield return null; // Espera al próximo frame
        }

        // Nos aseguramos de que la posición final sea la objetivo
        targetPosition.z = initialZ; // Aseguramos Z final
        // LateUpdate's ClampPosition can still pull this final position back inside the view.
        transform.position = targetPosition; // Ponemos la posición final

        // Restauramos el movimiento si estaba activado
        SetMovementEnabled(originalCanMove);

        _knockbackCoroutine = null; // Marcamos corutina como terminada
    }

    private void OnDrawGizmosSelected()
    {
        if (!Application.isPlaying)
        {
            // Un color diferente para resaltar que es un preview de colocación
            Gizmos.color = Color.yellow;
            // Only an editor gizmo; the targeting code decides by screen visibility, not by this
            // radius.
            Gizmos.DrawWireSphere(transform.position, 10f); // Usamos un valor fijo para el preview
            return;
        }

        // Color verde si el lock-on está activo, amarillo si está listo para activarse
        Gizmos.color = isLockOnActive ? Color.green : Color.yellow;

        // Dibuja un círculo alrededor del radio de detección.
        Gizmos.DrawWireSphere(transform.position, 10f);

        // Si hay un enemigo lockeado, dibuja una línea hacia él
        if (isLockOnActive && lockedOnEnemy != null)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(transform.position, lockedOnEnemy.position);
        }
    }

    private void OnDestroy()
    {
        // Limpiar la retícula si el objeto es destruido
        if (currentReticleInstance != null)
        {
            // The reticle is a separate scene object, so it would outlive the player unless
            // destroyed here.
            Destroy(currentReticleInstance);
            currentReticleInstance = null;
        }
    }
}
