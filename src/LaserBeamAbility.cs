/*
 * Turns a boss toward the player while a charge effect plays, then fires a burst of projectiles
 * from a point offset from the boss. The boss's movement is set to an ability state for the whole
 * run. During the cast phase the boss can rotate toward the player each frame. During the burst,
 * shots are spread across an angle, and each shot either keeps the aim from the end of the cast or
 * re-aims at the player, optionally leading the player by their velocity. Every spawned projectile
 * gets speed, damage and homing settings through its BossLaserProjectile component. A finally
 * block sets the boss back to patrolling if the movement state was changed.
 */
using System.Collections;
using System.Collections.Generic; // For List<AudioClip>
using UnityEngine; // Quaternion, Vector3, GameObject, Transform, Time, Mathf, Debug

// Gestiona la lógica de disparar uno o más proyectiles láser.
// Opcionalmente, puede apuntar lentamente al jugador mientras carga y durante una ráfaga.
// Los proyectiles pueden tener la capacidad de ser teledirigidos (homing).

[CreateAssetMenu(fileName = "NewLaserProjectileAbility", menuName = "Boss Abilities/Laser Projectile Ability")]
public class LaserBeamAbility : BossAbilityBase
{
    [Header("Projectile Settings")]
    [Tooltip("Prefab del proyectil láser.")]
    public GameObject laserProjectilePrefab; 
    /// <summary>
    /// Also divides the distance during prediction; prediction is skipped unless the speed is above
    /// 0.01.
    /// </summary>
    [Tooltip("Velocidad a la que se moverá el proyectil instanciado.")]
    public float projectileSpeed = 25f; 
    [Tooltip("Daño que inflige cada proyectil.")]
    public float projectileDamage = 10f;
    /// <summary>
    /// Transformed by the boss's rotation, so the fire point swings around the boss as it turns.
    /// </summary>
    [Tooltip("Offset desde el centro del jefe para el punto de origen del láser.")]
    public Vector3 firePointOffset = Vector3.up; 

    [Header("Burst/Spread Settings")]
    [Tooltip("Número total de proyectiles a disparar.")]
    public int numberOfProjectiles = 1;
    [Tooltip("Ángulo total de dispersión en grados. 0 para que todos vayan rectos.")]
    public float spreadAngle = 0f;
    [Tooltip("Tiempo en segundos entre cada disparo si numberOfProjectiles > 1.")]
    public float timeBetweenShots = 0.1f;
    [Tooltip("Cómo se maneja el apuntado durante una ráfaga.")]
    public BurstAimType aimTypeForBurst = BurstAimType.AimOnceAtStart;
    /// <summary>
    /// AimOnceAtStart fires every shot along the cast-phase aim, while ReAimPerShot turns the boss
    /// toward the player before each shot.
    /// </summary>
    public enum BurstAimType 
    { 
        AimOnceAtStart,  
        ReAimPerShot     
    }
    
    [Header("Telegraph & Aiming")]
    [Tooltip("Prefab opcional para un efecto de carga o aviso en el punto de disparo durante el castTime.")]
    public GameObject chargeUpVFXPrefab; 
    /// <summary>
    /// When false, the boss does not turn during the cast, and the aim stays as measured when the
    /// ability began.
    /// </summary>
    [Tooltip("Si es true, el jefe rotará para encarar al jugador durante el castTime inicial (antes del primer disparo).")]
    public bool aimDuringCastTime = true; 
    /// <summary>
    /// Also sets the turn rate of the per-shot re-aim loop.
    /// </summary>
    [Tooltip("Velocidad a la que el jefe rota para apuntar al jugador durante el castTime (grados/seg).")]
    public float aimingRotationSpeed = 360f; 

    [Header("Movement Prediction (Optional)")]
    [Tooltip("Si es true, el jefe intentará predecir el movimiento del jugador al apuntar (solo con ReAimPerShot).")]
    public bool useMovementPrediction = false;
    [Tooltip("Tiempo máximo en segundos para la predicción. Evita predicciones demasiado lejanas.")]
    public float predictionLookAheadLimit = 1.0f;

