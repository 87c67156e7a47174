/*
 * Runs the player ship's weapons each frame: a machine gun, a plasma gun and homing missiles, plus
 * a special attack triggered from outside. Update drives three handlers. The machine gun fires on
 * a countdown and leaves fire-point-indexed tracers and muzzle flashes. The plasma charge builds a
 * timer that gates OnFire and fills a UI image. The missile timer fires at the nearest on-screen
 * enemy. ExecuteSpecialAttack is the entry for the slash: it either runs the coroutine chain of
 * rotating to the target, applying the cut and rotating back upright, or falls back to mine
 * batting, and it shares the rotation coroutine fields with RotateToUpright.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Every stat read in this class (fire rates, damage, unlock flags, cooldowns) goes through
/// PlayerStats, so the component is forced onto the same object.
/// </summary>
[RequireComponent(typeof(PlayerStats))]
public class PlayerShooting : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the first instance; a later duplicate destroys its own game object there.
    /// </summary>
    public static PlayerShooting Instance { get; private set; }

    /// <summary>
    /// Fire points, muzzle flashes and tracers are matched by array index, so element i of each
    /// must belong to the same gun barrel.
    /// </summary>
    [Header("Machine Gun")]
    [SerializeField]
    private Transform[] machineGunFirePoints;

    [SerializeField]
    private float machineGunRange = 20f;

    [SerializeField]
    private LayerMask hitLayers;

    [SerializeField]
    private ParticleSystem[] machineGunMuzzleFlashes;

    [SerializeField]
    private LineRenderer[] machineGunTracers;

    [SerializeField]
    private float tracerDuration = 0.05f;
    
    [SerializeField]
    private GameObject machineGunImpactEffectPrefab;

    [SerializeField]
    private GameObject machineGunProjectilePrefab;

    /// <summary>
    /// Alternating fires one fire point per shot in turn; any other value fires every fire point at
    /// once.
    /// </summary>
    [SerializeField]
    private MachineGunFireMode currentFireMode = MachineGunFireMode.Alternating;

    /// <summary>
    /// When true, the gun counts as firing every unpaused frame regardless of input, and the loop
    /// sound and continuous shake follow the same flag.
    /// </summary>
    [SerializeField]
    [Tooltip("If true, machine gun fires automatically based on fire rate. If false, requires holding the 'MachineGunFire' input.")]
    private bool useAutoFire = true;

    [Header("Machine Gun Effects")]
    [SerializeField]
    private float machineGunShakeDuration = 0.08f;

    [SerializeField]
    private float machineGunShakeMagnitude = 0.05f;

    [SerializeField]
    private AudioClip machineGunLoopSound;

    [Tooltip("Volumen para el sonido en loop de la ametralladora.")]
    [SerializeField]
    [Range(0f, 1f)]
    private float machineGunVolume = 0.8f;

    /// <summary>
    /// Configured in Awake as a looping source; if none is assigned it takes or adds an AudioSource
    /// on this object.
    /// </summary>
    [SerializeField]
    private AudioSource machineGunAudioSource;

    [Header("Continuous Machine Gun Shake")]
    [Tooltip("Activar temblor continuo de cámara mientras dispara la ametralladora.")]
    [SerializeField]
    private bool useContinuousShakeForMachineGun = true;

    [Tooltip("Magnitud del temblor continuo para la ametralladora.")]
    [SerializeField]
    private float machineGunContinuousShakeMagnitude = 0.03f;
    
    [Header("Homing Missiles")]
    [SerializeField]
    private GameObject homingMissilePrefab;

    [SerializeField]
    private Transform[] homingMissileFirePoints;

    [SerializeField]
    private AudioClip homingMissileLaunchSFX;

    [SerializeField]
    [Range(0f, 1f)]
    private float homingMissileVolume = 0.9f;

    [Header("Plasma Gun")]
    [SerializeField]
    private Transform plasmaGunFirePoint;

    [SerializeField]
    private GameObject plasmaProjectilePrefab;

    [Tooltip("El GameObject que contiene la barra de carga del plasma y sus elementos.")]
    [SerializeField]
    private GameObject plasmaChargeUIParent; 

    /// <summary>
    /// Filled from 0 to 1 by UpdatePlasmaChargeUI as plasmaChargeTimer approaches the plasma
    /// cooldown.
    /// </summary>
    private Image plasmaChargeUI; // Found automatically in the children of plasmaChargeUIParent

    [SerializeField]
    private ParticleSystem plasmaChargeLoopEffect;

    [SerializeField]
    private ParticleSystem plasmaChargeStartEffect;

    [SerializeField]
    [Tooltip("How many seconds before full charge should the Loop Effect start?")]
    private float loopEffectStartTimeOffset = 0.2f; // Start loop slightly before charge completes

    [Header("Plasma Gun Effects")]
    [SerializeField]
    private float plasmaShotShakeDuration = 0.15f;
    [SerializeField]
    private float plasmaShotShakeMagnitude = 0.1f;

    [Tooltip("Lista de sonidos para el disparo de plasma. Se elegirá uno al azar.")]
    [SerializeField]
    private List<AudioClip> plasmaFireSounds = new List<AudioClip>();

    // Machine Gun State
    private float machineGunFireTimer = 0f;
    /// <summary>
    /// Wraps modulo the fire-point count after each alternating shot; with two points it goes 0, 1,
    /// 0, 1.
    /// </summary>
    private int nextFirePointIndex = 0; // For alternating fire
    /// <summary>
    /// One slot per tracer, sized in Awake, holding the ShowTracer coroutine currently keeping that
    /// tracer visible, or null.
    /// </summary>
    private List<Coroutine> activeTracerCoroutines = new List<Coroutine>();
    /// <summary>
    /// Seconds charged so far; clamped to the cooldown once charged and reset to 0 by FirePlasma.
    /// </summary>
    private float plasmaChargeTimer = 0f;
    /// <summary>
    /// True from the frame the timer reaches the cooldown until FirePlasma consumes the charge;
    /// OnFire ignores presses while false.
    /// </summary>
    private bool isPlasmaCharged = false;
    /// <summary>
    /// Two-slot start/end buffer that ShowTracer overwrites before handing the points to a
    /// LineRenderer.
    /// </summary>
    private List<Vector3> tracerPoints = new List<Vector3> { Vector3.zero, Vector3.zero };

    // Player References
    private PlayerMovement playerMovement;
    private PlayerInput playerInput;
    private PlayerStats playerStats;
    private InputAction machineGunFireAction;
    private bool wasFiringMachineGunLastFrame = false;

    // Homing Missile state
    private EnemySpawner enemySpawner;
    private Camera mainCamera;
    /// <summary>
    /// Seconds since the last missile volley attempt, compared against homingMissileFireRate.
    /// </summary>
    private float _homingMissileTimer;

    [Header("Special Attack")]
    [SerializeField]
    private Transform specialAttackFirePoint;

    [SerializeField]
    private float specialAttackRotationSpeed = 720f;

    [SerializeField]
    private float rotateToTargetDuration = 0.3f;

    [SerializeField]
    private float rotateToUpDuration = 0.4f;

    [SerializeField]
    private float holdTargetRotationTime = 0.1f;

    [SerializeField]
    private GameObject specialAttackEffectPrefab;

    [SerializeField]
    [Tooltip("Disable player movement during the special attack sequence?")]
    private bool disableMovementDuringSpecial = true;

    [Header("Screen Flash Effect")]
    [SerializeField]
    private Image screenFlashImage;

    [SerializeField]
    private float flashDuration = 0.15f;

    [SerializeField]
    private float flashMaxAlpha = 0.8f;

    [SerializeField]
    private Color flashColor = Color.white;

    [Header("Slash Attack Sounds")]
    [SerializeField]
    private AudioClip slashAttackChargeUpSound;

    [SerializeField]
    private AudioClip slashAttackExecuteSound; // Sonido de ejecución natural
    
    [SerializeField]
    private AudioClip slashAttackEndSound;

    /// <summary>
    /// Non-null while a RotateTowardsTargetCoroutine runs; the coroutine clears it itself, and
    /// RotateToUpright stops it so the two rotations never fight over transform.rotation.
    /// </summary>
    private Coroutine specialAttackRotationCoroutine;

    /// <summary>
    /// Held so a new upright rotation or a new special attack can stop the previous one before
    /// starting.
    /// </summary>
    private Coroutine returnToUprightCoroutine;
    
    // Reference to track the special attack coroutine
    private Coroutine specialAttackCoroutine;

    [Header("Special Attack Stun/Damage Config (Boss Only)")]
    [SerializeField]
    private float specialAttackStunDurationOnBoss = 1.0f;

    /// <summary>
    /// Overwritten in Awake with the minimum of the stat's special attack damage; the boss branch
    /// only checks it is above zero before dealing damage.
    /// </summary>
    [SerializeField]
    private float specialAttackDamageOnBoss = 10f;

    /// <summary>
    /// Two gates apply in order: the purchased upgrade on the meta-progression manager, then the
    /// run's specialAttackUnlocked flag. Without the upgrade only a Tracer gets the batting
    /// fallback and nothing else happens; with it, a non-null target and no running special attack
    /// are also required before the coroutine starts.
    /// </summary>
    public void ExecuteSpecialAttack(GameObject enemyHit)
    {
        // Looked up by scene search on every call rather than cached, so a missing manager simply
        // counts as not purchased.
        MetaProgressionManager upgradeManager =
            FindObjectOfType<MetaProgressionManager>();
        // A null manager or an unpurchased upgrade both land in the else branch below.
        if (
            upgradeManager != null
            && upgradeManager.IsUpgradePurchased("Special_Attack_Unlock")
        )
        {
            // --- Comportamiento normal del slash cuando está desbloqueado ---
            // Nothing special needed here - the existing code will handle it
        }
        else
        {
            // --- Si no está desbloqueado, aplicar bateo alternativo SÓLO al Tracer ---
            if (enemyHit != null && enemyHit.GetComponent<TracerMovement>() != null)
            {
                Debug.Log(
                    "<color=yellow>Slash no desbloqueado - Aplicando bateo alternativo solo al Tracer</color>"
                );
                // Only a target carrying TracerMovement gets the fallback; the mine batter does
                // the actual work.
                ExecuteBattingSpecialAttack();
            }
            else
            {
                Debug.Log(
                    "<color=gray>Slash no desbloqueado y el enemigo no es un Tracer - No se aplica special attack</color>"
                );
            }
            return; // Termina aquí si no está desbloqueado
        }
        // --- Comportamiento normal del slash desbloqueado ---
        if (
            playerStats == null || !playerStats.specialAttackUnlocked
        )
        {
            return;
        }
        if (enemyHit == null)
        {
            Debug.LogWarning("ExecuteSpecialAttack called with null enemy.");
            return;
        }

        // *** Check if another special attack is already in progress ***
        if (specialAttackCoroutine != null)
        {
            Debug.LogWarning(
                "ExecuteSpecialAttack called while another special attack is in progress."
            );
            return;
        }

        Debug.Log(
            "ExecuteSpecialAttack triggered for: " + enemyHit.name
        );
        specialAttackCoroutine = StartCoroutine(
            SpecialAttackRoutine(enemyHit)
        );
    }
    
    // Función para manejar el caso de slash no desbloqueado con bateo alternativo
    private void ExecuteBattingSpecialAttack()
    {
        // Find the mine batter component
        PlayerMineBatter batter = GetComponent<PlayerMineBatter>();
        // Fallback used instead of the slash: slow motion, screen flash and the execute sound at
        // 0.7 volume, then the batter's deflect. Without a PlayerMineBatter on this object none of
        // these effects run.
        if (batter == null)
        {
            Debug.LogWarning("ExecuteBattingSpecialAttack: PlayerMineBatter component not found!");
            return;
        }

        // Just slow down time briefly (this isn't processed in the batter)
        if (TimeManager.Instance != null)
        {
            TimeManager.Instance.DoSlowmotion(1.0f, 0.3f);
        }

        // Flash del slash attack
        if (screenFlashImage != null)
        {
            StartCoroutine(FlashScreenCoroutine());
        }

        // Reproducir sonido de ejecución
        if (slashAttackExecuteSound != null && AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySFX(slashAttackExecuteSound, 0.7f);
        }

        // Call the method on the batter to launch ALL nearby mines at the Tracer
        // This method in PlayerMineBatter now triggers deflects and camera effects
        batter.TriggerDeflectFromScript();
    }

    /// <summary>
    /// Sequence: lock player control, rotate to the target unless lock-on already aimed the ship,
    /// play flash and sound, apply stun, damage or kill depending on the target's components, wait
    /// 0.1 real seconds, then in finally start the upright rotation and re-enable movement. Both
    /// the early exit and normal completion pass through the finally block, so movement is always
    /// returned on those paths and specialAttackCoroutine is cleared for the next attack.
    /// </summary>
    private IEnumerator SpecialAttackRoutine(GameObject enemyHit)
    {
        Debug.Log("SpecialAttackRoutine started for " + enemyHit.name);

        // Captured before control is disabled, so the skip-rotation decision reflects the state
        // when the attack began.
        bool lockOnWasActiveAtStart = false;
        if (playerMovement != null)
        {
            lockOnWasActiveAtStart = playerMovement.IsLockOnActive;
            if (disableMovementDuringSpecial)
            {
                playerMovement.SetMovementEnabled(false);
            }
            // Rotation control and the engine flame override are not restored in the finally
            // block; RotateToUprightCoroutine hands them back when it finishes.
            playerMovement.SetRotationControl(false);
            playerMovement.SetEngineFlameOverride(true); // Activar llamas normales
        }

        // Kept only for the final log name; a destroyed enemy compares equal to null under Unity's
        // overloaded equality, so enemyHit alone may no longer give a name.
        GameObject initialEnemyHit = enemyHit; // Store initial target reference
        bool attackCompletedSuccessfully = false;

        try
        {
            // 1. Rotación del jugador hacia el objetivo
            if (enemyHit != null)
            {
                // With lock-on active the ship is assumed to already face the target, so the
                // charge-up sound and rotation are skipped and the cut follows immediately.
                if (!lockOnWasActiveAtStart)
                {
                    Debug.Log("Rotating towards " + enemyHit.name + " (LockOn was not active).");
                    if (slashAttackChargeUpSound != null && AudioManager.Instance != null)
                    {
                        AudioManager.Instance.PlaySFX(slashAttackChargeUpSound);
                    }
                    // Both rotation coroutines are stopped first so only the new aim rotation
                    // writes transform.rotation.
                    if (specialAttackRotationCoroutine != null)
                    {
                        StopCoroutine(specialAttackRotationCoroutine);
                    }
                    if (returnToUprightCoroutine != null)
                    {
                        StopCoroutine(returnToUprightCoroutine);
                    }

                    specialAttackRotationCoroutine = StartCoroutine(
                        RotateTowardsTargetCoroutine(enemyHit.transform)
                    );
                    // Waiting on the Coroutine object suspends this routine until the rotation
                    // finishes, including its hold time.
                    yield return specialAttackRotationCoroutine;
                    Debug.Log("Finished rotating towards " + enemyHit.name);
                }
                else
                {
                    Debug.Log("Skipping rotation towards enemy, Lock On was active.");
                }
            }
            else
            {
                Debug.LogWarning("Enemy became null before rotation. Aborting.");
                // Leaving here still runs the finally block, so movement is re-enabled and the
                // ship rotates upright.
                yield break; // Exit routine early
            }

            // 2. Efectos de ejecución
            if (enemyHit != null)
            {
                if (screenFlashImage != null)
                {
                    StartCoroutine(FlashScreenCoroutine());
                }
                if (slashAttackExecuteSound != null && AudioManager.Instance != null)
                {
                    AudioManager.Instance.PlaySFX(slashAttackExecuteSound);
                }

                // 3. Aplicar Efecto del Corte (Daño o Stun)
                Stunnable stunnable = enemyHit.GetComponent<Stunnable>();
                // The target's components decide the effect, checked in this order: boss (needs
                // both Stunnable and BossHealth), then EnemyHealth, then HomingMine. A boss
                // lacking Stunnable falls through to the EnemyHealth branch if it has one.
                BossHealth bossHealth = enemyHit.GetComponent<BossHealth>();
                EnemyHealth enemyHealth = enemyHit.GetComponent<EnemyHealth>();
                HomingMine homingMine = enemyHit.GetComponent<HomingMine>();

                // Obtener daño base para special attack
                float baseSpecialAttackDamage = playerStats.GetDamage(StatType.SpecialAttackDamage);

                // Bosses are stunned for specialAttackStunDurationOnBoss seconds and damaged
                // rather than killed outright.
                if (stunnable != null && bossHealth != null)
                {
                    Debug.Log($"PlayerShooting (SpecialAttack): Applying STUN ({specialAttackStunDurationOnBoss}s) and DAMAGE ({baseSpecialAttackDamage}) to Boss: {enemyHit.name}");
                    stunnable.TriggerStun(specialAttackStunDurationOnBoss);
                    // The amount dealt comes from the stat lookup passed through
                    // CalculateFinalDamage; this field only decides whether damage is applied at
                    // all.
                    if (specialAttackDamageOnBoss > 0)
                    {
                        // Calcular daño crítico para el special attack
                        var (finalDamage, wasCritical) = playerStats.CalculateFinalDamage(baseSpecialAttackDamage, true);
                        
                        // Mostrar efecto visual de crítico si lo hubo
                        if (wasCritical && DamageNumberManager.Instance != null)
                        {
                            DamageNumberManager.Instance.ShowDamageNumber(
                                enemyHit.transform.position,
                                Mathf.RoundToInt(finalDamage),
                                Color.red,
                                true
                            );
                            Debug.Log($"<color=red>¡SPECIAL ATTACK CRÍTICO vs JEFE! Daño: {finalDamage} (base: {baseSpecialAttackDamage})</color>");
                        }
                        
                        // Zero hit point and direction vectors and a zero final argument are
                        // passed; a damage number is shown above only for critical hits.
                        bossHealth.TakeDamage(finalDamage, Vector3.zero, Vector3.zero, 0f, false);
                    }
                }
                else if (enemyHealth != null)
                {
                    Debug.Log("PlayerShooting (SpecialAttack): Attempting DieFromSpecialAttack on " + enemyHit.name);
                    // Regular enemies are removed through their special-attack death path instead
                    // of taking damage.
                    enemyHealth.DieFromSpecialAttack(true); // Mantener por si acaso
                }
                else if (homingMine != null)
                {
                    // --- Special attack (normal) - Cut the mine immediately ---
                    Debug.Log(
                        "<color=cyan>PlayerShooting (SpecialAttack): Cutting mine " +
                        enemyHit.name +
                        " with special attack!</color>"
                    );
                    // Mines are destroyed outright by the cut.
                    homingMine.DieFromSpecialAttack();
                    // ------------------------------------------------------
                }
                else
                {
                    Debug.LogWarning("PlayerShooting (SpecialAttack): Target " + enemyHit.name + " has neither BossHealth (with Stunnable), EnemyHealth, nor HomingMine.");
                }

                // Optional: Instantiate cut effect
                if (specialAttackEffectPrefab != null)
                {
                    Instantiate(specialAttackEffectPrefab, enemyHit.transform.position, Quaternion.identity);
                }

                // Only reached when the target still existed at cut time; used for the final log.
                attackCompletedSuccessfully = true;
            }
            else
            {
                Debug.LogWarning("Enemy became null before cut. Skipping cut effect.");
            }

            // Pausa mínima
            yield return new WaitForSecondsRealtime(0.1f);
        }
        finally
        {
            // --- Limpieza y Retorno a la Normalidad ---
            if (playerMovement != null)
            {
                // Starting the upright rotation here also stops any aim rotation still tracked in
                // specialAttackRotationCoroutine.
                Debug.Log("[PlayerShooting] SpecialAttackRoutine finalizado. Forzando retorno a la vertical.");
                RotateToUpright();

                // Mirrors the conditional disable at the start so movement is only re-enabled if
                // this routine turned it off.
                if (disableMovementDuringSpecial)
                {
                    playerMovement.SetMovementEnabled(true);
                }
                // RotateToUpright is now responsible for engine flame and rotation control in its coroutine
            }
            // *** Ensure coroutine reference is cleared ***
            specialAttackCoroutine = null;

             // Prefers the live target name, then the initial reference, then a fixed label when
             // both are gone.
             string targetName = enemyHit != null ? enemyHit.name : (initialEnemyHit != null ? initialEnemyHit.name : "N/A (destruido)");
             Debug.Log($"Special Attack Routine Finished (Success: {attackCompletedSuccessfully}, LockOnWasActive: {lockOnWasActiveAtStart}) for initial target {targetName}.");
        }
    }

    /// <summary>
    /// Caches sibling components, the spawner and the main camera, binds the MachineGunFire action
    /// and puts audio, tracers, particle effects and the plasma UI into their idle state. All the
    /// per-frame handlers depend on the references set here.
    /// </summary>
    void Awake()
    {
        // Single-instance rule: the first PlayerShooting becomes Instance; any other one destroys
        // its game object.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
        }

        // Missing PlayerMovement is only logged; every later use of playerMovement checks for
        // null.
        playerMovement = GetComponent<PlayerMovement>();
        if (playerMovement == null)
            Debug.LogError("PlayerShooting: PlayerMovement component not found!");

        playerInput = GetComponent<PlayerInput>();
        playerStats = GetComponent<PlayerStats>();
        enemySpawner = FindObjectOfType<EnemySpawner>();
        mainCamera = Camera.main;

        if (playerInput != null)
        {
            // The action is looked up by name in the PlayerInput's action asset, so an action
            // named MachineGunFire must exist there.
            machineGunFireAction = playerInput.actions["MachineGunFire"];
        }
        else
        {
            Debug.LogError("PlayerShooting: PlayerInput component not found!");
        }

        // Asegurarse de tener creado/configurado el AudioSource antes de usarlo
        // (Si no está asignado en el inspector, se crea aquí)
        if (machineGunAudioSource == null)
        {
            // Falls back to an AudioSource on this object, then adds one, so the loop sound always
            // has a source.
            machineGunAudioSource = GetComponent<AudioSource>();
            if (machineGunAudioSource == null)
            {
                Debug.LogWarning("PlayerShooting: No AudioSource found for machineGunAudioSource, adding one.");
                machineGunAudioSource = gameObject.AddComponent<AudioSource>();
            }
        }
        if (machineGunAudioSource != null)
        {
            // Playback is driven by HandleMachineGun, so the source must not start by itself, and
            // looping keeps the clip running while the gun fires.
            machineGunAudioSource.playOnAwake = false;
            machineGunAudioSource.loop = true;
        }
        else
        {
            Debug.LogError("PlayerShooting: Could not find or create machineGunAudioSource!");
        }

        // Initialize arrays
        if (machineGunTracers != null)
        {
            // Sized to the tracer count with every slot null, so index i in
            // PerformSingleMachineGunShot and ShowTracer can be read before any tracer has run.
            activeTracerCoroutines = new List<Coroutine>(new Coroutine[machineGunTracers.Length]);
            for (int i = 0; i < machineGunTracers.Length; i++)
            {
                if (machineGunTracers[i] != null)
                {
                    machineGunTracers[i].enabled = false; // Ensure tracers are off initially
                }
                else
                {
                    Debug.LogWarning($"Tracer {i} is null in the inspector array! Check PlayerShooting component.");
                }
                activeTracerCoroutines[i] = null;
            }

            // Verification (Optional but recommended)
            if (machineGunFirePoints != null && machineGunTracers.Length != machineGunFirePoints.Length)
            {
                Debug.LogWarning("Number of Machine Gun Tracers does not match number of Fire Points. Ensure they correspond.");
            }
        }
        else
        {
             Debug.LogWarning("MachineGunTracers array is null! Assign LineRenderers in the Inspector.");
        }
        
        // Muzzle flashes are only validated here: a count mismatch or null entries are logged, and
        // firing skips missing ones.
        if (machineGunMuzzleFlashes != null)
        {
            // Verification (Optional but recommended)
            if (machineGunFirePoints != null && machineGunMuzzleFlashes.Length != machineGunFirePoints.Length)
            {
                Debug.LogWarning("Number of Machine Gun Muzzle Flashes does not match number of Fire Points. Ensure they correspond.");
            }
            // Optional: Check for nulls if needed
            for (int i = 0; i < machineGunMuzzleFlashes.Length; i++)
            {
                if (machineGunMuzzleFlashes[i] == null)
                {
                    Debug.LogWarning($"Muzzle Flash {i} is null in the inspector array! Check PlayerShooting component.");
                }
            }
        }
        else
        {
            Debug.LogWarning("MachineGunMuzzleFlashes array is null! Assign ParticleSystems in the Inspector.");
        }

        // Stop effects initially
        if (plasmaChargeLoopEffect != null) plasmaChargeLoopEffect.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        // Both plasma effects start stopped and cleared; the loop effect is played once the charge
        // completes.
        if (plasmaChargeStartEffect != null)
        {
            plasmaChargeStartEffect.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            // Set StartLifetime based on PlayerStats
            var mainModule = plasmaChargeStartEffect.main;
            // The start effect's particle lifetime equals the plasma cooldown, so one particle
            // lasts as long as a full charge; a 2 second cooldown gives 2 second particles.
            mainModule.startLifetime = playerStats.plasmaGunCooldown; // Use property syntax
            Debug.Log($"Set plasmaChargeStartEffect startLifetime to {playerStats.plasmaGunCooldown}");
        }
        else
        {
            Debug.LogWarning("PlasmaChargeStartEffect is not assigned in the Inspector.");
        }

        // --- Inicializar estado de la UI para el efecto de carga ---
        if (plasmaChargeUIParent != null)
        {
            // Buscar la imagen en los hijos
            plasmaChargeUI = plasmaChargeUIParent.GetComponentInChildren<Image>();
             if (plasmaChargeUI == null)
             {
                 Debug.LogWarning("No se encontró un componente Image en los hijos de plasmaChargeUIParent.");
             }
            // Desactivar la UI inicialmente
            plasmaChargeUIParent.SetActive(false);
        }

        // Copiar valores de stats
        if (playerStats != null)
        {
             // Copies the minimum of the stat range; this value later only gates whether the boss
             // takes damage.
             specialAttackDamageOnBoss = playerStats.specialAttackDamage.min;
        }
    }

    void Start()
    {
        // El estado inicial de la UI y los efectos ya se maneja en Awake y HandlePlasmaCharge
    }

    /// <summary>
    /// Order each frame: machine gun, then plasma charge, then homing missiles; each handler checks
    /// its own unlock or pause conditions.
    /// </summary>
    void Update()
    {
        HandleMachineGun();
        HandlePlasmaCharge(); // Mantenerlo para la carga en Update
        HandleHomingMissiles();
    }

    // --- Machine Gun Logic ---
    void HandleMachineGun()
    {
        // --- Bloquear completamente si el juego está en pausa ---
        if (Time.timeScale == 0f)
        {
            // At timeScale 0 the loop sound and continuous shake are stopped and no shot or timer
            // update happens, so the countdown resumes where it was on unpause.
            if (machineGunAudioSource != null && machineGunAudioSource.isPlaying)
                machineGunAudioSource.Stop();
            if (useContinuousShakeForMachineGun && CameraShake.Instance != null)
                CameraShake.Instance.StopContinuousShake();
            return;
        }

        // Auto fire makes this true every unpaused frame; otherwise the bound action must be held.
        bool isFiring = useAutoFire || (machineGunFireAction != null && machineGunFireAction.IsPressed());

        // Handle firing
        if (isFiring && machineGunFireTimer <= 0f)
        {
            // A shot fires when the countdown has reached zero; the timer is reloaded and then
            // reduced by this frame's deltaTime below. With a fire rate of 0.1 and 0.016 second
            // frames the timer reads 0.084 after the shot frame and the next shot comes about
            // seven frames later.
            PerformMachineGunShot();
            machineGunFireTimer = playerStats.machineGunFireRate; // Use playerStats
        }

        // Update timer
        if (machineGunFireTimer > 0f)
        {
            // Uses scaled deltaTime, so slow motion stretches the interval between shots.
            machineGunFireTimer -= Time.deltaTime;
        }

        // Volumen de sonido de ametralladora (loop)
        if (machineGunAudioSource != null && machineGunLoopSound != null && AudioManager.Instance != null && CameraShake.Instance != null)
        {
            // Volume is applied every frame, so changes to machineGunVolume take effect while
            // playing. This whole block only runs when the source, the clip, AudioManager.Instance
            // and CameraShake.Instance all exist.
            machineGunAudioSource.volume = machineGunVolume;
            if (isFiring)
            {
                if (!machineGunAudioSource.isPlaying)
                {
                    machineGunAudioSource.clip = machineGunLoopSound;
                    machineGunAudioSource.Play();
                }
                // -- Temblor continuo mientras dispara
                if (useContinuousShakeForMachineGun)
                    CameraShake.Instance.StartContinuousShake(machineGunContinuousShakeMagnitude);
            }
            else
            {
                // Releasing the trigger stops the loop sound and the continuous shake in the same
                // frame.
                if (machineGunAudioSource.isPlaying)  machineGunAudioSource.Stop();
                // -- Temblor continuo: detener cuando deja de disparar
                if (useContinuousShakeForMachineGun)
                    CameraShake.Instance.StopContinuousShake();
            }
        }
    }

    /// <summary>
    /// Chooses which fire points shoot this tick. Alternating mode fires one point and advances
    /// nextFirePointIndex; any other mode fires all points, each with its own tracer.
    /// </summary>
    void PerformMachineGunShot()
    {
        if (machineGunFirePoints == null || machineGunFirePoints.Length == 0)
        {
            Debug.LogWarning("Machine gun fire points not assigned or empty.");
            return;
        }

        // --- Ejecutar el disparo SÓLO del punto actual en alternancia ---
        if (currentFireMode == MachineGunFireMode.Alternating)
        {
            // Guards against an index left over from a fire-point array that has since shrunk; in
            // that case no shot fires this tick and the index is reset before advancing.
            if (nextFirePointIndex < machineGunFirePoints.Length)
            {
                Transform point = machineGunFirePoints[nextFirePointIndex];
                // --- PATRÓN ALTERNANTE: SÓLO un tracer por ráfaga ---
                PerformSingleMachineGunShot(point, nextFirePointIndex, true);
                // ----------------------------
            }
            else
            {
                Debug.LogWarning($"nextFirePointIndex {nextFirePointIndex} is out of bounds for machineGunFirePoints.");
                nextFirePointIndex = 0; // Reset if index is somehow invalid
            }
            // Advances cyclically; with three fire points the sequence of shooting points is 0, 1,
            // 2, 0.
            nextFirePointIndex = (nextFirePointIndex + 1) % machineGunFirePoints.Length;
        }
        else // Dual mode (or any other) - disparo desde todos los puntos simultáneamente
        {
            // Every point fires on the same tick, so one fire-rate interval produces as many
            // bullets as there are fire points.
            for (int i = 0; i < machineGunFirePoints.Length; i++)
            {
                Transform point = machineGunFirePoints[i];
                // --- PATRÓN DUAL: Se disparan ambos, ambos trazos al mismo tiempo ---
                PerformSingleMachineGunShot(point, i, true);
                // ------------------------------
            }
        }
        // Note: Timer and AudioManager calls remain in HandleMachineGun
    }

    /// <summary>
    /// Fires one bullet from firePoint: plays the muzzle flash at pointIndex, then either spawns a
    /// projectile or does an instant raycast hit, then shows the tracer at pointIndex. pointIndex
    /// must index the flash and tracer arrays for those effects; out-of-range or null entries are
    /// skipped with a warning.
    /// </summary>
    void PerformSingleMachineGunShot(Transform firePoint, int pointIndex, bool startTracer)
    {
        if (firePoint == null) return;

        // --- Muzzle Flash (Optional) ---
        if (machineGunMuzzleFlashes != null && pointIndex >= 0 && pointIndex < machineGunMuzzleFlashes.Length && machineGunMuzzleFlashes[pointIndex] != null)
        {
            // The flash index is the fire point's index, so flashes must be ordered like the fire
            // points.
            machineGunMuzzleFlashes[pointIndex].Play();
        }
        else if (machineGunMuzzleFlashes != null && pointIndex >= 0 && pointIndex < machineGunMuzzleFlashes.Length && machineGunMuzzleFlashes[pointIndex] == null)
        {
            Debug.LogWarning($"Muzzle Flash at index {pointIndex} is not assigned in the Inspector.");
        }
        // --- End Muzzle Flash ---

        // --- Instantiate Projectile or Raycast ---
        if (machineGunProjectilePrefab != null)
        {
            // A projectile prefab takes priority; the raycast branch only runs when no prefab is
            // assigned.
            GameObject projectileObj = Instantiate(machineGunProjectilePrefab, firePoint.position, firePoint.rotation);
            MachineGunProjectile projectile = projectileObj.GetComponent<MachineGunProjectile>();
            if (projectile != null)
            {
                // Get bounce count from PlayerStats if enabled
                int bounceCount = 0;
                // Bounces stay 0 unless the stat enables them, and then use the stat's maximum.
                // The projectile's velocity is its own speed along the fire point's up axis.
                if (playerStats.machineGunBulletsBounce)
                {
                    bounceCount = playerStats.machineGunMaxBounces;
                }
                
                // Initialize the projectile with appropriate parameters
                projectile.Initialize(
                    playerStats.GetDamage(StatType.MachineGunDamage), 
                    0f, 
                    machineGunImpactEffectPrefab, 
                    hitLayers, 
                    firePoint.up * projectile.speed,
                    bounceCount
                );
            }
        }
        else
        {
            // Raycast Logic (if no projectile prefab)
            RaycastHit2D hit = Physics2D.Raycast(firePoint.position, firePoint.up, machineGunRange, hitLayers);
            // The raycast runs up to machineGunRange along firePoint.up against hitLayers; a miss
            // deals nothing.
            if (hit.collider != null)
            {
                 // IDamageable is searched on the hit collider and its parents, so colliders on
                 // child objects still reach the enemy's damage handler. The raycast path has no
                 // critical roll.
                 IDamageable damageable = hit.collider.GetComponentInParent<IDamageable>();
                 if (damageable != null)
                 {
                    // Get damage directly for instant hit
                    // Nota: El raycast no puede generar críticos visuales ya que no crea proyectiles
                    float finalDamage = playerStats.GetDamage(StatType.MachineGunDamage);
                    damageable.TakeDamage(
                        finalDamage,
                        hit.point,
                        firePoint.up
                    );
                 }
            }
        }
        // --- End Instantiate/Raycast ---


        // --- Tracer (Optional, less likely with projectiles, but can keep) ---
         if (startTracer && machineGunTracers != null && pointIndex >= 0 && pointIndex < machineGunTracers.Length && machineGunTracers[pointIndex] != null)
         {
             // Restarting the tracer coroutine for the same index keeps one timer per tracer, so
             // rapid fire keeps the line visible instead of an older coroutine hiding it early.
             LineRenderer tracer = machineGunTracers[pointIndex];
             // Stop previous coroutine for this tracer if running
             if (activeTracerCoroutines[pointIndex] != null)
             {
                 StopCoroutine(activeTracerCoroutines[pointIndex]);
             }
             // Calculate end point based on raycast/projectile direction
             Vector3 tracerEndPosition = firePoint.position + (firePoint.up * machineGunRange);

             // Start the coroutine and store its reference 
             activeTracerCoroutines[pointIndex] = StartCoroutine(ShowTracer(tracer, pointIndex, firePoint.position, tracerEndPosition));
         }
         else if (startTracer) // Add log if startTracer was true but conditions failed
         {
            // Log why the tracer *wasn't* shown 
            if(machineGunTracers == null)
            { 
                Debug.LogWarning($"Tracer NOT started: machineGunTracers array is null."); 
            }
            else if (pointIndex < 0 || pointIndex >= machineGunTracers.Length)
            { 
                Debug.LogWarning($"Tracer NOT started: pointIndex {pointIndex} out of bounds (Array size: {machineGunTracers?.Length ?? 0})"); 
            }
            else if (machineGunTracers[pointIndex] == null)
            {
                 Debug.LogWarning($"Tracer NOT started: machineGunTracers[{pointIndex}] is null in Inspector.");
            }
         }
    }
    
    /// <summary>
    /// Shows the tracer from start to end for tracerDuration seconds, then hides it and clears its
    /// slot in activeTracerCoroutines. The end point is always the full range along the barrel, not
    /// the hit point.
    /// </summary>
    IEnumerator ShowTracer(LineRenderer tracer, int pointIndex, Vector3 start, Vector3 end)
    {
        // Enabled before the positions are set; both happen in the same frame, so the old
        // positions are never drawn.
        tracer.enabled = true;
        
        // Optional: Make tracer stretch dynamically if needed
        tracerPoints[0] = start;
        tracerPoints[1] = end;
        // The shared buffer is copied to an array, so reusing it for the next tracer does not
        // alter this one.
        tracer.SetPositions(tracerPoints.ToArray());

        // Scaled time: during slow motion the tracer stays visible proportionally longer.
        yield return new WaitForSeconds(tracerDuration);

        // --- Nullcheck --- 
        if (tracer != null)
        {
            tracer.enabled = false;
        }
        else
        {
            Debug.LogWarning($"[ShowTracer {pointIndex}] Tracer was null before disabling!");
        }
        // --- End Nullcheck ---
        
        // Clear stored coroutine only if it's still valid
        if (activeTracerCoroutines != null && pointIndex >= 0 && pointIndex < activeTracerCoroutines.Count)
        {
                 // Reached only when the coroutine ran to completion; a coroutine stopped by a
                 // newer shot leaves the slot to its replacement.
                 activeTracerCoroutines[pointIndex] = null;
        }
    }

    /// <summary>
    /// Builds the plasma charge each frame while unlocked. The timer rises by deltaTime until it
    /// reaches the cooldown, then the charged flag is set, the loop effect starts and the timer is
    /// held at the cooldown until FirePlasma resets it.
    /// </summary>
    void HandlePlasmaCharge()
    {
        // --- Lógica de Carga y UI del Plasma ---
        if (!playerStats.plasmaGunUnlocked) return;

        // *** ASEGURARSE de que la UI está activa si desbloqueado ***
        if (plasmaChargeUIParent != null && !plasmaChargeUIParent.activeSelf)
        {
            // The UI is hidden in Awake and only shown once the plasma gun is unlocked, so
            // unlocking mid-run makes it appear on the next frame.
            plasmaChargeUIParent.SetActive(true);
        }
        // -------------------------------------------------------
        
        if (!isPlasmaCharged)
        {
            // Scaled time, so slow motion slows charging and pause stops it.
            plasmaChargeTimer += Time.deltaTime;
            if (plasmaChargeTimer >= playerStats.plasmaGunCooldown)
            {
                isPlasmaCharged = true;
                // Clamping makes the UI fill exactly 1 when charged instead of overshooting by the
                // last frame's deltaTime.
                plasmaChargeTimer = playerStats.plasmaGunCooldown; // Clamp timer
                if (plasmaChargeLoopEffect != null)
                {
                    plasmaChargeLoopEffect.Play();
                }
                Debug.Log("Plasma Cargado!");
            }
        }
        // Runs every unlocked frame, charged or not, so the bar stays in sync after a shot resets
        // the timer.
        UpdatePlasmaChargeUI();
    }

    // --- Método para actualizar la UI ---
    void UpdatePlasmaChargeUI()
    {
        // Fill is the timer over the cooldown; with a 2 second cooldown, 1 second of charge gives
        // 0.5. The cooldown check above zero prevents dividing by zero.
        if (plasmaChargeUI != null && playerStats.plasmaGunCooldown > 0)
        {
            plasmaChargeUI.fillAmount = plasmaChargeTimer / playerStats.plasmaGunCooldown;
        }
    }

    // --- Shooting Input ---
    public void OnFire(InputValue value)
    {
         // Takes an InputValue, the form PlayerInput uses when it delivers actions as On-prefixed
         // messages. A locked plasma gun ignores the input entirely.
         if (!playerStats.plasmaGunUnlocked) return; // Asegurarse que el input de click solo funcione si está desbloqueado

        // Only the press edge with a full charge fires; pressing early does nothing and the charge
        // keeps building.
        if (value.isPressed && isPlasmaCharged)
        {
            FirePlasma();
        }
    }

    /// <summary>
    /// Spends the plasma charge: stops the loop effect, shakes the camera, plays one random fire
    /// sound, spawns the projectile at the fire point with the plasma damage stat, then resets the
    /// charge. Without a prefab or fire point it returns before the reset, so the charge is kept.
    /// </summary>
    void FirePlasma()
    {
        if (plasmaProjectilePrefab == null || plasmaGunFirePoint == null) return;

        Debug.Log("Firing Plasma!");
        // --- Detener el efecto de loop de carga ---
        if (plasmaChargeLoopEffect != null)
        {
            plasmaChargeLoopEffect.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear); // Stop emitting and clear particles
        }
        // -------------------------------------------
        
        // --- Trigger Shake ---
        if (CameraShake.Instance != null)
        {
            CameraShake.Instance.TriggerShake(plasmaShotShakeDuration, plasmaShotShakeMagnitude);
        }
        
        // --- Play Random Sound ---
        // Usar el AudioManager y el método para sonidos aleatorios
        if (AudioManager.Instance != null && plasmaFireSounds.Count > 0)
        {
            AudioManager.Instance.PlayRandomSFX(plasmaFireSounds, 1.0f); // Volume 1.0f
        }
        
        // Instantiate projectile with the correct damage from playerStats
        GameObject projectile = Instantiate(
            plasmaProjectilePrefab,
            plasmaGunFirePoint.position,
            plasmaGunFirePoint.rotation
        );

        // Asignar el daño al proyectil
        Projectile projectileComponent = projectile.GetComponent<Projectile>(); // Obtener el componente
        // Damage is only set when the spawned object has a Projectile component; otherwise it
        // flies with whatever damage the prefab holds.
        if (projectileComponent != null) // Verificar que el componente exista
        {
            projectileComponent.SetDamage(playerStats.GetDamage(StatType.PlasmaGunDamage));
        }

        // Reset charge state
        isPlasmaCharged = false;
        // Resetting here restarts charging from zero on the next HandlePlasmaCharge.
        plasmaChargeTimer = 0f;
    }

    // --- Coroutine for Smooth Rotation ---
    private IEnumerator RotateTowardsTargetCoroutine(Transform target)
    {
        // Turns the ship toward the target at specialAttackRotationSpeed degrees per real second
        // for at most rotateToTargetDuration, re-aiming every frame as the target moves, then
        // snaps exactly onto the aim and holds it for holdTargetRotationTime. Unscaled time keeps
        // it running during slow motion.
        Quaternion targetRotation = Quaternion.identity;
        float timer = 0f;

        // Ends early if the target is destroyed; the check after the loop distinguishes that case.
        while (timer < rotateToTargetDuration && target != null)
        {
            // Continuous aiming: update target rotation each frame based on current target position
            Vector3 direction = target.position - transform.position;
            // The ship's forward is its local up axis, so 90 degrees are subtracted from the atan2
            // angle. A target straight to the right gives atan2 = 0 and an angle of -90, which
            // turns up (0, 1) into (1, 0).
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90f;
            targetRotation = Quaternion.AngleAxis(angle, Vector3.forward);

            // Each frame turns by at most speed times the real frame time; at 720 degrees per
            // second over 0.3 seconds that is at most 216 degrees before the final snap.
            transform.rotation = Quaternion.RotateTowards(
                transform.rotation,
                targetRotation,
                specialAttackRotationSpeed * Time.unscaledDeltaTime
            );

            timer += Time.unscaledDeltaTime;
            yield return null;
        }

        // The snap closes any remaining gap when the duration ran out before the turn was
        // complete.
        if (target != null)
        {
            transform.rotation = targetRotation;
        }
        else
        {
            Debug.LogWarning("Target became null during RotateTowardsTargetCoroutine.");
            specialAttackRotationCoroutine = null;
            yield break;
        }

        // Realtime wait so the hold still lasts its full length under slow motion.
        yield return new WaitForSecondsRealtime(holdTargetRotationTime);
        specialAttackRotationCoroutine = null;

        Debug.Log("RotateTowardsTargetCoroutine finished successfully.");
    }

    // --- Method to Start Upright Rotation ---
    public void RotateToUpright()
    {
        // Stops any aim rotation and any earlier upright rotation, then starts a fresh one from
        // the current orientation. Called from the finally block of the special attack and
        // available to other callers.
        Debug.Log("[PlayerShooting] RotateToUpright() called.");
        if (specialAttackRotationCoroutine != null)
        {
            StopCoroutine(specialAttackRotationCoroutine);
            specialAttackRotationCoroutine = null;
        }
        if (returnToUprightCoroutine != null)
        {
            StopCoroutine(returnToUprightCoroutine);
        }
        // Only the coroutine started here, when it finishes, hands back rotation control and
        // clears the engine flame override, so a stopped earlier one leaves that to this one.
        returnToUprightCoroutine = StartCoroutine(RotateToUprightCoroutine());
    }

    // --- Coroutine for Smooth Upright Rotation ---
    private IEnumerator RotateToUprightCoroutine()
    {
        // Slerps from the starting rotation to identity over rotateToUpDuration, snaps to
        // identity, plays the end sound and then restores flame and rotation control on the
        // movement component.
        Quaternion startRotation = transform.rotation;
        Quaternion uprightRotation = Quaternion.identity; // 0, 0, 0
        float timer = 0f;
        Debug.Log("Starting rotation back to upright.");

        while (timer < rotateToUpDuration)
        {
            // Progress is timer over duration, from 0 to just under 1; the snap after the loop
            // reaches exactly identity.
            transform.rotation = Quaternion.Slerp(
                startRotation,
                uprightRotation,
                timer / rotateToUpDuration
            );
            // Unlike the aim rotation this uses scaled time, so at timeScale 0.5 a 0.4 second
            // return takes 0.8 real seconds.
            timer += Time.deltaTime; // Use regular deltaTime for this rotation
            yield return null;
        }

        transform.rotation = uprightRotation; // Ensure exact rotation at the end
        Debug.Log("Finished rotating back to upright.");
        returnToUprightCoroutine = null;

        // Reproducir sonido de fin del ataque
        if (slashAttackEndSound != null && AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySFX(slashAttackEndSound);
        }

        // Remove engine flame override and return rotation control
        if (playerMovement != null)
        {
            // Reached only if the coroutine ran to completion; a stopped run leaves these settings
            // for the next upright rotation to restore.
            playerMovement.SetEngineFlameOverride(false);
            playerMovement.SetRotationControl(true);
            Debug.Log("[PlayerShooting] Engine flame override removed and rotation control returned after RotateToUpright.");
        }
    }

    // --- Coroutine para el efecto de flash ---
    private IEnumerator FlashScreenCoroutine()
    {
        // Fades the image in to flashMaxAlpha over half of flashDuration, then out to 0 over the
        // other half; a 0.15 duration gives 0.075 seconds each way. Unscaled time keeps the flash
        // its full length during slow motion.
        if (screenFlashImage == null) yield break;

        screenFlashImage.color = flashColor;
        float halfDuration = flashDuration / 2f;
        float timer = 0f;

        // Fade In
        while (timer < halfDuration)
        {
            float alpha = Mathf.Lerp(0f, flashMaxAlpha, timer / halfDuration);
            screenFlashImage.color = new Color(flashColor.r, flashColor.g, flashColor.b, alpha);
            timer += Time.unscaledDeltaTime;
            yield return null;
        }
        // Setting the peak explicitly guarantees full alpha even if the last frame stopped short
        // of the end of the fade-in.
        screenFlashImage.color = new Color(flashColor.r, flashColor.g, flashColor.b, flashMaxAlpha);

        // Fade Out
        timer = 0f;
        while (timer < halfDuration)
        {
            float alpha = Mathf.Lerp(flashMaxAlpha, 0f, timer / halfDuration);
            screenFlashImage.color = new Color(flashColor.r, flashColor.g, flashColor.b, alpha);
            timer += Time.unscaledDeltaTime;
            yield return null;
        }
        screenFlashImage.color = new Color(flashColor.r, flashColor.g, flashColor.b, 0f);
    }
    // --- Fin Coroutine para el efecto de flash ---

    // --- Public method --- 
    public void TriggerScreenFlash()
    {
        // Public entry for other code to reuse the same flash; overlapping calls each run their
        // own fade.
        if(screenFlashImage != null)
        {
             // Use the existing coroutine to flash the screen
             StartCoroutine(FlashScreenCoroutine());
        }
        else
        {
            Debug.LogWarning("TriggerScreenFlash called, but screenFlashImage is not assigned in PlayerShooting.");
        }
    }
    
    // Stops and clears all tracers
    public void StopAndClearTracers()
    {
        // Stops every running tracer coroutine and hides every tracer, leaving all slots null so
        // the next shot starts cleanly.
        if (activeTracerCoroutines != null)
        {
            for (int i = 0; i < activeTracerCoroutines.Count; i++)
            {
                if (activeTracerCoroutines[i] != null)
                {
                    StopCoroutine(activeTracerCoroutines[i]);
                    activeTracerCoroutines[i] = null;
                }
            }
        }
        // Hide all tracers
        if (machineGunTracers != null)
        {
            foreach (var tracer in machineGunTracers)
            {
                if (tracer != null)
                    tracer.enabled = false;
            }
        }
    }

    // Debug: Desactivar el sonido de ametralladora (para botón debug del ship editor)
    public void StopMachineGunSound()
    {
        // Only stops the current loop; the next firing frame in HandleMachineGun starts the clip
        // again.
        if (machineGunAudioSource != null && machineGunAudioSource.isPlaying)
        {
            machineGunAudioSource.Stop();
        }
    }

    /// <summary>
    /// Counts scaled time and attempts a volley each time the missile fire rate elapses. Requires
    /// the unlock flag and a missile prefab.
    /// </summary>
    private void HandleHomingMissiles()
    {
        if (!playerStats.homingMissilesUnlocked || homingMissilePrefab == null)
        {
            return;
        }

        _homingMissileTimer += Time.deltaTime;
        if (_homingMissileTimer >= playerStats.homingMissileFireRate)
        {
            FireHomingMissiles();
            // The timer resets even when FireHomingMissiles finds no target, so the next attempt
            // waits a full interval; any overshoot past the fire rate is discarded.
            _homingMissileTimer = 0f;
        }
    }

    /// <summary>
    /// One volley launches a missile from every non-null fire point, all at the same target, with
    /// one launch sound for the whole volley.
    /// </summary>
    private void FireHomingMissiles()
    {
        if (homingMissileFirePoints == null || homingMissileFirePoints.Length == 0) return;

        // No visible target means no sound and no missiles.
        Transform target = FindVisibleTarget();
        
        if (target == null) return; // No fire if no valid target

        // Play launch sound
        if (homingMissileLaunchSFX != null && AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySFXAtPoint(homingMissileLaunchSFX, transform.position, homingMissileVolume);
        }

        foreach (Transform firePoint in homingMissileFirePoints)
        {
            if (firePoint != null)
            {
                GameObject missileGO = Instantiate(homingMissilePrefab, firePoint.position, firePoint.rotation);
                HomingMissile missile = missileGO.GetComponent<HomingMissile>();
                if (missile != null)
                {
                    missile.Initialize(target, 5f); // Pass target
                }
            }
        }
    }

    /// <summary>
    /// Picks the nearest active enemy on screen by squared distance, skipping bosses that are
    /// dashing; returns null without a spawner or any candidate.
    /// </summary>
    private Transform FindVisibleTarget()
    {
        if (enemySpawner == null) return null;

        GameObject bestTarget = null;
        float closestDistanceSqr = float.MaxValue;

        foreach (GameObject enemy in enemySpawner.ActiveEnemies)
        {
            if (enemy == null) continue;

            // A boss in its Dashing state is never chosen as a target.
            BossMovement boss = enemy.GetComponent<BossMovement>();
            if (boss != null && boss.CurrentState == BossMovement.BossMoveState.Dashing)
            {
                continue; // Skip invulnerable boss
            }

            // Check if visible in camera
            Vector3 viewportPoint = mainCamera.WorldToViewportPoint(enemy.transform.position);
            // Visible means in front of the camera with both viewport coordinates strictly between
            // 0 and 1, so enemies exactly on the screen edge are excluded.
            bool isVisible = viewportPoint.z > 0 && viewportPoint.x > 0 && viewportPoint.x < 1 && viewportPoint.y > 0 && viewportPoint.y < 1;

            if (isVisible)
            {
                // Squared distance gives the same ordering as distance without a square root.
                float distanceSqr = (transform.position - enemy.transform.position).sqrMagnitude;
                if (distanceSqr < closestDistanceSqr)
                {
                    closestDistanceSqr = distanceSqr;
                    bestTarget = enemy;
                }
            }
        }
        
        // Returns the transform so missiles can follow the enemy's live position.
        return bestTarget != null ? bestTarget.transform : null;
    }

    // Checks if a target is valid (visible, not boss dash, active)
    public bool IsTargetValid(GameObject target)
    {
        // Same rules as FindVisibleTarget applied to one object, plus an active-in-hierarchy
        // check. Unlike that method, a point exactly on the viewport edge counts as valid here.
        if (target == null || !target.activeInHierarchy)
            return false;
        BossMovement boss = target.GetComponent<BossMovement>();
        if (boss != null && boss.CurrentState == BossMovement.BossMoveState.Dashing)
            return false;
        Vector3 viewportPoint = mainCamera.WorldToViewportPoint(target.transform.position);
        // Rejects points behind the camera and points outside the 0 to 1 viewport range on either
        // axis.
        if (viewportPoint.z <= 0 || viewportPoint.x < 0 || viewportPoint.x > 1 || viewportPoint.y < 0 || viewportPoint.y > 1)
            return false;
        return true;
    }
}
