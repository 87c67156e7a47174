using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayerCounterAttack : MonoBehaviour
{
    [Header("Counter Attack Settings")]
    [Tooltip("Daño base que hace cada ala al impactar y encajarse.")]
    public float wingImpactDamage = 15f;
    [Tooltip("Daño adicional del finisher cuando ambas alas rotan.")]
    public float finisherDamage = 50f;
    [Tooltip("Duración de la animación/efecto del finisher antes de que las alas regresen.")]
    public float finisherDuration = 1.0f;
    [Tooltip("Tiempo en segundos que tarda un ala en estar disponible de nuevo tras ser lanzada.")]
    public float wingRechargeTime = 4.0f;
    [Tooltip("Tiempo (en segundos) que un enemigo no puede ser objetivo de un nuevo contraataque tras iniciar uno.")]
    public float targetImmunityCooldown = 1.0f;

    [Header("Wing Visuals & Prefabs")]
    [Tooltip("GameObject del ala derecha visual en el modelo del jugador.")]
    public GameObject playerRightWingVisual;
    [Tooltip("GameObject del ala izquierda visual en el modelo del jugador.")]
    public GameObject playerLeftWingVisual;
    [Tooltip("Prefab del proyectil de ala que se lanza.")]
    public GameObject wingProjectilePrefab;

    [Tooltip("Si está activado, ambas alas se lanzarán secuencialmente después de una única intercepción exitosa.")]
    public bool launchBothWingsOnSingleIntercept = false;
    [Tooltip("Intervalo de tiempo en segundos entre el lanzamiento del ala derecha y la izquierda en el modo de lanzamiento dual.")]
    public float dualLaunchInterval = 0.2f; // Tiempo entre el lanzamiento de cada ala
    [Tooltip("Duración de la intangibilidad en segundos durante el modo de lanzamiento dual. Si es <= 0, dura hasta el final de la secuencia.")]
    public float dualWingIntangibilityDuration = 1.5f;

    [Header("Slow Motion Specifics for Wing Counter")]
    [Tooltip("Duración de la ralentización para esta habilidad.")]
    public float wingCounterSlowmoDuration = 1.5f;
    [Tooltip("Factor de ralentización (ej: 0.5 para mitad de velocidad, 0.1 para muy lento).")]
    public float wingCounterSlowmoFactor = 0.25f; // Aún más lento para dramatismo

    [Header("Counter Finisher Effects")]
    [Tooltip("VFX a instanciar en el jefe cuando el finisher aplica daño.")]
    public GameObject finisherImpactVFXPrefab;

    [Header("Counter Rotation (Special Attack Style)")]
    [Tooltip("Tiempo en segundos para rotar al jugador hacia el jefe al iniciar el counter.")]
    public float rotateToBossDuration = 0.2f;
    [Tooltip("Tiempo en segundos para mantener al jugador encarando al jefe.")]
    public float holdBossRotationDuration = 0.3f;
    [Tooltip("Tiempo en segundos para rotar al jugador de vuelta a su orientación normal (arriba).")]
    public float rotateToUprightDuration = 0.2f;
    [Tooltip("Velocidad de la rotación (grados por segundo) para encarar y volver.")]
    public float counterRotationSpeed = 720f;

    // Estado privado
    private bool _isRightWingAvailable = true;
    private bool _isLeftWingAvailable = true;
    private Dictionary<Transform, List<WingProjectile>> _wingsOnTargets = new Dictionary<Transform, List<WingProjectile>>(); // Targets que tienen alas
    private List<Transform> _immuneTargets = new List<Transform>(); // Targets inmunes (cooldownreciente)
    private List<GameObject> _activeLaunchedWings = new List<GameObject>(); // Alas actualmente en vuelo
    private bool _lockOnWasActiveAtStartOfCounter = false; // Para rastrear estado de lock-on
    private bool _counterAttackMadePlayerIntangible = false;
    private Coroutine _initialRotationCoroutine; // Para poder detenerla si es necesario

    // Referencias
    private PlayerHealth _playerHealth;
    private PlayerMovement _playerMovement;
    private PlayerShooting _playerShooting;
    private PlayerStats _playerStats;

    // Sonidos para el ataque de shurikens
    [Header("Shuriken Attack Sounds")]
    [SerializeField] private AudioClip wingLaunchSound;
    [SerializeField] private AudioClip finisherChargeSound;
    [SerializeField] private AudioClip finisherImpactSound;
    [SerializeField] private AudioClip chainBreakSound;

    void Awake()
    {
        _playerHealth = GetComponent<PlayerHealth>();
        _playerMovement = GetComponent<PlayerMovement>();
        if (_playerMovement == null) { Debug.LogError("PlayerCounterAttack: PlayerMovement no encontrado en el jugador!"); }
        _playerShooting = GetComponent<PlayerShooting>();
        if (_playerShooting == null) { Debug.LogError("PlayerCounterAttack: PlayerShooting no encontrado en el jugador!"); }
        _playerStats = GetComponent<PlayerStats>();
        if (_playerStats == null) { Debug.LogError("PlayerCounterAttack: PlayerStats no encontrado en el jugador!"); }
        if (playerRightWingVisual == null || playerLeftWingVisual == null) { Debug.LogWarning("PlayerCounterAttack: Visuals de las alas del jugador no asignados."); }
        if (wingProjectilePrefab == null) { Debug.LogError("PlayerCounterAttack: Prefab del proyectil de ala no asignado!"); }
    }

    void Start()
    {
        if (_playerHealth != null) {
            _playerHealth.OnPlayerDeath.AddListener(HandlePlayerDeath);
        }
        // This is a static event, so it must be unsubscribed in OnDestroy or the handler would
        // outlive this object.
        BossHealth.OnBossDefeated += HandleBossDefeated;
    }

    void OnDestroy()
    {
        if (_playerHealth != null) { 
            _playerHealth.OnPlayerDeath.RemoveListener(HandlePlayerDeath);
        }
        BossHealth.OnBossDefeated -= HandleBossDefeated;
        if (_initialRotationCoroutine != null) {
            StopCoroutine(_initialRotationCoroutine);
            _initialRotationCoroutine = null;
            // If the rotation coroutine is interrupted, rotation control would otherwise stay
            // disabled.
            if(_playerMovement != null && !_playerMovement.CanControlRotation) {
                 _playerMovement.SetRotationControl(true);
            }
        }
    }

    private void HandlePlayerDeath() {
        Debug.Log("<color=red>HandlePlayerDeath: Player died! Calling ResetAllCounters.</color>");
        ResetAllCounters();
    }
    
    private void HandleBossDefeated(GameObject bossObject) {
        Debug.Log("<color=red>HandleBossDefeated: Boss defeated! Removing it from targets.</color>");
        // Wings lodged in a defeated boss are destroyed and dropped from tracking, so a finisher
        // cannot trigger on it.
        if (bossObject != null && _wingsOnTargets.ContainsKey(bossObject.transform)) {
            foreach (var wing in _wingsOnTargets[bossObject.transform]) {
                if (wing != null) {
                    // Each wing is removed from the active list before it is destroyed, so a reset
                    // does not destroy it again.
                    _activeLaunchedWings.Remove(wing.gameObject);
                    Destroy(wing.gameObject);
                }
            }
            _wingsOnTargets.Remove(bossObject.transform);
        }
    }

    // --- Método para Iniciar el Counter (Llamado por SlowmoInterceptor) ---
    public void InitiateCounterAttack(Transform targetEnemy)
    {
        // The ability does nothing until it is unlocked in PlayerStats.
        if (!_playerStats.counterAttackUnlocked) {
            return;
        }

        if (wingProjectilePrefab == null) { return; }
        // A target stays immune until its cooldown coroutine removes it or ResetAllCounters clears
        // the list.
        if (_immuneTargets.Contains(targetEnemy)) {
            Debug.Log($"Intento de contraataque a {targetEnemy.name}, pero es inmune temporalmente.");
            return;
        }

        if (_playerMovement != null) {
            _lockOnWasActiveAtStartOfCounter = _playerMovement.IsLockOnActive;
            // The player only turns when lock-on is off. A rotation already running is not
            // restarted.
            if (!_lockOnWasActiveAtStartOfCounter && _initialRotationCoroutine == null) {
                _initialRotationCoroutine = StartCoroutine(RotateTowardsBossAndBackDuringCounter(targetEnemy));
            }
        }

        // The slow motion runs whether or not any wing actually launches.
        if (TimeManager.Instance != null) {
            TimeManager.Instance.DoSlowmotion(wingCounterSlowmoDuration, wingCounterSlowmoFactor);
        }

        // In dual mode both wings launch with a delay between them. Otherwise at most one wing
        // launches, the right one first.
        if (launchBothWingsOnSingleIntercept) {
            StartCoroutine(PerformDualWingLaunchSequence(targetEnemy));
        } else {
            LaunchAvailableWing(targetEnemy);
        }
        
        // Immunity starts even if no wing was available, so repeated intercepts on this target
        // within targetImmunityCooldown seconds are ignored.
        StartCoroutine(TargetImmunityCooldownCoroutine(targetEnemy));
    }

    private void LaunchAvailableWing(Transform target) {
        if (_isRightWingAvailable) {
            LaunchWing(isRightWing: true, target);
        } else if (_isLeftWingAvailable) {
            LaunchWing(isRightWing: false, target);
        } else {
            Debug.Log("Intento de contraataque, pero no hay alas disponibles.");
        }
    }

    private IEnumerator PerformDualWingLaunchSequence(Transform target) {
        if (!_isRightWingAvailable && !_isLeftWingAvailable) {
            Debug.Log("<color=cyan>PerformDualWingLaunchSequence: Ninguna ala disponible.</color>");
            yield break;
        }

        Debug.Log("<color=cyan>PerformDualWingLaunchSequence: Iniciando lanzamiento dual.</color>");

        // --- Activar Intangibilidad para el Modo Dual ---
        if (_playerHealth != null) {
            // Usar la coroutine para la intangibilidad temporal
            StartCoroutine(DualWingIntangibilityCoroutine());
        }
        // --- Fin Intangibilidad ---

        if (_isRightWingAvailable) {
            LaunchWing(isRightWing: true, target);
            // The interval only applies after a right-wing launch. If the right wing is
            // unavailable, the left one launches immediately.
            yield return new WaitForSeconds(dualLaunchInterval);
        }

        // Availability is checked again here because it can have changed during the wait.
        if (_isLeftWingAvailable) {
            LaunchWing(isRightWing: false, target);
        }
        // La intangibilidad se gestiona por su propia coroutine
    }

    private void LaunchWing(bool isRightWing, Transform target) {
        Debug.Log($"Lanzando Ala {(isRightWing ? "Derecha" : "Izquierda")} hacia {target.name}");

        GameObject wingVisual = isRightWing ? playerRightWingVisual : playerLeftWingVisual;
        
        // Marcar como no disponible ANTES de desactivar el visual, por si el visual afecta el estado.
        if (isRightWing) _isRightWingAvailable = false; else _isLeftWingAvailable = false;

        if (wingVisual != null) {
            wingVisual.SetActive(false);
        }

        // Posición de inicio basada en la posición del ala visual que se desactiva
        Vector3 launchPosition = (wingVisual != null) ? wingVisual.transform.position : transform.position;
        Quaternion launchRotation = (wingVisual != null) ? wingVisual.transform.rotation : transform.rotation;

        // --- Instanciar y lanzar el proyectil ---
        GameObject wingGO = Instantiate(wingProjectilePrefab, launchPosition, launchRotation);
        // The wing is tracked even if it has no WingProjectile component, so a reset still
        // destroys it.
        _activeLaunchedWings.Add(wingGO);
        WingProjectile wingProj = wingGO.GetComponent<WingProjectile>();
        if (wingProj != null) {
            wingProj.Initialize(target, wingImpactDamage, isRightWing, this);
            // Reproducir sonido de lanzamiento del ala
            if (wingLaunchSound != null && AudioManager.Instance != null) {
                AudioManager.Instance.PlaySFX(wingLaunchSound, 1f);
            }
        } else {
            Debug.LogError("WingProjectilePrefab no tiene el script WingProjectile adjunto!");
        }

        // Recharge counts from launch, not from the wing's return or destruction. With
        // wingRechargeTime = 4, a wing thrown at t = 0 is usable again at t = 4 even if its
        // finisher is still running.
        StartCoroutine(RechargeWingCoroutine(isRightWing));
    }

    private IEnumerator RechargeWingCoroutine(bool isRightWing) {
        yield return new WaitForSeconds(wingRechargeTime);
        if (isRightWing) {
            _isRightWingAvailable = true;
            if (playerRightWingVisual != null) playerRightWingVisual.SetActive(true);
            Debug.Log("Ala Derecha Recargada.");
        } else {
            _isLeftWingAvailable = true;
            if (playerLeftWingVisual != null) playerLeftWingVisual.SetActive(true);
            Debug.Log("Ala Izquierda Recargada.");
        }
    }

    // --- Método para Registrar Ala en Objetivo (Llamado por WingProjectile) ---
    public void RegisterWingOnTarget(WingProjectile wing, Transform target) {
        // A null target is never stored as a dictionary key.
        if (target == null) {
            Debug.LogWarning("RegisterWingOnTarget recibió un objetivo nulo.");
            return;
        }

        if (!_wingsOnTargets.ContainsKey(target)) {
            _wingsOnTargets[target] = new List<WingProjectile>();
        }
        _wingsOnTargets[target].Add(wing);
        Debug.Log($"Ala {_wingsOnTargets[target].Count} encajada en {target.name}.");

        // --- Iniciar Finisher si ya tiene 2 alas ---
        if (_wingsOnTargets[target].Count >= 2) {
            // The finisher keeps this list by reference, and the key is removed at once, so a
            // later wing on the same target starts a new list and needs a second wing to trigger
            // another finisher.
            StartCoroutine(ExecuteFinisherSequence(target, _wingsOnTargets[target])); // Pasamos la lista
            _wingsOnTargets.Remove(target);
        }
    }

    // --- Coroutine para Ejecutar el Finisher (Rotación + Daño) ---
    private IEnumerator ExecuteFinisherSequence(Transform target, List<WingProjectile> wingsOnTarget) {
        if (target == null) { Debug.LogWarning("Finisher intentado sobre objetivo nulo."); 
        yield break; }
        
        string targetName = target.name;
        Debug.Log($"Ejecutando FINISHER sobre {targetName}");

        // --- Reproducir sonido de carga del finisher ---
        if (finisherChargeSound != null && AudioManager.Instance != null) {
            AudioManager.Instance.PlaySFX(finisherChargeSound, 1f);
        }
        // Aplicar Stun
        Stunnable targetStunnable = target.GetComponent<Stunnable>();
        if (targetStunnable != null) {
            targetStunnable.TriggerStun(finisherDuration); // El stun dura lo mismo que la animación del finisher
        }

        // Hacer que las alas "hagan el finisher" (ej. roten)
        foreach(var wing in wingsOnTarget) {
            // The wings spin for half of finisherDuration, matching the first wait below. With
            // finisherDuration = 1.0, they spin for 0.5 s, damage lands at 0.5 s and the wings are
            // destroyed at 1.0 s.
            if(wing != null) wing.StartFinisherSpin(finisherDuration * 0.5f); // Girar por un momento
        }

        // Esperar un poco para el efecto visual de la rotación
        yield return new WaitForSeconds(finisherDuration * 0.5f);

        // Verificar si el objetivo todavía existe
        if (target == null) {
            Debug.LogWarning("Finisher abortado: el objetivo fue destruido durante la secuencia.");
            yield break;
        }

        // Aplicar daño del finisher al objetivo
        BossHealth targetHealth = target.GetComponent<BossHealth>();
        // Stun and spin still happen on targets without BossHealth, but those targets take no
        // damage, sound or VFX.
        if (targetHealth != null) {
            targetHealth.TakeDamage(finisherDamage); // No Overcharge del finisher
            Debug.Log("Daño finisher aplicado al objetivo.");
            // Reproducir sonido de impacto del finisher
            if (finisherImpactSound != null && AudioManager.Instance != null) {
                AudioManager.Instance.PlaySFXAtPoint(finisherImpactSound, target.position, 1f);
            }
            // Instanciar VFX en el jefe si está asignado
            if (finisherImpactVFXPrefab != null) {
                Instantiate(finisherImpactVFXPrefab, target.position, Quaternion.identity);
            }
        }

        // Esperar a que termine el efecto visual
        yield return new WaitForSeconds(finisherDuration * 0.5f); 

        // The target may have been destroyed by the finisher's damage, so its name was read before.
        Debug.Log($"Finisher on {targetName} complete. Destroying {wingsOnTarget.Count} wings.");
        
        // --- Destruir las Alas que participaron en el FINISHER ---
        foreach(var wing in wingsOnTarget) { // Usar wingsOnTarget (la lista pasada)
            if(wing != null) {
                _activeLaunchedWings.Remove(wing.gameObject);
                Destroy(wing.gameObject);
            }
        }
    }

    // --- Método para manejar si el jugador es golpeado durante el contraataque (Opcional) ---
    public void NotifyPlayerHit() {
        Debug.Log("Player fue golpeado. Las alas lanzadas continuarán su curso.");
    }
    
    public void ResetAllCounters() {
        Debug.Log("<color=yellow>ResetAllCounters CALLED.</color>");
        // This also stops recharge, immunity, finisher and rotation coroutines, so every flag they
        // would have restored is reset by hand below.
        StopAllCoroutines(); // Detiene todas las coroutines, incluyendo DualWingIntangibilityCoroutine
        // The rotation coroutine is stopped above, so its handle is cleared here to let the next
        // counter rotate.
        _initialRotationCoroutine = null;
        _immuneTargets.Clear();

        // Destruir alas activas
        foreach(var wingGO in _activeLaunchedWings) {
            if(wingGO != null) Destroy(wingGO);
        }
        _activeLaunchedWings.Clear();
        _wingsOnTargets.Clear();

        // Revertir intangibilidad solo si la activó el contraataque
        if (_playerHealth != null && _counterAttackMadePlayerIntangible) {
            _playerHealth.SetIntangible(false);
        }
        _counterAttackMadePlayerIntangible = false; // Resetear flag

        // Reactivar control de rotación si se desactivó
        if (_playerMovement != null) {
            // Rotation control is forced on because the stopped rotation coroutine can no longer
            // restore it.
            _playerMovement.SetRotationControl(true);
        }
        
        // Forzar rotación a hacia arriba (Quaternion.identity asume que "arriba" es la orientación base)
        // Esto es para corregir si el jugador murió mientras estaba rotando al counter.
        transform.rotation = Quaternion.identity; 

        // Recharge coroutines were stopped, so both wings are made available immediately.
        _isRightWingAvailable = true;
        _isLeftWingAvailable = true;
        if (playerRightWingVisual != null) playerRightWingVisual.SetActive(true);
        if (playerLeftWingVisual != null) playerLeftWingVisual.SetActive(true);
    }

    // Coroutine para rotar al jugador hacia el jefe y luego de vuelta
    private IEnumerator RotateTowardsBossAndBackDuringCounter(Transform target) {
        if (target == null) { 
            yield break;
        }

        bool originalRotationControlState = _playerMovement != null ? _playerMovement.CanControlRotation : true;
        if (_playerMovement != null) {
             _playerMovement.SetRotationControl(false);
        }

        // Para la orientación "hacia arriba", la rotación objetivo es Quaternion.identity
        // si asumimos que la orientación base (cuando no hay targeting) ya es hacia arriba.
        Quaternion uprightRotation = Quaternion.identity; 

        // Calcula la rotación para encarar al jefe
        // Asegurarse de que el Up vector para LookRotation sea adecuado para tu juego (ej. Vector3.forward si miras 2D en XZ)
        // Si tu jugador es 2D y normalmente mira hacia arriba en el eje Z local (transform.up es su frente para el disparo),
        // entonces para encarar al boss, la dirección "forward" (Vector3.forward en global) debe mapearse a su frente.
        Quaternion targetLookRotation = Quaternion.LookRotation(Vector3.forward, (target.position - transform.position).normalized);

        // Fase 1: Rotar para encarar al jefe (tiempo limitado)
        float elapsedTime = 0f;
        // The loop ends when either the time runs out or the rotation is reached, whichever comes
        // first.
        while (elapsedTime < rotateToBossDuration && transform.rotation != targetLookRotation)
        {
            // Rotation uses unscaled delta time so the slow motion started by the counter does not
            // stretch the turn. At 720 degrees per second and 0.2 s, the loop covers at most 144
            // degrees before the snap below.
            transform.rotation = Quaternion.RotateTowards(transform.rotation, targetLookRotation, counterRotationSpeed * Time.unscaledDeltaTime);
            elapsedTime += Time.unscaledDeltaTime;
            yield return null;
        }
        // The time-limited loop may stop short of the target angle, so the final rotation is
        // forced here.
        transform.rotation = targetLookRotation; // Asegurar rotación final

        // Mantener encarado por una duración
        if (holdBossRotationDuration > 0f) {
            yield return new WaitForSecondsRealtime(holdBossRotationDuration);
        }

        // Fase 3: Rotar de vuelta a la orientación hacia arriba (tiempo limitado)
        elapsedTime = 0f;
        while (elapsedTime < rotateToUprightDuration && transform.rotation != uprightRotation)
        {
            transform.rotation = Quaternion.RotateTowards(transform.rotation, uprightRotation, counterRotationSpeed * Time.unscaledDeltaTime);
            elapsedTime += Time.unscaledDeltaTime;
            yield return null;
        }
        // The player always ends facing Quaternion.identity, whatever rotation it had before the
        // counter.
        transform.rotation = uprightRotation; // Asegurar rotación final

        // Reactivar control de rotación del jugador
        if (_playerMovement != null) {
            // The state captured before the turn is restored, rather than forcing control on.
            _playerMovement.SetRotationControl(originalRotationControlState);
        }
        // Clearing the handle lets the next counter start a new rotation.
        _initialRotationCoroutine = null;
    }

    /// <summary>
    /// Debe llamarse cuando un proyectil de ala (WingProjectile) intercepta y destruye un disparo enemigo.
    /// Notifica a PlayerShooting para disparar el flash de pantalla.
    /// </summary>
    public void NotifyWingImpactAndTriggerFlash()
    {
        if (_playerShooting != null)
        {
            _playerShooting.TriggerScreenFlash();
        }
        else
        {
            return;
        }
    }

    /// <summary>
    /// Inicia una secuencia de ataque de PARRY específica contra un DiveAttackAbility.
    /// Notifica a la habilidad del jefe y activa SlashAttack.
    /// </summary>
    /// <param name="bossController">El controlador del jefe que realiza el ataque.</param>
    /// <param name="parriedDiveAbility">La instancia de DiveAttackAbility que está siendo parryeada.</param>
    public void StartDiveAttackParrySequence(BossController bossController, DiveAttackAbility parriedDiveAbility)
    {
        if (bossController == null || parriedDiveAbility == null)
        {
            Debug.LogError("StartDiveAttackParrySequence llamado con bossController o parriedDiveAbility nulos.");
            return;
        }

        Debug.Log("<color=lightblue>PlayerCounterAttack: Iniciando secuencia de PARRY para Dive Attack!</color>");

        // 1. Notificar a la habilidad del DiveAttack que fue parryeada
        parriedDiveAbility.NotifyParrySuccess(bossController);

        // 2. Activar el especial SlashAttack en PlayerShooting
        if (_playerShooting != null)
        {
            Debug.Log("<color=lightblue>PlayerCounterAttack: Triggering SlashAttack via PlayerShooting.</color>");
            _playerShooting.ExecuteSpecialAttack(bossController.gameObject);
        }
    }

    /// <summary>
    /// Notifies this script that a wing projectile has been destroyed.
    /// </summary>
    public void OnWingDestroyed(GameObject wingGO)
    {
        // Wings that are not tracked are ignored, so this is safe to call more than once per wing.
        if (_activeLaunchedWings.Contains(wingGO))
        {
            _activeLaunchedWings.Remove(wingGO);
        }
    }

    private IEnumerator DualWingIntangibilityCoroutine()
    {
        if (_playerHealth != null)
        {
            _playerHealth.SetIntangible(true);
            _counterAttackMadePlayerIntangible = true;
            Debug.Log($"<color=cyan>PlayerCounterAttack: Player intangible for {dualWingIntangibilityDuration}s (dual wing).</color>");
            // The wait uses scaled time, unlike the rotation.
            yield return new WaitForSeconds(dualWingIntangibilityDuration); 

            // Solo quitar intangibilidad si la sigue controlando el contraataque
            if (_playerHealth != null && _counterAttackMadePlayerIntangible) {
                _playerHealth.SetIntangible(false);
                _counterAttackMadePlayerIntangible = false;
                Debug.Log("<color=cyan>PlayerCounterAttack: Timed intangibility ended (dual wing).</color>");
            }
        }
    }

    private IEnumerator TargetImmunityCooldownCoroutine(Transform target) {
        if (target != null) {
            _immuneTargets.Add(target);
            yield return new WaitForSeconds(targetImmunityCooldown);
            // A destroyed target is not removed here. It stays in the list until ResetAllCounters
            // clears it.
            if (target != null) { // El target podría haber sido destruido
                _immuneTargets.Remove(target);
            }
        }
    }
}