    [Header("Homing Projectile Settings (Optional)")]
    [Tooltip("Si es true, los proyectiles intentarán seguir al jugador.")]
    public bool enableHomingForProjectiles = false;
    [Tooltip("Qué tan rápido giran los proyectiles para seguir al jugador (grados/segundo). 0 para no homing efectivo.")]
    public float projectileHomingStrength = 90f;

    [Header("Shoot Sound FX")]
    [Tooltip("Lista de sonidos de disparo para cada proyectil láser. Se elegirá uno al azar. Opcional.")]
    [SerializeField] private List<AudioClip> projectileShootSounds = new List<AudioClip>();
    [Tooltip("Volumen para el sonido de disparo de cada proyectil láser.")]
    [SerializeField, Range(0f,1f)] private float projectileShootVolume = 0.8f;


    public override IEnumerator UseAbility(BossController boss)
    {
        GameObject chargeEffectInstance = null;
        // Records whether the state was set, so the finally block only restores a state this run
        // changed.
        bool movementStateChanged = false;
        try
        {
            // A missing BossMovement only logs a warning; the ability still runs.
            if (boss.Movement != null) { boss.Movement.SetState(BossMovement.BossMoveState.ExecutingAbility); movementStateChanged = true; }
            else { Debug.LogWarning($"LaserBeamAbility ({this.name}) en {boss.name}: BossMovement no encontrado."); }

            Vector3 firePointPos = boss.transform.position + boss.transform.TransformDirection(firePointOffset);
            // With no player, the boss's up axis is used, which is the axis
            // LookRotation(Vector3.forward, dir) aligns with dir throughout this code.
            Vector3 aimDirection = (boss.PlayerTransform != null) ? (boss.PlayerTransform.position - firePointPos).normalized : boss.transform.up;

            if (chargeUpVFXPrefab != null)
            {
                // This rotation points the effect's up axis along the aim while its forward stays
                // on world z.
                chargeEffectInstance = Instantiate(chargeUpVFXPrefab, firePointPos, Quaternion.LookRotation(Vector3.forward, aimDirection));
            }

            float castElapsed = 0f;
            // A castTime of 0 or less skips the loop, so the burst starts in the same frame using
            // the aim from the start.
            while (castElapsed < castTime)
            {
                if (boss.PlayerTransform != null && aimDuringCastTime)
                {
                    // Recomputed each frame because the boss may have moved or turned since the
                    // last one.
                    firePointPos = boss.transform.position + boss.transform.TransformDirection(firePointOffset); 
                    aimDirection = (boss.PlayerTransform.position - firePointPos).normalized;
                    Quaternion targetLookRotation = Quaternion.LookRotation(Vector3.forward, aimDirection);
                    // RotateTowards caps each frame's turn; at 360 degrees per second and 60
                    // frames per second that is 6 degrees per frame.
                    boss.transform.rotation = Quaternion.RotateTowards(boss.transform.rotation, targetLookRotation, aimingRotationSpeed * Time.deltaTime);
                    if (chargeEffectInstance != null)
                    {
                        chargeEffectInstance.transform.position = firePointPos; 
                        chargeEffectInstance.transform.rotation = Quaternion.LookRotation(Vector3.forward, aimDirection); 
                    }
                }
                // Frame times add up, so the cast can run up to one frame past castTime.
                castElapsed += Time.deltaTime;
                yield return null;
            }

            if (chargeEffectInstance != null) 
            {
                ParticleSystem ps = chargeEffectInstance.GetComponent<ParticleSystem>();
                // Only stops emitting, so particles already alive finish playing.
                if (ps != null) ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                chargeEffectInstance = null; 
            }

            // Placed along the aim left at the end of the cast phase.
            if (executionVFX != null) SpawnVFX(boss, executionVFX, boss.transform.position + boss.transform.TransformDirection(firePointOffset), Quaternion.LookRotation(Vector3.forward, aimDirection));
            if (executionSFX != null) PlaySound(boss, executionSFX);
            if (!string.IsNullOrEmpty(executeAnimationTrigger)) TriggerAnimation(boss, executeAnimationTrigger);

            if (laserProjectilePrefab != null)
            {
                int projectilesThisBurst = Mathf.Max(1, numberOfProjectiles);
                float angleStep = 0f;
                float startAngleOffset = 0f;
                if (projectilesThisBurst > 1 && spreadAngle > 0f) {
                    // Example: 5 projectiles over 90 degrees gives a 22.5 degree step starting at
                    // -45 degrees.
                    angleStep = spreadAngle / (projectilesThisBurst - 1);
                    startAngleOffset = -spreadAngle / 2f;
                }
                // Kept fixed for the burst, because the per-shot re-aim below may turn the boss.
                Vector3 initialAimDirectionForBurst = aimDirection; 
                
                for (int i = 0; i < projectilesThisBurst; i++)
                {
                    Vector3 actualFireOrigin = boss.transform.position + boss.transform.TransformDirection(firePointOffset);
                    Vector3 currentShotAimDirection = (i == 0) ? initialAimDirectionForBurst : boss.transform.up; 

                    // The origin is read again after the wait because the boss may have moved.
                    if (i > 0 && timeBetweenShots > 0f) { yield return new WaitForSeconds(timeBetweenShots); actualFireOrigin = boss.transform.position + boss.transform.TransformDirection(firePointOffset); }
                    
                    // Without a player this falls to the else branch and reuses the initial aim.
                    if (aimTypeForBurst == BurstAimType.ReAimPerShot && boss.PlayerTransform != null)
                    {
                        // The first shot skips re-aiming when a cast phase ran with aiming on,
                        // since the cast already turned the boss toward the player.
                        if (i > 0 || castTime <= 0f || !aimDuringCastTime) 
                        {
                            // Converting to Vector2 drops z, so aiming happens in the xy plane.
                            Vector2 predictedTargetPos = boss.PlayerTransform.position;
                            PlayerMovement playerMovement = boss.PlayerTransform.GetComponent<PlayerMovement>();
                            if (useMovementPrediction && playerMovement != null && projectileSpeed > 0.01f)
                            {
                                Vector2 playerVelocity = playerMovement.CurrentVelocity;
                                Vector2 firePosVec2 = actualFireOrigin; 
                                // Measured to the player's current position, so the lead is a
                                // single estimate rather than an iterated intercept.
                                float distanceToPlayer = Vector2.Distance(firePosVec2, boss.PlayerTransform.position);
                                // Example: 10 units at speed 25 gives 0.4 seconds.
                                float timeToReach = distanceToPlayer / projectileSpeed;
                                // With the default limit of 1, a 50-unit distance at speed 25 (2
                                // seconds) is cut to 1 second.
                                timeToReach = Mathf.Min(timeToReach, predictionLookAheadLimit);
                                // Example: a player velocity of (5, 0) over 0.4 seconds puts the
                                // aim point 2 units ahead of the player.
                                predictedTargetPos = (Vector2)boss.PlayerTransform.position + playerVelocity * timeToReach;
                                currentShotAimDirection = (predictedTargetPos - firePosVec2).normalized;
                            }
                            else
                            {
                                currentShotAimDirection = ((Vector2)boss.PlayerTransform.position - (Vector2)actualFireOrigin).normalized;
                            }
                             
                            Quaternion targetLookRotation = Quaternion.LookRotation(Vector3.forward, currentShotAimDirection);
                            // A cap on each re-aim turn, so a slow rotation speed cannot stall the
                            // burst.
                            float turnDuration = 0.5f; 
                            float turnStartTime = Time.time;
                            // Ends once within 1 degree of the target or after half a second,
                            // whichever comes first.
                            while(Quaternion.Angle(boss.transform.rotation, targetLookRotation) > 1f && Time.time - turnStartTime < turnDuration)
                            {
                                boss.transform.rotation = Quaternion.RotateTowards(boss.transform.rotation, targetLookRotation, aimingRotationSpeed * Time.deltaTime);
                                yield return null; 
                            }
                            // Snaps to the exact rotation, so the shot uses the computed aim even
                            // if the turn timed out.
                            boss.transform.rotation = targetLookRotation; 
                            // The turn swings the fire point with the boss, so the origin is taken again.
                            actualFireOrigin = boss.transform.position + boss.transform.TransformDirection(firePointOffset);
                        }
                    }
                    else
                    {
                        currentShotAimDirection = initialAimDirectionForBurst; 
                    }
                    
                    Vector3 projectileShotDirection = currentShotAimDirection;
                    if (projectilesThisBurst > 1 && spreadAngle > 0f)
                    {
                        // Example: with a -30 degree start and a 30 degree step, shot index 2 is
                        // offset by +30 degrees.
                        float currentShotAngleWithSpread = startAngleOffset + (i * angleStep);
                        // Rotates around the z axis, turning the aim within the 2D plane.
                        projectileShotDirection = Quaternion.Euler(0, 0, currentShotAngleWithSpread) * currentShotAimDirection;
                    }
                    Quaternion projectileRotation = Quaternion.LookRotation(Vector3.forward, projectileShotDirection.normalized);
                    GameObject newProjectileGO = Instantiate(laserProjectilePrefab, actualFireOrigin, projectileRotation);
                    
                    // Reproducir sonido de disparo de proyectil
                    if (projectileShootSounds != null && projectileShootSounds.Count > 0 && AudioManager.Instance != null)
                    {
                        // The integer Random.Range excludes its maximum, so any list index can be
                        // picked.
                        AudioClip soundToPlay = projectileShootSounds[Random.Range(0, projectileShootSounds.Count)];
                        AudioManager.Instance.PlaySFXAtPoint(soundToPlay, actualFireOrigin, projectileShootVolume);
                    }

                    BossLaserProjectile laserLogic = newProjectileGO.GetComponent<BossLaserProjectile>();
                    if (laserLogic == null)
                    {
                        Debug.LogWarning($"LaserBeamAbility ({this.name}): El prefab {newProjectileGO.name} no tiene el script BossLaserProjectile. Añadiéndolo dinámicamente.");
                        // A prefab without the component gets one added at runtime, so Initialize
                        // still receives the settings.
                        laserLogic = newProjectileGO.AddComponent<BossLaserProjectile>();
                    }
                    if (laserLogic != null) 
                    {
                        // The player is passed as the homing target only when homing is enabled.
                        Transform homingTarget = enableHomingForProjectiles ? boss.PlayerTransform : null;
                        laserLogic.Initialize(boss.transform, projectileSpeed, projectileDamage, enableHomingForProjectiles, projectileHomingStrength, homingTarget, false);
                    }
                    else { Debug.LogError($"LaserBeamAbility ({this.name}): laserProjectilePrefab no tiene el script BossLaserProjectile en {newProjectileGO.name}!"); Destroy(newProjectileGO); }
                }
            }
            else { Debug.LogWarning($"LaserBeamAbility ({this.name}): laserProjectilePrefab no está asignado!"); }

            // Waits one more frame before the finally block runs.
            yield return null;
        }
        finally
        {
            // Restaurar el estado de movimiento del jefe al terminar o al interrumpirse la habilidad
            if (boss != null && boss.Movement != null && movementStateChanged)
            {
                // The boss always returns to Patrolling, whatever state it was in before the
                // ability.
                boss.Movement.SetState(BossMovement.BossMoveState.Patrolling);
                Debug.Log($"LaserBeamAbility ({this.name}) en {boss.name}: Habilidad completada/interrumpida. Jefe regresó al estado Patrolling.");
            }
            else if (movementStateChanged)
            {
                // Reached when the state was changed but the boss or its Movement now compares as
                // null, as a destroyed Unity object does.
                Debug.Log($"LaserBeamAbility ({this.name}): El jefe fue destruido, no se puede resetear su estado de movimiento (que se había cambiado previamente).");
            }
        }
    }
}
