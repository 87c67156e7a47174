/*
 * A boss attack asset whose UseAbility coroutine backs the boss away from the player, pauses,
 * dives at the player's position, then glides back to where it started. For the whole attack it
 * disables the boss's smooth movement and rotation controllers and moves the transform itself,
 * frame by frame. During the dive and a short window after it, the boss sits on a dedicated layer
 * and is flagged as counterable. NotifyParrySuccess is called from outside while the coroutine
 * runs; it sets a flag that the dive loop and the post-dive window check each frame, and it
 * damages and stuns the boss. Run state lives in fields of the asset, not in locals, so both
 * methods can reach it.
 */
using UnityEngine;
using System.Collections; // Necesario para IEnumerator

/// <summary>
/// Adds an entry under the asset creation menu so designers can make configured copies of this
/// attack.
/// </summary>
[CreateAssetMenu(fileName = "NewDiveAttackAbility", menuName = "Boss Abilities/Dive Attack Ability", order = 2)]
public class DiveAttackAbility : BossAbilityBase
{
    [Header("Charge Phase")]
    [Tooltip("Distancia que el jefe se mueve hacia atrás para cargar.")]
    public float chargeBackDistance = 2f;
    [Tooltip("Velocidad del movimiento hacia atrás durante la carga.")]
    public float chargeBackSpeed = 3f;
    [Tooltip("Tiempo de pausa después de cargar hacia atrás, antes de la picada.")]
    public float pauseAfterChargeDuration = 0.5f;
    [Tooltip("Prefab del efecto de partículas a instanciar durante la carga hacia atrás.")]
    public GameObject chargeParticleEffectPrefab;
    [Tooltip("Offset local para la posición del efecto de partículas de carga.")]
    public Vector3 chargeParticleOffset = Vector3.zero;

    [Header("Dive Phase")]
    [Tooltip("Velocidad de la picada hacia el jugador.")]
    public float diveSpeed = 20f;
    [Tooltip("Daño si el jefe golpea al jugador durante la picada.")]
    public float damageOnHitPlayer = 25f;
    [Tooltip("Distancia del knockback visual al jugador si es golpeado.")]
    public float knockbackDistanceToPlayer = 1.5f;
    [Tooltip("Duración del knockback visual al jugador.")]
    public float knockbackDurationToPlayer = 0.2f;
    [Tooltip("Tiempo adicional (segundos) que el jefe permanece vulnerable y en la layer de Dive después de completar el movimiento de picada.")]
    public float postDiveVulnerabilityDuration = 0.25f;
    [Tooltip("Tiempo entre la creación de cada afterimage durante la picada.")]
    public float afterimageInterval = 0.1f;
    [Tooltip("Cuánto tiempo debe existir cada instancia de afterimage antes de autodestruirse.")]
    public float afterimageLifetime = 0.5f;
    [Tooltip("Prefab del efecto de afterimage a instanciar durante la picada.")]
    public GameObject bossAfterimagePrefab;
    [Tooltip("Layer en la que debe estar el jefe durante la picada para ser detectado por el GhostCollider del jugador. El GhostCollider también debe estar configurado para esta layer.")]
    public LayerMask bossDiveAttackLayer;

    [Header("Return Phase")]
    [Tooltip("Velocidad a la que el jefe regresa después de la picada.")]
    public float returnSpeed = 10f;

    [Header("Player Ghost Interaction")]
    [Tooltip("Daño que recibe el jefe si el jugador intercepta la picada con el Ghost.")]
    public float damageToBossOnGhostHit = 75f;
    [Tooltip("Duración del stun del jefe si el jugador intercepta con el Ghost.")]
    public float stunDurationOnGhostHit = 2f;

    [Header("Rotation During Cast")]
    [Tooltip("Indica si el jefe debe rotar para encarar al jugador durante la carga.")]
    public bool aimDuringCastTime = true;
    [Tooltip("Velocidad de rotación para encarar al jugador durante la carga.")]
    public float aimingRotationSpeed = 5f;

    /// <summary>
    /// Captured before any movement; it is both the return target and the dive target when there is
    /// no player.
    /// </summary>
    private Vector3 _originalPositionBeforeCharge;
    /// <summary>
    /// Reset at the start of every UseAbility and set only by NotifyParrySuccess. The dive loop and
    /// post-dive window check it each frame, and it also skips the final snap and the return trip.
    /// </summary>
    private bool _playerSuccessfullyParried = false;
    /// <summary>
    /// Parented to the boss and destroyed either after the charge or by a parry; it is nulled in
    /// both places so it is never destroyed twice.
    /// </summary>
    private GameObject _chargeEffectInstance;
    /// <summary>
    /// Accumulates frame time during the dive; the leftover is carried over after each spawn
    /// instead of being zeroed.
    /// </summary>
    private float _afterimageTimer;
    private SmoothMovementController _bossSmoothMovement;
    /// <summary>
    /// Holds the enabled state from before the attack, so the end of the coroutine restores it
    /// rather than forcing the controller on.
    /// </summary>
    private bool _wasSmoothMovementEnabled;
    private SmoothRotationController _bossSmoothRotation; // Controlador de rotación opcional
    private bool _wasSmoothRotationEnabled;

