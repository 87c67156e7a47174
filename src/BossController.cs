/*
 * Runs a boss's AI as a state machine driven by one coroutine. After a random idle wait it picks a
 * ready ability from the current phase's list, optionally plays a series of warning dashes, runs
 * the ability's own coroutine, then waits out a global cooldown before going idle again.
 * BossHealth events swap the active ability list on a phase change and stop the AI coroutines on
 * defeat. A player stun cancels the running ability flow, hands the stun to Stunnable, and
 * restarts the main loop so it waits out the stun. Fire-point helpers give abilities spawn
 * transforms, and several of them fall back to the boss's own transform when none are assigned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// These three are required so Awake's GetComponent calls always find Health, Movement and the stun
/// component; AudioSource is not required and is added in Awake instead.
/// </summary>
[RequireComponent(typeof(BossHealth), typeof(BossMovement), typeof(Stunnable))]
public class BossController : MonoBehaviour
{
    public enum BossAIState
    {
        /// <summary>
        /// As the first member this is the default value of _currentState until Start sets Idle,
        /// and CanCurrentlyDeflect refuses deflection while in it.
        /// </summary>
        Initializing,
        Idle,
        ChoosingAbility,
        PerformingTell,
        CastingAbility,
        GlobalCooldown,
        StunnedByPlayer,
        Defeated
    }

    [Header("Ability Lists by Phase")]
    [SerializeField] private List<BossAbilityBase> abilitiesPhase1 = new List<BossAbilityBase>();
    [SerializeField] private List<BossAbilityBase> abilitiesPhase2 = new List<BossAbilityBase>();
    [SerializeField] private List<BossAbilityBase> abilitiesPhase3 = new List<BossAbilityBase>();

    [Header("AI Timing & Behavior")]
    [SerializeField] private float minIdleTime = 1f;
    [SerializeField] private float maxIdleTime = 3f;
    [SerializeField] private float globalCooldownAfterAbility = 1.5f;
    [SerializeField] private string playerTag = "Player";

    [Header("Tell Dash Wind-up Effects")]
    [Tooltip("Efecto de sonido que se reproduce justo antes de cada dash de aviso.")]
    [SerializeField] private AudioClip preDashSound;
    [Tooltip("Efecto visual que se instancia justo antes de cada dash de aviso.")]
    [SerializeField] private GameObject preDashVFX;
    [Tooltip("Tiempo de espera (en segundos) después de los efectos y antes de que comience el dash.")]
    [SerializeField] private float preDashWindupTime = 0.3f;

    [Header("Tell Dash Targets Settings")]
    [Tooltip("How far from the screen center (0.5) to pick dash targets. 0.1=cerca del borde, 0.4=más cerca del centro")]
    [Range(0.05f, 0.45f)]
    [SerializeField] private float tellDashHorizontalViewportMargin = 0.1f;
    [SerializeField, Range(0.5f, 0.95f)] private float tellDashTargetViewportYMin = 0.6f;
    [SerializeField, Range(0.5f, 0.95f)] private float tellDashTargetViewportYMax = 0.9f;

    [Header("Fire Points System")]
    [Tooltip("Array of Transform fire points where projectiles can be spawned. Abilities can request specific points.")]
    [SerializeField] private Transform[] firePoints;

    private BossAIState _currentState;
    private Coroutine _mainLogicCoroutine;
    private Coroutine _currentAbilityExecutionCoroutine;
    private Coroutine _tellDashesCoroutine;

    private int _currentBossPhase = 1;
    private List<BossAbilityBase> _currentPhaseAbilities = new List<BossAbilityBase>();
    /// <summary>
    /// Maps each ability to the Time.time at which it becomes ready. SelectAbility reads it with
    /// the indexer, so every non-null ability in the phase lists needs an entry, which Start
    /// creates.
    /// </summary>
    private Dictionary<BossAbilityBase, float> _abilityCooldowns = new Dictionary<BossAbilityBase, float>();
    private Camera _mainCamera;
    private bool _isPerformingTellDashes;
    /// <summary>
    /// Set by TriggerStunnedState, then consumed and reset to zero by the StunnedByPlayer case of
    /// MainLogicLoop.
    /// </summary>
    private float _currentStunDuration;

    [Header("Core Components (Auto-fetched)")]
    public BossHealth Health { get; private set; }
    public BossMovement Movement { get; private set; }
    public Animator BossAnimator { get; private set; }
    public AudioSource BossAudioSource { get; private set; }
    public Transform PlayerTransform { get; private set; }
    private BossAbilityBase _currentlyExecutingAbility;

    public bool IsVulnerableToPlayerCounter { get; set; }
    public BossAbilityBase CurrentlyExecutingAbility { get { return _currentlyExecutingAbility; } }

    private Stunnable _stunnable;

    private void Awake()
    {
        Health = GetComponent<BossHealth>();
        Movement = GetComponent<BossMovement>();
        BossAnimator = GetComponentInChildren<Animator>();
        BossAudioSource = GetComponent<AudioSource>();
        _stunnable = GetComponent<Stunnable>();

        // Adding a source when none exists lets PerformTellDashes play the pre-dash sound without
        // further checks.
        if (BossAudioSource == null)
        {
            BossAudioSource = gameObject.AddComponent<AudioSource>();
        }
        // Cached once; GetRandomDashTarget converts viewport points through this camera.
        _mainCamera = Camera.main;
    }

    private void Start()
    {
        GameObject playerObj = GameObject.FindGameObjectWithTag(playerTag);
        if (playerObj != null)
        {
            PlayerTransform = playerObj.transform;
        }
        else
        {
            Debug.LogError("BossController: Player not found! Make sure player is tagged correctly.");
        }

        // OnBossDefeated is static and shared by every boss, so HandleBossDefeated compares the
        // object it receives with its own. Both handlers are removed in OnDestroy.
        Health.OnPhaseChanged += HandlePhaseChange;
        BossHealth.OnBossDefeated += HandleBossDefeated;

        // Seeding with the current time makes every ability selectable at once, since
        // SelectAbility only needs Time.time to be at least the stored value. An ability listed in
        // more than one phase keeps its first entry.
        InitializeCooldowns(abilitiesPhase1);
        InitializeCooldowns(abilitiesPhase2);
        InitializeCooldowns(abilitiesPhase3);

        // Picks the ability list for the phase Health reports right now, without waiting for a
        // change event.
        HandlePhaseChange(Health.CurrentPhase);
        // The state must be Idle before the loop starts. Initializing matches no case, and a pass
        // that never yields would spin forever within one frame.
        SetState(BossAIState.Idle);
        _mainLogicCoroutine = StartCoroutine(MainLogicLoop());
    }

    private void OnDestroy()
    {
        if (Health != null) Health.OnPhaseChanged -= HandlePhaseChange;
        BossHealth.OnBossDefeated -= HandleBossDefeated;
        if (_mainLogicCoroutine != null) StopCoroutine(_mainLogicCoroutine);
        if (_currentAbilityExecutionCoroutine != null) StopCoroutine(_currentAbilityExecutionCoroutine);
    }

    private void InitializeCooldowns(List<BossAbilityBase> abilities)
    {
        foreach (var ability in abilities)
        {
            if (ability != null && !_abilityCooldowns.ContainsKey(ability))
            {
                _abilityCooldowns[ability] = Time.time;
            }
        }
    }

    private void SetState(BossAIState newState)
    {
        if (_currentState == newState) return;
        _currentState = newState;
    }

    private void HandlePhaseChange(int newPhase)
    {
        _currentBossPhase = newPhase;
        Debug.Log($"BossController acknowledging phase: {newPhase}");
        switch (newPhase)
        {
            case 1: _currentPhaseAbilities = abilitiesPhase1; break;
            case 2: _currentPhaseAbilities = abilitiesPhase2; break;
            case 3: _currentPhaseAbilities = abilitiesPhase3; break;
            // Any phase number other than 1 to 3 uses the phase 1 list. _currentBossPhase still
            // keeps the raw number passed to CanSelect, and the list is assigned by reference.
            default: _currentPhaseAbilities = abilitiesPhase1; break;
        }
    }

    private void HandleBossDefeated(GameObject bossObject)
    {
        if (bossObject == this.gameObject)
        {
            SetState(BossAIState.Defeated);
            if (_mainLogicCoroutine != null) StopCoroutine(_mainLogicCoroutine);
            if (_currentAbilityExecutionCoroutine != null) StopCoroutine(_currentAbilityExecutionCoroutine);
            Movement.StopCurrentMovement(true);
            Movement.StopShake();
            Debug.Log("BossController: Boss has been defeated. AI processing stopped.");
        }
    }

    /// <summary>
    /// Each pass handles one state and yields before the next pass. A stun restarts the loop, so
    /// an idle wait that is already running is dropped and the stun wait begins at once.
    /// </summary>
    private IEnumerator MainLogicLoop()
    {
        while (_currentState != BossAIState.Defeated)
        {
            switch (_currentState)
            {
                case BossAIState.Idle:
                    Movement.SetState(BossMovement.BossMoveState.Patrolling);
                    // The float overload of Random.Range includes both ends, so with the defaults
                    // the wait is anywhere from 1 to 3 seconds.
                    yield return new WaitForSeconds(UnityEngine.Random.Range(minIdleTime, maxIdleTime));
                    SetState(BossAIState.ChoosingAbility);
                    break;

                case BossAIState.ChoosingAbility:
                    BossAbilityBase selectedAbility = SelectAbility();
                    if (selectedAbility != null)
                    {
                        // StartCoroutine runs ExecuteAbilityFlow up to its first yield before
                        // returning, so the state has already left ChoosingAbility by the next
                        // pass and no second ability is started.
                        _currentAbilityExecutionCoroutine = StartCoroutine(ExecuteAbilityFlow(selectedAbility));
                    }
                    else
                    {
                        SetState(BossAIState.Idle);
                    }
                    yield return null;
                    break;

                // ExecuteAbilityFlow owns these states; the loop only polls once per frame until
                // that flow sets Idle.
                case BossAIState.PerformingTell:
                case BossAIState.CastingAbility:
                case BossAIState.GlobalCooldown:
                    yield return null;
                    break;
                case BossAIState.StunnedByPlayer:
                    Movement.SetState(BossMovement.BossMoveState.ExecutingAbility);
                    // A duration of zero or less skips the wait and goes straight back to Idle.
                    if (_currentStunDuration > 0)
                    {
                        yield return new WaitForSeconds(_currentStunDuration);
                        _currentStunDuration = 0f;
                    }
                    SetState(BossAIState.Idle);
                    Movement.SetState(BossMovement.BossMoveState.Patrolling);
                    break;
            }
        }
    }

    /// <summary>
    /// Keeps the abilities that are non-null, past their cooldown and accepted by CanSelect, then
    /// picks one uniformly. For example, with three candidates the int Range(0, 3) yields index 0,
    /// 1 or 2. It returns null when nothing qualifies, which sends the loop back to Idle.
    /// </summary>
    private BossAbilityBase SelectAbility()
    {
        List<BossAbilityBase> availableAbilities = new List<BossAbilityBase>();
        foreach (var ability in _currentPhaseAbilities)
        {
            if (ability != null && Time.time >= _abilityCooldowns[ability] && ability.CanSelect(this, _currentBossPhase))
            {
                availableAbilities.Add(ability);
            }
        }
        if (availableAbilities.Count > 0)
        {
            return availableAbilities[UnityEngine.Random.Range(0, availableAbilities.Count)];
        }
        return null;
    }

    private IEnumerator ExecuteAbilityFlow(BossAbilityBase ability)
    {
        _currentlyExecutingAbility = ability;
        if (ability.numberOfDashesTell > 0)
        {
            SetState(BossAIState.PerformingTell);
            // Yielding on the tell coroutine makes casting wait for every dash. The handle is kept
            // so TriggerStunnedState can stop the dashes as well.
            yield return _tellDashesCoroutine = StartCoroutine(PerformTellDashes(ability.numberOfDashesTell));
        }

        SetState(BossAIState.CastingAbility);
        yield return StartCoroutine(ability.UseAbility(this));

        // The cooldown counts from the ability's end, not its start. An ability that finishes at
        // 20 s with a cooldownTime of 5 becomes selectable again at 25 s, and the global cooldown
        // below runs during that time.
        _abilityCooldowns[ability] = Time.time + ability.cooldownTime;
        SetState(BossAIState.GlobalCooldown);
        yield return new WaitForSeconds(globalCooldownAfterAbility);
        SetState(BossAIState.Idle);
        // The references are cleared here only when the flow finishes normally; a stun clears them
        // itself.
        _currentAbilityExecutionCoroutine = null;
        _currentlyExecutingAbility = null;
    }

    private IEnumerator PerformTellDashes(int dashCount)
    {
        _isPerformingTellDashes = true;
        // The starting side is random and flips after each dash. With three dashes starting left,
        // the targets are left, right, left.
        bool preferLeftNext = UnityEngine.Random.value > 0.5f;

        for (int i = 0; i < dashCount; i++)
        {
            Vector3 targetDashPosition = GetRandomDashTarget(preferLeftNext);
            // The lambda passed to PerformDash captures this local, and WaitUntil polls it every
            // frame. The loop only moves on once BossMovement invokes that callback.
            bool dashCompleted = false;

            if (preDashSound != null && BossAudioSource != null)
            {
                BossAudioSource.PlayOneShot(preDashSound);
            }
            if (preDashVFX != null)
            {
                // The effect is spawned at the boss's position with no parent and is not destroyed
                // by this method.
                Instantiate(preDashVFX, transform.position, Quaternion.identity);
            }

            if (preDashWindupTime > 0)
            {
                yield return new WaitForSeconds(preDashWindupTime);
            }

            Movement.PerformDash(targetDashPosition, () => {
                dashCompleted = true;
            });

            yield return new WaitUntil(() => dashCompleted);

            preferLeftNext = !preferLeftNext;
            // The 0.1 s gap is placed only between dashes, never after the last one.
            if (i < dashCount - 1)
            {
                yield return new WaitForSeconds(0.1f);
            }
        }
        _isPerformingTellDashes = false;
    }

    private Vector3 GetRandomDashTarget(bool preferLeft)
    {
        // The margin is measured from the nearer screen edge. With 0.1, the target x is 0.1 of the
        // viewport on the left or 0.9 on the right.
        float horizontalViewport = preferLeft ? tellDashHorizontalViewportMargin : (1 - tellDashHorizontalViewportMargin);
        float verticalViewport = UnityEngine.Random.Range(tellDashTargetViewportYMin, tellDashTargetViewportYMax);
        // In ViewportToWorldPoint the z value is the distance in front of the camera. With a near
        // plane of 0.3, the point lies 10.3 units away.
        return _mainCamera.ViewportToWorldPoint(new Vector3(horizontalViewport, verticalViewport, _mainCamera.nearClipPlane + 10f));
    }

    /// <summary>
    /// Ignored once the boss is defeated. A request that arrives while Stunnable already reports a
    /// stun is dropped, so a second call cannot extend a running stun.
    /// </summary>
    public void TriggerStunnedState(float duration)
    {
        if (_currentState == BossAIState.Defeated) return;
        Debug.Log($"BossController: Player requests stun for {duration} seconds.");

        if (_stunnable != null && !_stunnable.IsCurrentlyStunned)
        {
            Debug.Log($"BossController: Delegating stun to Stunnable component.");

            // Si se aturde, la habilidad actual se cancela.
            if (_currentAbilityExecutionCoroutine != null)
            {
                Debug.Log("BossController: Stopping current ability execution coroutine due to stun request.");
                // The ability flow and its tell dashes are stopped. The ability's own coroutine
                // runs on, since a parried dive ends itself and restores the boss's layer there.
                StopCoroutine(_currentAbilityExecutionCoroutine);
                if (_tellDashesCoroutine != null) StopCoroutine(_tellDashesCoroutine);
                _currentAbilityExecutionCoroutine = null; // Limpiar referencia
                _currentlyExecutingAbility = null;       // Limpiar referencia
            }

            Movement.StopCurrentMovement(false); // Parar movimiento actual, pero permitir re-planificación
            Movement.SetState(BossMovement.BossMoveState.ExecutingAbility); // Forzar estado para efecto de empuje

            _stunnable.TriggerStun(duration); // Que Stunnable maneje su propio aturdimiento

            // Stunnable keeps its own timer. This copy only controls how long MainLogicLoop stays
            // in StunnedByPlayer, so the two waits run side by side.
            _currentStunDuration = duration; // Almacenar para el control de estado del BossController
            
            // El BossController también necesita reflejar que está en "StunnedByPlayer"
            SetState(BossAIState.StunnedByPlayer); // Esto hará que el MainLogicLoop espere en su case StunnedByPlayer
            if (_mainLogicCoroutine != null) { StopCoroutine(_mainLogicCoroutine); _mainLogicCoroutine = StartCoroutine(MainLogicLoop()); }
            Debug.Log("BossController: AI state set to StunnedByPlayer. BossMovement set to ExecutingAbility.");

        }
        else if (_stunnable == null)
        {
            Debug.LogError("BossController: Stunnable component not found! Cannot apply stun.");
        }
        else if (_stunnable.IsCurrentlyStunned)
        {
            Debug.Log("BossController: Boss is already stunned. Request ignored.");
        }
    }

    /// <summary>
    /// Only consumes IsVulnerableToPlayerCounter and logs the result. The flag is set elsewhere
    /// through its public setter.
    /// </summary>
    public void PlayerSuccessfullyParriedDiveAttack()
    {
        if (IsVulnerableToPlayerCounter)
        {
            Debug.Log($"<color=green>BOSS PARRIED by Player Ghost!</color>");
            IsVulnerableToPlayerCounter = false; // Se consume la oportunidad
        }
        else
        {
            Debug.LogWarning("PlayerParriedDiveAttack fue llamado, pero el jefe no era vulnerable.");
        }
    }

    /// <summary>
    /// Deflection is allowed only in Idle, ChoosingAbility and GlobalCooldown.
    /// </summary>
    public bool CanCurrentlyDeflect()
    {
        if (_currentState == BossAIState.StunnedByPlayer)
        {
            // El jefe ya está aturdido, no puede ser desviado
            return false;
        }

        return _currentState != BossAIState.Initializing &&
               _currentState != BossAIState.Defeated &&
               _currentState != BossAIState.PerformingTell &&
               _currentState != BossAIState.CastingAbility;
    }

    public Transform GetRandomFirePoint()
    {
        if (firePoints == null || firePoints.Length == 0)
        {
            Debug.LogWarning("[BossController] No fire points assigned! Using boss position as fallback.");
            // Abilities receive the boss's own transform, so they can still spawn at its centre.
            return transform;
        }

        return firePoints[UnityEngine.Random.Range(0, firePoints.Length)];
    }

    public Transform[] GetAllFirePoints()
    {
        if (firePoints == null || firePoints.Length == 0)
        {
            Debug.LogWarning("[BossController] No fire points assigned! Returning empty array.");
            return new Transform[0];
        }

        // This is the serialized array itself, not a copy, so a caller's writes to it change the
        // boss's fire points.
        return firePoints;
    }

    /// <summary>
    /// Any index outside the array, including negatives, or a missing array yields the boss
    /// transform instead of throwing.
    /// </summary>
    public Transform GetFirePointByIndex(int index)
    {
        if (firePoints == null || index < 0 || index >= firePoints.Length)
        {
            Debug.LogWarning($"[BossController] Fire point index {index} is out of bounds! Available points: {firePoints?.Length ?? 0}. Using boss transform as fallback.");
            return transform;
        }

        return firePoints[index];
    }

    /// <summary>
    /// Draws indices without replacement from a shrinking list, so the points returned are
    /// distinct. With five points, a request for 3 gives three different ones, a request for 8
    /// gives all five in random order, and a request for 0 gives an empty array.
    /// </summary>
    public Transform[] GetRandomFirePoints(int requestedCount)
    {
        if (firePoints == null || firePoints.Length == 0)
        {
            Debug.LogWarning("[BossController] No fire points assigned! Returning boss transform as single fallback.");
            return new Transform[] { transform };
        }

        int actualCount = Mathf.Min(requestedCount, firePoints.Length);
        Transform[] selectedPoints = new Transform[actualCount];
        List<int> availableIndices = new List<int>();

        for (int i = 0; i < firePoints.Length; i++)
        {
            availableIndices.Add(i);
        }

        for (int i = 0; i < actualCount; i++)
        {
            int randomIndex = UnityEngine.Random.Range(0, availableIndices.Count);
            int pointIndex = availableIndices[randomIndex];
            selectedPoints[i] = firePoints[pointIndex];
            availableIndices.RemoveAt(randomIndex);
        }

        return selectedPoints;
    }

    /// <summary>
    /// With four points, start 2 and count 3, wrapping gives indices 2, 3, 0 and no wrapping gives
    /// 2, 3. With wrapping and a count above the length, points repeat: start 0 and count 6 give 0,
    /// 1, 2, 3, 0, 1.
    /// </summary>
    public Transform[] GetFirePointsInSequence(int startIndex, int count, bool wrap = true)
    {
        if (firePoints == null || firePoints.Length == 0)
        {
            Debug.LogWarning("[BossController] No fire points assigned! Returning boss transform as single fallback.");
            return new Transform[] { transform };
        }

        List<Transform> selectedPoints = new List<Transform>();

        for (int i = 0; i < count; i++)
        {
            int currentIndex = startIndex + i;
            
            if (wrap)
            {
                currentIndex = currentIndex % firePoints.Length;
            }
            else if (currentIndex >= firePoints.Length)
            {
                break;
            }

            selectedPoints.Add(firePoints[currentIndex]);
        }

        return selectedPoints.ToArray();
    }

    /// <summary>
    /// A null fire point falls back to the boss's current position.
    /// </summary>
    public Vector3 GetSafeSpawnPosition(Transform firePoint)
    {
        if (firePoint != null)
        {
            return firePoint.position;
        }
        
        return transform.position;
    }

    /// <summary>
    /// Returns zero when the array was never assigned.
    /// </summary>
    public int GetFirePointCount()
    {
        return firePoints?.Length ?? 0;
    }
}
