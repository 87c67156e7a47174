/*
 * Drives a 2D boss through a small state machine: a descent to a patrol line placed by the camera
 * viewport, random wandering inside a padded screen rectangle, dashes to points given by callers,
 * and a blinking, invulnerable return after a parry. Update dispatches the per-frame work for the
 * descent and patrol states, while coroutines run the timed behaviours: dash, afterimages, shake,
 * blink return and deflect spin. Each coroutine handle is kept in a field so StopCurrentMovement
 * can halt them together. Movement and facing go through the required SmoothMovementController and
 * SmoothRotationController, and every SetState call re-applies per-state smooth-time overrides on
 * them. Awake must gather components and Start must compute the screen bounds before the first
 * state is entered.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Unity adds any missing component listed here when the script is attached, so the GetComponent
/// calls in Awake normally succeed. Awake still disables the script if one of them comes back null.
/// </summary>
[RequireComponent(typeof(Collider2D), typeof(BossHealth), typeof(SmoothMovementController))]
[RequireComponent(typeof(SmoothRotationController))]

public class BossMovement : MonoBehaviour
{
    // Definir los posibles estados de movimiento del jefe
    public enum BossMoveState { Inactive, Descending, Patrolling, Dashing, ExecutingAbility, ReturningAfterParry }

    [Header("General Settings")]
    [SerializeField] private string playerTag = "Player";
    /// <summary>
    /// Applied by SetState in Start. Because _currentState starts at Inactive, the enum's first
    /// member, choosing Inactive here makes SetState return early and the boss stays idle until
    /// another caller changes its state.
    /// </summary>
    [SerializeField] private BossMoveState initialState = BossMoveState.Descending;

    [Header("Initial Descent")]
    [SerializeField] private float descendSpeed = 3f;
    /// <summary>
    /// Fraction of the viewport height. CalculateBounds turns it into the world Y of the descent
    /// target, which is also the centre of the vertical patrol band; 0.75 puts that line three
    /// quarters of the way up the screen.
    /// </summary>
    [SerializeField][Range(0.5f, 0.95f)] private float targetPatrolViewportY = 0.75f;

    [Header("Patrolling Settings")]
    [SerializeField] private float patrolSpeed = 2f;
    /// <summary>
    /// Full height of the patrol band around the centre line. The vertical padding is then taken
    /// off each side, so a range of 1.5 with padding 0.5 leaves a band 0.5 units tall before the
    /// boss half-height is removed.
    /// </summary>
    [SerializeField] private float verticalPatrolRange = 1.5f;
    [SerializeField] private float screenEdgePaddingHorizontal = 1.0f;
    [SerializeField] private float screenEdgePaddingVertical = 0.5f;
    /// <summary>
    /// Distance at which the dash and blink-return loops stop waiting on the movement controller
    /// and snap the boss onto the target.
    /// </summary>
    [SerializeField] private float targetReachedThreshold = 0.2f;

    [Header("Dashing (Tell) Settings")]
    [SerializeField] private float dashSpeed = 15f;
    [SerializeField] private bool faceDashDirectionInstantly = false;
    [Tooltip("Si es true, el jefe intentará encarar al jugador durante el dash en lugar de la dirección del movimiento.")]
    [SerializeField] private bool aimAtPlayerDuringDash = false;

    [Header("Dash Afterimage Effect")]
    [SerializeField] private GameObject afterimagePrefab;
    /// <summary>
    /// Afterimages per second; 20 gives one every 0.05 s. A value of zero or less skips spawning
    /// entirely, which also keeps SpawnAfterimagesCoroutine from dividing by it.
    /// </summary>
    [SerializeField] private float afterimageSpawnRate = 20f;
    [SerializeField] private float afterimageLifetime = 0.4f;
    [SerializeField] private Color afterimageColor = Color.red;

    /// <summary>
    /// The peak offset on each axis is half this value, so 0.1 moves the sprite at most 0.05 local
    /// units. Zero or less makes StartStunShake do nothing.
    /// </summary>
    [SerializeField] private float stunShakeIntensity = 0.1f;
    [SerializeField] private float stunShakeSpeed = 20f;
    [Header("Stun Shake Settings (When hit by player finisher)")]
    [Tooltip("Referencia al transform del sprite principal del jefe para el efecto de temblor.")]
    [SerializeField] private Transform bossSpriteTransform;

    [Header("Return After Parry Settings")]
    [Tooltip("Velocidad a la que el jefe retorna a su posición después de un parry.")]
    [SerializeField] private float parryReturnSpeed = 10f;
    [Tooltip("Duración de cada ciclo de blink (0.1s visible, 0.1s invisible = 0.2s total).")]
    [SerializeField] private float blinkCycleDuration = 0.2f;
    [Tooltip("Si el jefe debe ser realmente invulnerable durante el blinking de retorno.")]
    [SerializeField] private bool invulnerableDuringBlinkReturn = true;

    [Header("Deflection Visuals")]
    [Tooltip("Velocidad de giro (grados/seg) para el efecto visual de deflexión.")]
    [SerializeField] private float deflectSpinSpeed = 1080f;

    [Header("Movement Smoothing (Overrides SmoothMovementController)")]
    [Tooltip("Tiempo de suavizado específico para el descenso. Si es 0 o negativo, usa el del SmoothController.")]
    [SerializeField] private float descendSmoothTime = -1f;
    [Tooltip("Tiempo de suavizado específico para patrullar. Si es 0 o negativo, usa el del SmoothController.")]
    [SerializeField] private float patrolSmoothTime = -1f;
    [Tooltip("Tiempo de suavizado específico para el dash. Si es 0 o negativo, usa el del SmoothController.")]
    [SerializeField] private float dashSmoothTime = -1f;
    [Tooltip("Tiempo de suavizado específico para el retorno post-parry. Si es 0 o negativo, usa el del SmoothController.")]
    [SerializeField] private float parryReturnSmoothTime = -1f;

    [Header("Rotation Smoothing (Overrides SmoothRotationController)")]
    [Tooltip("Tiempo de suavizado para rotación al descender. Negativo/0 usa default del controller.")]
    [SerializeField] private float descendRotationSmoothTime = -1f;
    [Tooltip("Tiempo de suavizado para rotación al patrullar. Negativo/0 usa default del controller.")]
    [SerializeField] private float patrolRotationSmoothTime = -1f;
    [Tooltip("Tiempo de suavizado para rotación durante un dash (si no es instantánea). Negativo/0 usa default.")]
    [SerializeField] private float dashRotationSmoothTime = 0.1f;
    [Tooltip("Tiempo de suavizado para rotación al ejecutar habilidad. Negativo/0 usa default.")]
    [SerializeField] private float abilityRotationSmoothTime = -1f;

    private Camera mainCamera;
    private Transform playerTransform;
    private Collider2D bossCollider;
    private BossHealth bossHealth;
    private Vector3 currentPatrolTarget;
    /// <summary>
    /// Stays false until PickNewPatrolTarget first runs. HandlePatrolling only picks targets once
    /// it is true, so the first target comes from SetState entering Patrolling.
    /// </summary>
    private bool hasPatrolTarget = false;
    /// <summary>
    /// World X of the screen edges after horizontal padding. The boss half-width is subtracted
    /// later, when targets are picked.
    /// </summary>
    private float minXBound, maxXBound;
    private float targetPatrolCenterWorldY;
    private float minPatrolY, maxPatrolY;
    private float bossHalfWidth;
    private float bossHalfHeight;
    private BossMoveState _currentState;
    public BossMoveState CurrentState => _currentState;
    /// <summary>
    /// Holds the callback of the most recent PerformDash. A newer call overwrites it.
    /// </summary>
    private System.Action _onDashCompletedCallback;
    private Coroutine _dashCoroutine;
    private Coroutine _currentShakeCoroutine;
    /// <summary>
    /// Rest position of the sprite, captured in Awake. Both the shake coroutine and StopShake
    /// return the sprite to it.
    /// </summary>
    private Vector3 _originalSpriteLocalPosition;
    private Coroutine _blinkingReturnCoroutine;
    private Coroutine _deflectVisualCoroutine;
    private SpriteRenderer _bossSpriteRenderer;
    /// <summary>
    /// Layer the boss had when the latest blink return began. It is restored when that return
    /// finishes or is interrupted.
    /// </summary>
    private int _originalLayer;
    private List<GameObject> _activeAfterimages = new List<GameObject>();
    private SmoothMovementController smoothMovementController;
    private SmoothRotationController smoothRotationController;
    private Coroutine _spawnAfterimagesCoroutine;

    void Awake()
    {
        // Camera.main returns the first enabled camera tagged MainCamera, or null. All bounds are
        // taken from that camera.
        mainCamera = Camera.main;
        bossCollider = GetComponent<Collider2D>();
        bossHealth = GetComponent<BossHealth>();
        smoothMovementController = GetComponent<SmoothMovementController>();
        smoothRotationController = GetComponent<SmoothRotationController>();

        // With no sprite transform assigned, the first SpriteRenderer found by
        // GetComponentInChildren supplies both the blinking renderer and the transform that the
        // shake and deflect spin move. That search also checks this object.
        if (bossSpriteTransform == null)
        {
            _bossSpriteRenderer = GetComponentInChildren<SpriteRenderer>();
            if (_bossSpriteRenderer != null)
            {
                bossSpriteTransform = _bossSpriteRenderer.transform;
            }
            else
            {
                _bossSpriteRenderer = GetComponent<SpriteRenderer>();
                if (_bossSpriteRenderer != null) bossSpriteTransform = transform;
                else Debug.LogError("BossMovement: No SpriteRenderer found for bossSpriteTransform!");
            }
        }
        else
        {
            _bossSpriteRenderer = bossSpriteTransform.GetComponent<SpriteRenderer>();
            if (_bossSpriteRenderer == null) _bossSpriteRenderer = GetComponentInChildren<SpriteRenderer>();
        }

        if (bossSpriteTransform != null)
        {
            // Captured before any shake can run, so the value is the true rest offset.
            _originalSpriteLocalPosition = bossSpriteTransform.localPosition;
        }

        // Checked after the sprite lookup. Disabling the script here means Unity calls neither
        // Start nor Update for it while it stays disabled, so no method runs against a missing
        // camera or controller.
        if (mainCamera == null || bossCollider == null || bossHealth == null || smoothMovementController == null || smoothRotationController == null)
        {
            Debug.LogError("BossMovement: Componente esencial no encontrado!");
            this.enabled = false;
            return;
        }
    }

    void Start()
    {
        // The player is looked up once. If it is missing, the facing logic halts rotation instead
        // of turning toward a target.
        GameObject playerGO = GameObject.FindGameObjectWithTag(playerTag);
        if (playerGO != null) playerTransform = playerGO.transform;
        else Debug.LogWarning($"BossMovement on {gameObject.name}: Player with tag '{playerTag}' not found!");

        // Bounds extents are world-space half sizes read once here. Every later clamp uses these
        // cached values, so later scale changes are not picked up.
        bossHalfWidth = bossCollider.bounds.extents.x;
        bossHalfHeight = bossCollider.bounds.extents.y;
        CalculateBounds();

        // Only X is clamped. Y is left alone because the descent state moves the boss to the
        // patrol line on its own.
        float clampedX = Mathf.Clamp(transform.position.x, minXBound + bossHalfWidth, maxXBound - bossHalfWidth);
        this.smoothMovementController.SetPositionImmediately(new Vector3(clampedX, transform.position.y, transform.position.z));

        // Applied before SetState because SetState returns early when the initial state equals the
        // current one; this way the rotation override is set even then.
        ApplyRotationSmoothTimeForState(initialState);
        SetState(initialState);
    }

    /// <summary>
    /// Runs only from Start, so the patrol rectangle follows the camera as it was on that frame.
    /// Example: with the centre line at world Y 3, range 1.5 and padding 0.5, minPatrolY is 2.75
    /// and maxPatrolY is 3.25.
    /// </summary>
    void CalculateBounds()
    {
        minXBound = mainCamera.ViewportToWorldPoint(new Vector3(0f, 0f, mainCamera.nearClipPlane)).x + screenEdgePaddingHorizontal;
        maxXBound = mainCamera.ViewportToWorldPoint(new Vector3(1f, 0f, mainCamera.nearClipPlane)).x - screenEdgePaddingHorizontal;
        targetPatrolCenterWorldY = mainCamera.ViewportToWorldPoint(new Vector3(0.5f, targetPatrolViewportY, mainCamera.nearClipPlane)).y;
        minPatrolY = targetPatrolCenterWorldY - (verticalPatrolRange / 2f) + screenEdgePaddingVertical;
        maxPatrolY = targetPatrolCenterWorldY + (verticalPatrolRange / 2f) - screenEdgePaddingVertical;
    }

    void Update()
    {
        // Descent and patrol are handled here frame by frame. Dashing and ReturningAfterParry are
        // driven entirely by their coroutines, so Update leaves them alone.
        switch (_currentState)
        {
            // HandleRotationTowardsPlayer returns early while descending, keeping the downward
            // facing set in SetState. It only acts here to halt rotation when there is no player.
            case BossMoveState.Descending: HandleDescending(); HandleRotationTowardsPlayer(); break;
            case BossMoveState.Patrolling: HandleRotationTowardsPlayer(); HandlePatrolling(); break;
            case BossMoveState.ExecutingAbility: HandleRotationTowardsPlayer(); break;
            case BossMoveState.Dashing: break;
            case BossMoveState.Inactive: return;
            case BossMoveState.ReturningAfterParry: break;
        }
    }

    public void SetState(BossMoveState newState)
    {
        // Re-entering the same state is ignored, except for Dashing and ReturningAfterParry. Those
        // two must re-apply their smooth times each time a new dash or return begins.
        if (_currentState == newState && newState != BossMoveState.Dashing && newState != BossMoveState.ReturningAfterParry) return;
        BossMoveState oldState = _currentState;
        _currentState = newState;

        ApplySmoothTimeForState(_currentState);
        ApplyRotationSmoothTimeForState(_currentState);

        if (_currentState == BossMoveState.Descending)
        {
            // A Z angle of 180 turns the sprite's up axis to point down the screen, toward the way
            // the boss is descending.
            if (smoothRotationController != null) smoothRotationController.SetRotationImmediately(Quaternion.Euler(0, 0, 180f));
            // Keeps the current X and Z and targets only the patrol centre line. HandleDescending
            // switches to patrol once the controller stops.
            Vector3 descentTargetPos = new Vector3(transform.position.x, targetPatrolCenterWorldY, transform.position.z);
            this.smoothMovementController.MoveTo(descentTargetPos);
        }
        else if (_currentState == BossMoveState.Patrolling)
        {
            // A new target is picked when arriving from another state or when none exists yet.
            // Otherwise the boss keeps heading for its current target.
            if (oldState != BossMoveState.Patrolling || !hasPatrolTarget) PickNewPatrolTarget();
        }
    }

    private void ApplySmoothTimeForState(BossMoveState state)
    {
        float smoothTimeValue = -1f;
        // ExecutingAbility and Inactive have no case and keep -1, so entering them restores the
        // controller's default movement smooth time.
        switch (state)
        {
            case BossMoveState.Descending: smoothTimeValue = descendSmoothTime; break;
            case BossMoveState.Patrolling: smoothTimeValue = patrolSmoothTime; break;
            case BossMoveState.Dashing: smoothTimeValue = dashSmoothTime; break;
            case BossMoveState.ReturningAfterParry: smoothTimeValue = parryReturnSmoothTime; break;
        }
        if (this.smoothMovementController != null)
        {
            if (smoothTimeValue > 0) this.smoothMovementController.SetTemporarySmoothTime(smoothTimeValue);
            else this.smoothMovementController.RestoreDefaultSmoothTime();
        }
    }

    private void ApplyRotationSmoothTimeForState(BossMoveState state)
    {
        if (this.smoothRotationController == null) return;
        float rotationSmoothTimeValue = -1f;
        switch (state)
        {
            case BossMoveState.Descending: rotationSmoothTimeValue = descendRotationSmoothTime; break;
            case BossMoveState.Patrolling: rotationSmoothTimeValue = patrolRotationSmoothTime; break;
            case BossMoveState.Dashing: rotationSmoothTimeValue = dashRotationSmoothTime; break;
            case BossMoveState.ExecutingAbility: rotationSmoothTimeValue = abilityRotationSmoothTime; break;
        }
        if (rotationSmoothTimeValue >= 0f) this.smoothRotationController.SetTemporarySmoothTime(rotationSmoothTimeValue);
        else this.smoothRotationController.RestoreDefaultSmoothTime();
    }

    void HandleDescending()
    {
        // When the controller reports it has stopped, the boss is placed exactly on the centre
        // line so the patrol band starts from a known height.
        if (smoothMovementController != null && !smoothMovementController.IsMoving())
        {
            smoothMovementController.SetPositionImmediately(new Vector3(transform.position.x, targetPatrolCenterWorldY, transform.position.z));
            SetState(BossMoveState.Patrolling);
        }
    }

    void HandlePatrolling()
    {
        // Each time the controller comes to rest, a fresh random target is chosen, so the boss
        // keeps wandering without any timer.
        if (smoothMovementController != null && !smoothMovementController.IsMoving() && hasPatrolTarget)
            PickNewPatrolTarget();
    }

    void PickNewPatrolTarget()
    {
        // Targets are kept a half-size inside the padded area so the collider stays within it.
        // Example: bounds of -8 to 8 with a half-width of 1 give X from -7 to 7.
        float minTargetX = minXBound + bossHalfWidth;
        float maxTargetX = maxXBound - bossHalfWidth;
        float minTargetY = minPatrolY + bossHalfHeight;
        float maxTargetY = maxPatrolY - bossHalfHeight;
        // If the area is narrower than the boss, the maximum collapses onto the minimum so
        // Random.Range still gets a valid range. Example: a band of 2.75 to 3.25 with a
        // half-height of 0.4 gives 3.15 and 2.85, and every target then lands at Y 3.15.
        if (maxTargetX < minTargetX) maxTargetX = minTargetX;
        if (maxTargetY < minTargetY) maxTargetY = minTargetY;

        float targetX = Random.Range(minTargetX, maxTargetX);
        float targetY = Random.Range(minTargetY, maxTargetY);
        currentPatrolTarget = new Vector3(targetX, targetY, transform.position.z);
        hasPatrolTarget = true;

        if (this.smoothMovementController != null)
        {
            // Re-applied on each leg so patrol moves use the patrol smoothing, whatever override
            // was last set on the shared controller.
            ApplySmoothTimeForState(BossMoveState.Patrolling);
            this.smoothMovementController.MoveTo(currentPatrolTarget);
        }
    }

    void HandleRotationTowardsPlayer()
    {
        if (playerTransform == null || smoothRotationController == null)
        {
            // Without a player, any running rotation is halted. Dashing is excluded so that a dash
            // turn is not cut off.
            if (smoothRotationController != null && _currentState != BossMoveState.Dashing) smoothRotationController.StopRotation();
            return;
        }

        if (_currentState == BossMoveState.Descending ||
           (_currentState == BossMoveState.Dashing && !faceDashDirectionInstantly)) return;

        Vector2 directionToPlayer = (playerTransform.position - transform.position);
        // A squared length above 0.01 means the player is more than 0.1 units away. Closer than
        // that, the angle is skipped because it would jump around.
        if (directionToPlayer.sqrMagnitude > 0.01f)
        {
            // The -90 makes the sprite's up axis point along the direction. Example: a player
            // straight to the right gives atan2 of 0°, so the target angle is -90°, which turns up
            // to face right.
            float targetAngle = Mathf.Atan2(directionToPlayer.y, directionToPlayer.x) * Mathf.Rad2Deg - 90f;
            Quaternion targetRotation = Quaternion.Euler(0f, 0f, targetAngle);
            smoothRotationController.RotateTo(targetRotation);
        }
    }

    public void PerformDash(Vector3 targetPosition, System.Action onDashCompleted = null)
    {
        // A running dash is stopped first so two routines never drive the controller at once. Its
        // callback is replaced by the new one and is not invoked.
        if (_currentState == BossMoveState.Dashing && _dashCoroutine != null) StopCoroutine(_dashCoroutine);
        _onDashCompletedCallback = onDashCompleted;
        _dashCoroutine = StartCoroutine(PerformDashRoutine(targetPosition));
    }

    private IEnumerator PerformDashRoutine(Vector3 targetPosition)
    {
        // SetState lets Dashing be re-entered, so the dash smooth times are applied even when a
        // dash replaces another.
        SetState(BossMoveState.Dashing);
        ApplyRotationSmoothTimeForState(BossMoveState.Dashing);

        // Any earlier afterimage spawner is stopped before a new one starts, so only one spawner
        // runs per dash.
        if (afterimagePrefab != null && afterimageSpawnRate > 0)
        {
            if (_spawnAfterimagesCoroutine != null) { StopCoroutine(_spawnAfterimagesCoroutine); _spawnAfterimagesCoroutine = null; }
            _spawnAfterimagesCoroutine = StartCoroutine(SpawnAfterimagesCoroutine());
        }

        if (!aimAtPlayerDuringDash)
        {
            // Keeps the current rotation when the target is almost on top of the boss, since no
            // direction can be taken from such a short offset.
            Quaternion targetRotationDash = transform.rotation;
            Vector2 dirToTarget = (targetPosition - transform.position).normalized;
            if (dirToTarget.sqrMagnitude > 0.001f)
            {
                float angle = Mathf.Atan2(dirToTarget.y, dirToTarget.x) * Mathf.Rad2Deg - 90f;
                targetRotationDash = Quaternion.Euler(0f, 0f, angle);
            }
            if (faceDashDirectionInstantly)
            {
                if (smoothRotationController != null) smoothRotationController.SetRotationImmediately(targetRotationDash);
                else transform.rotation = targetRotationDash;
            }
            else if (smoothRotationController != null) smoothRotationController.RotateTo(targetRotationDash);
        }

        if (this.smoothMovementController != null) this.smoothMovementController.MoveTo(targetPosition);

        // The loop ends when the controller stops or the boss is within targetReachedThreshold,
        // whichever happens first. A yield each frame spreads the wait over frames.
        while (smoothMovementController != null && smoothMovementController.IsMoving() && Vector3.Distance(transform.position, targetPosition) > targetReachedThreshold)
        {
            if (aimAtPlayerDuringDash && playerTransform != null && smoothRotationController != null)
            {
                Vector2 directionToPlayer = (playerTransform.position - transform.position);
                if (directionToPlayer.sqrMagnitude > 0.01f)
                {
                    float targetAngle = Mathf.Atan2(directionToPlayer.y, directionToPlayer.x) * Mathf.Rad2Deg - 90f;
                    Quaternion aimRotation = Quaternion.Euler(0f, 0f, targetAngle);
                    smoothRotationController.RotateTo(aimRotation);
                }
            }
            else if (!aimAtPlayerDuringDash && !faceDashDirectionInstantly && smoothRotationController == null)
            {
                Vector2 dirToTarget = (targetPosition - transform.position).normalized;
                if (dirToTarget.sqrMagnitude > 0.001f)
                {
                    float angle = Mathf.Atan2(dirToTarget.y, dirToTarget.x) * Mathf.Rad2Deg - 90f;
                    Quaternion targetRotationDash = Quaternion.Euler(0f, 0f, angle);
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotationDash, (dashRotationSmoothTime > 0.001f ? (360f / dashRotationSmoothTime) : 720f) * Time.deltaTime);
                }
            }
            yield return null;
        }

        if (!aimAtPlayerDuringDash && !faceDashDirectionInstantly) // Asegurar dirección final si no se está mirando al jugador
        {
            Vector2 finalDirToTarget = (targetPosition - transform.position).normalized;
            if (finalDirToTarget.sqrMagnitude < 0.01f && (targetPosition - transform.position).sqrMagnitude > 0.01f)
            {
                // Si la normalización da un vector casi cero (ej. muy poco movimiento) pero se movió,
                // usar la dirección de la posición anterior a la final (el overshoot).
                Vector3 approachDir = (targetPosition - ( (smoothMovementController != null && smoothMovementController.GetCurrentVelocity().sqrMagnitude > 0.1f) 
                                                        ? (transform.position - smoothMovementController.GetCurrentVelocity() * Time.deltaTime * 5f) // Aproximar posición previa
                                                        : transform.position) ).normalized;
                finalDirToTarget = approachDir;
            }

            // When the boss sits on the target there is no direction left, so its current up
            // vector is used and the final snap keeps its present facing.
            if (finalDirToTarget.sqrMagnitude < 0.001f) // Fallback adicional si todo lo anterior falla
            {
                 finalDirToTarget = (transform.rotation * Vector3.up).normalized;
            }


            float finalFacingAngle = Mathf.Atan2(finalDirToTarget.y, finalDirToTarget.x) * Mathf.Rad2Deg - 90f;
            Quaternion finalFacingRotation = Quaternion.Euler(0f, 0f, finalFacingAngle);
             if (smoothRotationController != null) smoothRotationController.SetRotationImmediately(finalFacingRotation);
             else transform.rotation = finalFacingRotation;
        }

        // Snapping here means a dash always ends exactly on the requested point, even when the
        // loop exited at the threshold.
        if (this.smoothMovementController != null) this.smoothMovementController.SetPositionImmediately(targetPosition);

        // The handle is cleared and the state set to Patrolling before the callback runs. That
        // lets the callback start another dash without PerformDash stopping this finishing
        // routine.
        if (_spawnAfterimagesCoroutine != null) { StopCoroutine(_spawnAfterimagesCoroutine); _spawnAfterimagesCoroutine = null; }
        _dashCoroutine = null;
        SetState(BossMoveState.Patrolling);
        _onDashCompletedCallback?.Invoke();
    }

    IEnumerator SpawnAfterimagesCoroutine()
    {
        // The timer starts at zero, so the first afterimage appears on the first frame. The timer
        // is reset rather than carried over, so at most one image spawns per frame; below 20
        // frames per second the real rate falls to the frame rate.
        float spawnInterval = 1f / afterimageSpawnRate;
        float timer = 0f;
        // Runs until stopped by the end of the dash routine or by StopCurrentMovement.
        while (true)
        {
            timer -= Time.deltaTime;
            if (timer <= 0f)
            {
                timer = spawnInterval;
                GameObject afterimageGO = Instantiate(afterimagePrefab, transform.position, transform.rotation);
                _activeAfterimages.Add(afterimageGO);
                AfterimageController ac = afterimageGO.GetComponent<AfterimageController>();
                // An image is only set up, and only subscribes to have itself removed from the
                // list, when it has an AfterimageController and the boss has a sprite renderer to
                // copy.
                if (ac != null && _bossSpriteRenderer != null)
                {
                    ac.OnAfterimageDestroyed += RemoveAfterimage;
                    ac.Initialize(_bossSpriteRenderer.sprite, afterimageLifetime, afterimageColor, _bossSpriteRenderer.color.a);
                }
            }
            yield return null;
        }
    }
    /// <summary>
    /// Null is ignored. Removing an image that is not in the list leaves the list unchanged.
    /// </summary>
    public void RemoveAfterimage(GameObject imageToRemove) { if (imageToRemove != null) _activeAfterimages.Remove(imageToRemove); }

    /// <summary>
    /// Halts every tracked coroutine and both controllers. Passing false leaves the state
    /// unchanged, so a routine started right after can set its own state.
    /// </summary>
    public void StopCurrentMovement(bool setActiveToInactive = true)
    {
        if (_dashCoroutine != null) { StopCoroutine(_dashCoroutine); _dashCoroutine = null; }
        if (_blinkingReturnCoroutine != null)
        {
            StopCoroutine(_blinkingReturnCoroutine); _blinkingReturnCoroutine = null; EnsureSpriteVisible();
            // An interrupted return undoes its invulnerability and phasing layer here, as its own end would.
            if (invulnerableDuringBlinkReturn && bossHealth != null) bossHealth.SetInvulnerable(false);
            // The layer is only restored when the boss is still on the phasing layer, so a layer
            // set by other code is left alone.
            if (gameObject.layer == LayerMask.NameToLayer("BossPhasing")) gameObject.layer = _originalLayer;
        }
        if (_deflectVisualCoroutine != null) { StopCoroutine(_deflectVisualCoroutine); _deflectVisualCoroutine = null; }
        if (_spawnAfterimagesCoroutine != null) { StopCoroutine(_spawnAfterimagesCoroutine); _spawnAfterimagesCoroutine = null; }
        if (smoothMovementController != null) smoothMovementController.StopMovement();
        if (smoothRotationController != null) smoothRotationController.StopRotation();
        StopShake();
        if (setActiveToInactive) SetState(BossMoveState.Inactive);
    }

    public void StartStunShake(float duration)
    {
        // Any earlier shake is stopped and the sprite reset first, so shakes never stack.
        StopShake();
        if (bossSpriteTransform != null && stunShakeIntensity > 0 && duration > 0)
            _currentShakeCoroutine = StartCoroutine(StunShakeCoroutine(duration));
    }

    public void StopShake()
    {
        if (this._currentShakeCoroutine != null) { StopCoroutine(this._currentShakeCoroutine); this._currentShakeCoroutine = null; }
        if (bossSpriteTransform != null) bossSpriteTransform.localPosition = _originalSpriteLocalPosition;
    }

    IEnumerator StunShakeCoroutine(float duration)
    {
        float endTime = Time.time + duration;
        Vector3 initialPos = this._originalSpriteLocalPosition;
        while (Time.time < endTime)
        {
            // X and Y use different frequencies, so the sprite traces a wandering loop rather than
            // a line. Each offset stays within ±half the intensity.
            float offsetX = Mathf.Sin(Time.time * stunShakeSpeed) * stunShakeIntensity * 0.5f;
            float offsetY = Mathf.Cos(Time.time * stunShakeSpeed * 0.8f) * stunShakeIntensity * 0.5f;
            bossSpriteTransform.localPosition = initialPos + new Vector3(offsetX, offsetY, 0);
            yield return null;
        }
        // Resets the sprite when the time runs out, so the shake leaves no leftover offset.
        bossSpriteTransform.localPosition = initialPos;
        _currentShakeCoroutine = null;
    }

    public void StartBlinkingReturn(Vector3 targetReturnPosition)
    {
        // Clears dashes, shakes, spins and any earlier return, undoing that return's layer and
        // invulnerability. Passing false leaves the state for BlinkingReturnCoroutine to set.
        StopCurrentMovement(false);
        if (_blinkingReturnCoroutine != null) StopCoroutine(_blinkingReturnCoroutine);
        _blinkingReturnCoroutine = StartCoroutine(BlinkingReturnCoroutine(targetReturnPosition));
    }

    IEnumerator BlinkingReturnCoroutine(Vector3 targetPosition)
    {
        SetState(BossMoveState.ReturningAfterParry);
        ApplySmoothTimeForState(BossMoveState.ReturningAfterParry);
        Debug.Log($"Boss starting Blinking Return to: {targetPosition}");
        // The layer is captured at the start of each return and restored on normal completion;
        // if StopCurrentMovement interrupts this coroutine, it undoes the phasing layer and
        // invulnerability itself.
        _originalLayer = gameObject.layer;
        // NameToLayer returns -1 when no layer has that name. In that case the boss keeps its
        // layer both now and at the end.
        int phasingLayer = LayerMask.NameToLayer("BossPhasing");
        if (phasingLayer != -1) { gameObject.layer = phasingLayer; Debug.Log($"Boss layer changed to BossPhasing ({phasingLayer})"); }
        else { Debug.LogWarning("BossMovement: Layer 'BossPhasing' not found. Please ensure it exists in Project Settings -> Tags and Layers."); }

        if (invulnerableDuringBlinkReturn && bossHealth != null) { bossHealth.SetInvulnerable(true); Debug.Log("Boss is invulnerable during blinking return."); }

        float blinkTimer = 0f;
        bool spriteShouldBeVisible = true;
        if (_bossSpriteRenderer != null) _bossSpriteRenderer.enabled = spriteShouldBeVisible;
        // The sprite is forced visible before the loop, so each blink cycle starts from a known
        // state.
        smoothMovementController.MoveTo(targetPosition);

        while (smoothMovementController.IsMoving() && Vector3.Distance(transform.position, targetPosition) > targetReachedThreshold)
        {
            if (_bossSpriteRenderer != null && blinkCycleDuration > 0)
            {
                blinkTimer += Time.deltaTime;
                // Visibility flips every half cycle. Example: a cycle of 0.2 s toggles roughly
                // every 0.1 s. Resetting the timer to zero instead of subtracting means each flip
                // can come up to a frame late.
                if (blinkTimer >= blinkCycleDuration / 2f) { blinkTimer = 0f; spriteShouldBeVisible = !spriteShouldBeVisible; _bossSpriteRenderer.enabled = spriteShouldBeVisible; }
            }
            yield return null;
        }

        // The sprite is made visible and the position snapped before vulnerability and layer come
        // back. The handle is cleared before SetState starts patrolling.
        EnsureSpriteVisible();
        smoothMovementController.SetPositionImmediately(targetPosition);
        if (invulnerableDuringBlinkReturn && bossHealth != null) { bossHealth.SetInvulnerable(false); Debug.Log("Boss is no longer invulnerable."); }
        if (phasingLayer != -1) { gameObject.layer = _originalLayer; Debug.Log($"Boss layer restored to original ({_originalLayer})"); }
        _blinkingReturnCoroutine = null;
        SetState(BossMoveState.Patrolling);
        Debug.Log("Boss Blinking Return finished. Resuming Patrolling.");
    }
    private void EnsureSpriteVisible() { if (_bossSpriteRenderer != null && !_bossSpriteRenderer.enabled) _bossSpriteRenderer.enabled = true; }

    public void TriggerDeflectVisual(float duration)
    {
        if (_deflectVisualCoroutine != null) StopCoroutine(_deflectVisualCoroutine);
        // Spins the sprite transform when one exists, so the collider-bearing root keeps its
        // rotation. The root is spun only as a fallback.
        Transform objectToSpin = this.bossSpriteTransform ?? this.transform;
        _deflectVisualCoroutine = StartCoroutine(DeflectSpinCoroutine(objectToSpin, duration));
    }

    IEnumerator DeflectSpinCoroutine(Transform objectToSpin, float duration)
    {
        // A missing transform or a non-positive duration clears the handle and ends at once
        // without turning anything.
        if (objectToSpin == null || duration <= 0) { _deflectVisualCoroutine = null; yield break; }
        float halfDuration = duration / 2f;
        float timer = 0f;

        // The spin runs for only half of the given duration; for example, a duration of 1 s at
        // 1080 degrees per second turns the sprite about 540 degrees. The same turn is then undone,
        // so the sprite faces as it did before.
        while (timer < halfDuration)
        {
            objectToSpin.Rotate(Vector3.forward, deflectSpinSpeed * Time.deltaTime, Space.Self);
            timer += Time.deltaTime;
            yield return null;
        }
        // Timer is the sum of the same frame times used to turn, so this single reverse rotation
        // cancels the accumulated spin.
        objectToSpin.Rotate(Vector3.forward, -deflectSpinSpeed * timer, Space.Self);
        _deflectVisualCoroutine = null;
    }

    void OnDrawGizmosSelected()
    {
        // Gizmos also draw in the editor, where Awake may not have run, so the camera and collider
        // are fetched on demand.
        if (mainCamera == null) mainCamera = Camera.main;
        if (bossCollider == null) bossCollider = GetComponent<Collider2D>();
        if (mainCamera == null || bossCollider == null) return;
        // In play mode the cached half sizes match what PickNewPatrolTarget uses. In edit mode the
        // collider is read live.
        float currentBossHalfWidth = Application.isPlaying ? bossHalfWidth : bossCollider.bounds.extents.x;
        float currentBossHalfHeight = Application.isPlaying ? bossHalfHeight : bossCollider.bounds.extents.y;
        float bossZ = this.transform.position.z;
        float minX = mainCamera.ViewportToWorldPoint(new Vector3(0f, 0f, bossZ)).x;
        float maxX = mainCamera.ViewportToWorldPoint(new Vector3(1f, 0f, bossZ)).x;
        float gizmoTargetCenterY = mainCamera.ViewportToWorldPoint(new Vector3(0.5f, targetPatrolViewportY, bossZ)).y;
        float paddedMinX = minX + screenEdgePaddingHorizontal; float paddedMaxX = maxX - screenEdgePaddingHorizontal;
        float paddedMinY = gizmoTargetCenterY - (verticalPatrolRange / 2f) + screenEdgePaddingVertical; float paddedMaxY = gizmoTargetCenterY + (verticalPatrolRange / 2f) - screenEdgePaddingVertical;
        // Repeats the padding and half-size clamps of CalculateBounds and PickNewPatrolTarget. The
        // cyan rectangle therefore outlines where patrol targets can land.
        float gizmoMinPatrolX = paddedMinX + currentBossHalfWidth; float gizmoMaxPatrolX = paddedMaxX - currentBossHalfWidth;
        float gizmoMinPatrolY = paddedMinY + currentBossHalfHeight; float gizmoMaxPatrolY = paddedMaxY - currentBossHalfHeight;
        if (gizmoMaxPatrolX < gizmoMinPatrolX) gizmoMaxPatrolX = gizmoMinPatrolX;
        if (gizmoMaxPatrolY < gizmoMinPatrolY) gizmoMaxPatrolY = gizmoMinPatrolY;
        Vector3 topLeftPatrolArea = new Vector3(gizmoMinPatrolX, gizmoMaxPatrolY, bossZ);
        Vector3 topRightPatrolArea = new Vector3(gizmoMaxPatrolX, gizmoMaxPatrolY, bossZ);
        Vector3 bottomLeftPatrolArea = new Vector3(gizmoMinPatrolX, gizmoMinPatrolY, bossZ);
        Vector3 bottomRightPatrolArea = new Vector3(gizmoMaxPatrolX, gizmoMinPatrolY, bossZ);
        Gizmos.color = Color.cyan; Gizmos.DrawLine(topLeftPatrolArea, topRightPatrolArea); Gizmos.DrawLine(topRightPatrolArea, bottomRightPatrolArea); Gizmos.DrawLine(bottomRightPatrolArea, bottomLeftPatrolArea); Gizmos.DrawLine(bottomLeftPatrolArea, topLeftPatrolArea);
        // The current target and a line to it are shown only while patrolling in play mode.
        if (Application.isPlaying && hasPatrolTarget && _currentState == BossMoveState.Patrolling) { Gizmos.color = Color.green; Gizmos.DrawSphere(currentPatrolTarget, 0.3f); Gizmos.DrawLine(transform.position, currentPatrolTarget); }
    }
}