    /// <summary>
    /// The phases run in a fixed order: charge back, pause, dive, vulnerability window, restore
    /// layer and flag, return, restore controllers. Each yield return null waits one frame. The
    /// controllers, layer and flag are restored only when the coroutine reaches its end.
    /// </summary>
    public override IEnumerator UseAbility(BossController boss)
    {
        // Each controller's previous enabled state is saved before it is turned off; they stay off
        // while this coroutine writes position and rotation directly.
        _bossSmoothMovement = boss.GetComponent<SmoothMovementController>();
        if (_bossSmoothMovement != null)
        {
            _wasSmoothMovementEnabled = _bossSmoothMovement.enabled;
            _bossSmoothMovement.enabled = false;
        }
        _bossSmoothRotation = boss.GetComponent<SmoothRotationController>();
        if (_bossSmoothRotation != null)
        {
            _wasSmoothRotationEnabled = _bossSmoothRotation.enabled;
            _bossSmoothRotation.enabled = false;
        }

        boss.Movement.SetState(BossMovement.BossMoveState.ExecutingAbility);
        _playerSuccessfullyParried = false;
        // Taken before the boss moves at all, so the return trip ends at the pre-charge spot.
        _originalPositionBeforeCharge = boss.transform.position;
        _afterimageTimer = 0f;

        // Cast VFX and SFX
        if (castVFX != null) SpawnVFX(boss, castVFX, boss.transform.position, boss.transform.rotation); // delay 0f es el default
        if (castSFX != null) PlaySound(boss, castSFX);
        if (!string.IsNullOrEmpty(castAnimationTrigger)) TriggerAnimation(boss, castAnimationTrigger);

        // Charge back phase
        if (chargeParticleEffectPrefab != null)
        {
            // TransformDirection rotates the local offset into world space. Parenting to the boss
            // keeps the effect attached while it backs away.
            Vector3 particleSpawnPos = boss.transform.position + boss.transform.TransformDirection(chargeParticleOffset);
            _chargeEffectInstance = GameObject.Instantiate(chargeParticleEffectPrefab, particleSpawnPos, boss.transform.rotation, boss.transform);
        }

        if (boss.PlayerTransform != null)
        {
            Vector3 dirToPlayerChargeStart = (boss.PlayerTransform.position - boss.transform.position).normalized;
            if (dirToPlayerChargeStart != Vector3.zero)
            {
                // With forward fixed on the Z axis, the boss's local up points at the player; this
                // is an instant snap before the charge starts.
                Quaternion targetLookRotation = Quaternion.LookRotation(Vector3.forward, dirToPlayerChargeStart);
                boss.transform.rotation = targetLookRotation;
            }
        }

        // Computed once, straight away from the player along the just-snapped up axis. For
        // example, a boss at (0,0) facing a player at (0,5) with chargeBackDistance 2 targets
        // (0,-2); turning during the charge does not bend this path.
        Vector3 chargeTargetPos = (boss.transform.position - boss.transform.up * chargeBackDistance);
        float chargeTimer = 0f;

        // Dividing the distance by the speed gives seconds,
        // e.g. 2 units at 3 units/s is about 0.67 s.
        float chargeMoveDistance = Vector3.Distance(boss.transform.position, chargeTargetPos);
        float estimatedChargeDuration = chargeBackSpeed > 0 ? (chargeMoveDistance / chargeBackSpeed) : float.MaxValue;

        // Iniciar efecto de tambaleo para la carga
        if (boss.Movement != null && estimatedChargeDuration > 0)
        {
            boss.Movement.StartStunShake(estimatedChargeDuration);
        }

        // The loop stops when the estimated time has passed or the boss is within 0.1 units. No
        // snap follows, so the boss can end up to 0.1 units short of the target.
        while (chargeTimer < estimatedChargeDuration && Vector3.Distance(boss.transform.position, chargeTargetPos) > 0.1f)
        {
            if (boss.PlayerTransform != null && aimDuringCastTime)
            {
                Vector3 dirToPlayerDuringCharge = (boss.PlayerTransform.position - boss.transform.position).normalized;
                if (dirToPlayerDuringCharge != Vector3.zero)
                {
                    Quaternion targetLookRotation = Quaternion.LookRotation(Vector3.forward, dirToPlayerDuringCharge);
                    // RotateTowards caps the turn in degrees per step, so aimingRotationSpeed is
                    // degrees per second; at 5, a 90° turn takes 18 s.
                    boss.transform.rotation = Quaternion.RotateTowards(boss.transform.rotation, targetLookRotation, aimingRotationSpeed * Time.deltaTime);
                }
            }
            boss.transform.position = Vector3.MoveTowards(boss.transform.position, chargeTargetPos, chargeBackSpeed * Time.deltaTime);
            chargeTimer += Time.deltaTime;
            yield return null;
        }

        // Detener efecto de tambaleo después de la carga
        if (boss.Movement != null)
        {
            // Called unconditionally, even when the shake was never started.
            boss.Movement.StopShake();
        }

        if (_chargeEffectInstance != null)
        {
            GameObject.Destroy(_chargeEffectInstance);
        }
        _chargeEffectInstance = null;

        // Pause after charge
        if (pauseAfterChargeDuration > 0)
        {
            // Snaps to face the player just before waiting, so the dive starts facing its target.
            if (boss.PlayerTransform != null && aimDuringCastTime)
            {
                Vector3 dirToPlayerPrePause = (boss.PlayerTransform.position - boss.transform.position).normalized;
                if (dirToPlayerPrePause != Vector3.zero)
                {
                    Quaternion targetLookRotation = Quaternion.LookRotation(Vector3.forward, dirToPlayerPrePause);
                    boss.transform.rotation = targetLookRotation; // Look directly at player before dive
                }
            }
            // The parry flag is not checked during this wait.
            yield return new WaitForSeconds(pauseAfterChargeDuration);
        }


        // Dive phase
        Vector3 targetPlayerPosition = boss.PlayerTransform != null ? boss.PlayerTransform.position : _originalPositionBeforeCharge;

        // Execution SFX
        if (executionSFX != null) PlaySound(boss, executionSFX);
        if (!string.IsNullOrEmpty(executeAnimationTrigger)) TriggerAnimation(boss, executeAnimationTrigger);

        // Change boss layer for dive attack
        int originalBossLayer = boss.gameObject.layer;
        if (bossDiveAttackLayer.value != 0)
        {
            // GameObject.layer needs a layer index, not a mask. The loop counts the trailing zero
            // bits of the mask, so only its lowest set layer is used; a mask value of 256 shifts 8
            // times and gives layer 8.
            int layerIndexToSet = 0;
            int tempLayerValue = bossDiveAttackLayer.value;
            if (tempLayerValue != 0)
            {
                while ((tempLayerValue & 1) == 0 && layerIndexToSet < 31) // Loop while the last bit is 0 and index is within bounds
                {
                    tempLayerValue >>= 1; // Shift right by 1 (equivalent to dividing by 2)
                    layerIndexToSet++;
                }
            }

            if (layerIndexToSet >= 0 && layerIndexToSet < 32)
            {
                boss.gameObject.layer = layerIndexToSet;
                Debug.Log($"DiveAttackAbility: Boss layer changed to '{LayerMask.LayerToName(layerIndexToSet)}' (Index: {layerIndexToSet}) for dive.");
            }
            else
            {
                Debug.LogWarning($"DiveAttackAbility: Could not determine a valid layer index from bossDiveAttackLayer (value: {bossDiveAttackLayer.value}). Calculated index: {layerIndexToSet}. Boss layer not changed.");
            }
        }
        else
        {
            Debug.LogWarning("DiveAttackAbility: bossDiveAttackLayer is not set in the Inspector (value is 0). Boss layer will not be changed for dive.");
        }
        // Stays true through the dive and the post-dive window and is cleared only after both.
        boss.IsVulnerableToPlayerCounter = true;

        float diveTimer = 0f;
        float distanceToPlayer = Vector3.Distance(boss.transform.position, targetPlayerPosition);
        // For example, 10 units at diveSpeed 20 gives 0.5 s.
        float estimatedDiveDuration = diveSpeed > 0 ? (distanceToPlayer / diveSpeed) : float.MaxValue;

        _afterimageTimer = 0f; // Reset afterimage timer for dive

        // The dive ends on timeout, on reaching within 0.1 units of the target, or on a parry,
        // whichever comes first.
        while (diveTimer < estimatedDiveDuration && Vector3.Distance(boss.transform.position, targetPlayerPosition) > 0.1f && !_playerSuccessfullyParried)
        {
            boss.transform.position = Vector3.MoveTowards(boss.transform.position, targetPlayerPosition, diveSpeed * Time.deltaTime);

            // Afterimage logic
            if (bossAfterimagePrefab != null && afterimageInterval > 0f)
            {
                _afterimageTimer += Time.deltaTime;
                // At most one afterimage spawns per frame. With a 0.1 s interval and a 0.12 s
                // frame, one is spawned and 0.02 s carries into the next count.
                if (_afterimageTimer >= afterimageInterval)
                {
                    _afterimageTimer -= afterimageInterval; // Reset timer, accommodating overshoot

                    // Not parented, so each afterimage stays where it was spawned while the boss
                    // moves on.
                    GameObject afterimageInstance = GameObject.Instantiate(bossAfterimagePrefab, boss.transform.position, boss.transform.rotation);

                    if (afterimageLifetime > 0f)
                    {
                        GameObject.Destroy(afterimageInstance, afterimageLifetime);
                    }
                    // If afterimageLifetime is <= 0, the instance needs to self-destruct or be managed by its own lifecycle.
                }
            }
            diveTimer += Time.deltaTime;
            yield return null;
        }
        // Asegurarse de que el jefe llega exactamente a targetPlayerPosition si no fue interceptado
        if (!_playerSuccessfullyParried)
        {
             // After a parry the boss is left wherever the interception caught it.
             boss.transform.position = targetPlayerPosition;
        }

        // Ventana de vulnerabilidad post-picada
        if (!_playerSuccessfullyParried && postDiveVulnerabilityDuration > 0 && boss.Health.CurrentHealth > 0)
        {
            Debug.Log($"Boss Dive: Entrando en ventana de vulnerabilidad post-picada por {postDiveVulnerabilityDuration}s");
            float postDiveTimer = 0f;
            // The boss holds still and this loop checks the flag every frame, so a parry can still
            // end the window early.
            while (postDiveTimer < postDiveVulnerabilityDuration && !_playerSuccessfullyParried && boss.Health.CurrentHealth > 0)
            {
                // Quieto, esperando por si el jugador ejecuta el parry con el Ghost
                postDiveTimer += Time.deltaTime;
                yield return null;
            }
            if (_playerSuccessfullyParried)
            {
                Debug.Log("Boss Dive: Parry ocurrido durante la ventana post-picada!");
            }
            else
            {
                Debug.Log("Boss Dive: Ventana de vulnerabilidad post-picada terminada sin parry.");
            }
        }

        // Volver a ponerlo como no vulnerable y en su layer original DESPUÉS de la ventana post-picada
        boss.IsVulnerableToPlayerCounter = false;
        boss.gameObject.layer = originalBossLayer;
        Debug.Log($"DiveAttackAbility: Boss layer restored to original ('{LayerMask.LayerToName(originalBossLayer)}') after dive attempt and post-vulnerability window.");

        // Si no fue parryado, vuelve a posicion inicial
        if (!_playerSuccessfullyParried && boss.Health.CurrentHealth > 0)
        {
            // Return VFX
            if (castVFX != null)
            {
                // The cast effect is played again to mark the start of the return.
                SpawnVFX(boss, castVFX, boss.transform.position, boss.transform.rotation);
            }

            float returnTimer = 0f;
            Vector3 currentPosForReturn = boss.transform.position;
            float returnMoveDistance = Vector3.Distance(currentPosForReturn, _originalPositionBeforeCharge);
            // For example, 12 units at returnSpeed 10 gives 1.2 s.
            float estimatedReturnDuration = returnSpeed > 0 ? (returnMoveDistance / returnSpeed) : float.MaxValue;

            while (returnTimer < estimatedReturnDuration && Vector3.Distance(boss.transform.position, _originalPositionBeforeCharge) > 0.1f)
            {
                boss.transform.position = Vector3.MoveTowards(boss.transform.position, _originalPositionBeforeCharge, returnSpeed * Time.deltaTime);
                returnTimer += Time.deltaTime;
                yield return null;
            }
            // Removes any leftover gap of up to 0.1 units from the loop's early exit.
            boss.transform.position = _originalPositionBeforeCharge; // Snap to original position
        }
        // Restored to the saved states, not simply enabled.
        if (_bossSmoothMovement != null)
        {
            _bossSmoothMovement.enabled = _wasSmoothMovementEnabled;
        }
        if (_bossSmoothRotation != null)
        {
            _bossSmoothRotation.enabled = _wasSmoothRotationEnabled;
        }
    }

    // Método para ser llamado por el GhostParryController cuando el jugador parryea el dive
    public void NotifyParrySuccess(BossController boss)
    {
        _playerSuccessfullyParried = true;
        Debug.Log("Dive Attack Parried by Player!");
        boss.Health.TakeDamage(damageToBossOnGhostHit, Vector3.zero, Vector3.zero, 0f, false, null);
        // The stun duration comes from this asset; BossController applies it, separately from the
        // coroutine's flow.
        boss.TriggerStunnedState(stunDurationOnGhostHit);
        // Covers a parry that arrives while the charge effect still exists, before the charge
        // phase destroys it.
        if (_chargeEffectInstance != null) // Destruir partículas de carga si la picada es parryada durante la fase de carga/pausa.
        {
            GameObject.Destroy(_chargeEffectInstance);
        }
        _chargeEffectInstance = null;
    }
}
