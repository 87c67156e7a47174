using System.Collections;
using System.Collections.Generic;
using UnityEngine; // Quaternion, Vector3, GameObject, Transform, Time, Rigidbody2D, Mathf, WaitForSeconds

// This is one of the most important "shooting" abilities for the boss's new design.
// Implements the ability to shoot projectiles in semicircle patterns from multiple fire points.
// Optimized for a scenario with 4 fire points where patterns mirror each other.

[CreateAssetMenu(fileName = "NewSemicircleVolleyAbility", menuName = "Boss Abilities/Semicircle Projectile Volley", order = 3)]
public class SemicircleProjectileVolleyAbility : BossAbilityBase
{
    [Header("Projectile Settings")]
    [Tooltip("Prefab del proyectil a disparar.")]
    public GameObject projectilePrefab; 
    [Tooltip("Velocidad de los proyectiles.")]
    public float projectileSpeed = 15f;
    [Tooltip("Daño de cada proyectil.")]
    public float projectileDamage = 10f;
    [Tooltip("Offset desde el centro del jefe para el punto de origen de los proyectiles.")]
    public Vector3 firePointOffset = Vector3.up; 

    [Header("Volley Configuration")]
    [Tooltip("Número de proyectiles en cada ráfaga/semicírculo.")]
    public int numberOfProjectilesInVolley = 5;
    [Tooltip("Ángulo total de dispersión del semicírculo en grados (ej. 90, 120, 180).")]
    public float volleySpreadAngle = 120f; 
    [Tooltip("Tiempo entre cada proyectil disparado dentro de una misma ráfaga (0 para simultáneos).")]
    public float timeBetweenProjectilesInVolley = 0.1f;
    [Tooltip("Número total de ráfagas de semicírculos a disparar.")]
    public int numberOfVolleys = 1; 
    [Tooltip("Tiempo entre cada ráfaga de semicírculos si numberOfVolleys > 1.")]
    public float timeBetweenVolleys = 0.5f;
    [Tooltip("Si es true, la dirección central del semicírculo apuntará al jugador al inicio de la habilidad.")]
    public bool aimAtPlayer = true; 

    [Header("Fire Points Configuration")]
    [Tooltip("Número de fire points a usar simultáneamente. Si es 0, usa todos los disponibles.")]
    public int firePointsToUse = 2; // Por defecto 2 fire points
    [Tooltip("Si es true, usa fire points aleatorios. Si es false, usa secuencia desde el índice 0.")]
    public bool useRandomFirePoints = true;
    [Tooltip("Si es true, todos los fire points disparan simultáneamente. Si es false, disparan en secuencia con delay.")]
    public bool simultaneousFirePoints = true;
    [Tooltip("Tiempo entre cada fire point si simultaneousFirePoints es false.")]
    public float timeBetweenFirePoints = 0.2f;
    [Tooltip("Si es true, usa un patrón espejado/simétrico para las direcciones de disparo.")]
    public bool useMirroredPattern = true;

    [Header("Shoot Sound FX")]
    [Tooltip("Lista de sonidos de disparo para cada proyectil. Se elegirá uno al azar. Opcional.")]
    [SerializeField] private List<AudioClip> projectileShootSounds = new List<AudioClip>();
    [Tooltip("Volumen para el sonido de disparo de cada proyectil.")]
    [SerializeField, Range(0f,1f)] private float projectileShootVolume = 0.8f;

    public override IEnumerator UseAbility(BossController boss)
    {
        // Movement is assumed present here, and the state is never set back by this ability.
        boss.Movement.SetState(BossMovement.BossMoveState.ExecutingAbility);

        if (!string.IsNullOrEmpty(castAnimationTrigger)) TriggerAnimation(boss, castAnimationTrigger);
        if (castSFX != null) PlaySound(boss, castSFX);
        // The cast effect lasts castTime, covering the wait that follows.
        if (castVFX != null) SpawnVFX(boss, castVFX, boss.transform.position + boss.transform.TransformDirection(firePointOffset), boss.transform.rotation, castTime);
        
        if (castTime > 0f) yield return new WaitForSeconds(castTime);

        if (!string.IsNullOrEmpty(executeAnimationTrigger)) TriggerAnimation(boss, executeAnimationTrigger);
        if (executionSFX != null) PlaySound(boss, executionSFX);

        // The prefab is only checked after the cast wait, so cast effects and sounds still play
        // without it.
        if (projectilePrefab == null)
        {
            Debug.LogError($"{abilityName}: Projectile Prefab no está asignado!");
            yield break;
        }

        // Realizar disparos en ráfagas
        for (int volleyIndex = 0; volleyIndex < Mathf.Max(1, numberOfVolleys); volleyIndex++)
        {
            Transform[] selectedFirePoints;
            // Determinar qué fire points usar
            if (firePointsToUse <= 0)
            {
                selectedFirePoints = boss.GetAllFirePoints();
            }
            else if (useRandomFirePoints)
            {
                selectedFirePoints = boss.GetRandomFirePoints(firePointsToUse);
            }
            else
            {
                selectedFirePoints = boss.GetFirePointsInSequence(0, firePointsToUse, true);
            }
            
            // Si no hay fire points disponibles, usar la posición del jefe
            if (selectedFirePoints.Length == 0)
            {
                Debug.LogWarning($"{abilityName}: No fire points available, using boss position as fallback.");
                selectedFirePoints = new Transform[] { boss.transform };
            }
            
            if (simultaneousFirePoints)
            {
                // Disparar desde todos los fire points simultáneamente
                yield return boss.StartCoroutine(FireFromAllPointsSimultaneously(boss, selectedFirePoints));
            }
            else
            {
                // Disparar desde fire points en secuencia
                for (int fpIndex = 0; fpIndex < selectedFirePoints.Length; fpIndex++)
                {
                    Transform currentFirePoint = selectedFirePoints[fpIndex];
                    
                    // Disparar desde este fire point
                    yield return boss.StartCoroutine(FireFromSinglePoint(boss, currentFirePoint, fpIndex, selectedFirePoints.Length));
                    
                    // Esperar antes del siguiente fire point (excepto el último)
                    if (fpIndex < selectedFirePoints.Length - 1 && timeBetweenFirePoints > 0f)
                    {
                        yield return new WaitForSeconds(timeBetweenFirePoints);
                    }
                }
            }

            // Esperar entre ráfagas (excepto después de la última ráfaga)
            if (numberOfVolleys > 1 && volleyIndex < numberOfVolleys - 1 && timeBetweenVolleys > 0f)
            {
                yield return new WaitForSeconds(timeBetweenVolleys);
            }
        }
        
        yield return null;
    }

    // Dispara desde todos los fire points simultáneamente
    private IEnumerator FireFromAllPointsSimultaneously(BossController boss, Transform[] firePoints)
    {
        // All fire point coroutines start first, then are awaited one by one, so they run at the
        // same time and the loop ends when the slowest is done.
        List<Coroutine> fireCoroutines = new List<Coroutine>();
        
        // Iniciar corrutinas de disparo para cada fire point
        for (int fpIndex = 0; fpIndex < firePoints.Length; fpIndex++)
        {
            Transform currentFirePoint = firePoints[fpIndex];
            Coroutine fireCoroutine = boss.StartCoroutine(FireFromSinglePoint(boss, currentFirePoint, fpIndex, firePoints.Length));
            fireCoroutines.Add(fireCoroutine);
        }
        
        // Esperar a que todos los fire points terminen de disparar
        foreach (Coroutine coroutine in fireCoroutines)
        {
            yield return coroutine;
        }
    }

    // Dispara desde un fire point específico
    private IEnumerator FireFromSinglePoint(BossController boss, Transform firePoint, int firePointIndex, int totalFirePoints)
    {
        // The origin is read once, so a moving fire point does not shift later shots in the same
        // fan.
        Vector3 fireOrigin = firePoint.position;
        
        // Determinar dirección central del semicírculo de forma simétrica
        Vector3 centralAimDirection = GetAimDirection(boss, firePoint, firePointIndex, totalFirePoints);

        int projectilesThisVolley = Mathf.Max(1, numberOfProjectilesInVolley);
        float angleStep = 0f;
        float startAngle = 0f;

        if (projectilesThisVolley > 1 && volleySpreadAngle > 0f)
        {
            // Same spacing as a burst: count minus one gaps, for example 5 shots over 120 degrees
            // give 30 degree steps from -60 to +60.
            angleStep = volleySpreadAngle / (projectilesThisVolley - 1);
            startAngle = -volleySpreadAngle / 2f;
        }

        for (int projectileIndex = 0; projectileIndex < projectilesThisVolley; projectileIndex++)
        {
            float currentShotAngle = startAngle + (projectileIndex * angleStep);
            // With a single projectile or no spread, the angle stays 0 and the shot goes along the
            // central direction.
            Vector3 projectileShotDirection = Quaternion.Euler(0, 0, currentShotAngle) * centralAimDirection;
            Quaternion projectileRotation = Quaternion.LookRotation(Vector3.forward, projectileShotDirection.normalized);

            GameObject newProjectileGO = Instantiate(projectilePrefab, fireOrigin, projectileRotation);
            
            // Reproducir sonido de disparo de proyectil
            if (projectileShootSounds != null && projectileShootSounds.Count > 0 && AudioManager.Instance != null)
            {
                AudioClip soundToPlay = projectileShootSounds[Random.Range(0, projectileShootSounds.Count)];
                AudioManager.Instance.PlaySFXAtPoint(soundToPlay, fireOrigin, projectileShootVolume);
            }
            
            BossLaserProjectile projectileController = newProjectileGO.GetComponent<BossLaserProjectile>();

            if (projectileController != null)
            {
                // Projectiles set up through the script never home.
                projectileController.Initialize(boss.transform, projectileSpeed, projectileDamage, false, 0f, null, true);
            }
            else
            {
                Rigidbody2D rb = newProjectileGO.GetComponent<Rigidbody2D>();
                if (rb != null)
                {
                    // Without the script, a Rigidbody2D is given a straight velocity along the
                    // shot direction.
                    rb.linearVelocity = projectileShotDirection.normalized * projectileSpeed;
                }
                else
                {
                    Debug.LogWarning($"{abilityName}: Proyectil instanciado no tiene Rigidbody2D ni BossLaserProjectile para aplicar velocidad.");
                }
            }

            // No pause follows the last projectile in the fan.
            if (timeBetweenProjectilesInVolley > 0f && projectileIndex < projectilesThisVolley - 1)
            {
                yield return new WaitForSeconds(timeBetweenProjectilesInVolley);
            }
        }
    }

    // Método helper para determinar la dirección de apuntado
    private Vector3 GetAimDirection(BossController boss, Transform firePoint, int firePointIndex, int totalFirePoints)
    {
        Vector3 baseAimDirection;

        if (aimAtPlayer && boss.PlayerTransform != null)
        {
            // Calcular dirección hacia el jugador desde este fire point específico
            baseAimDirection = (boss.PlayerTransform.position - firePoint.position).normalized;
        }
        else
        {
            // Usar la orientación del fire point o del jefe
            baseAimDirection = (firePoint != boss.transform) ? firePoint.up : boss.transform.up;
        }

        // Evitar vector cero si algo salió mal
        if (baseAimDirection == Vector3.zero) 
        {
            baseAimDirection = Vector3.up;
        }

        // Aplicar patrón espejado si está habilitado
        if (useMirroredPattern && totalFirePoints > 1)
        {
            // Calcular ángulo de espejo basado en la posición relativa de los fire points
            float mirrorAngle = GetMirrorAngleForFirePoint(firePointIndex, totalFirePoints);
            baseAimDirection = Quaternion.Euler(0, 0, mirrorAngle) * baseAimDirection;
        }

        return baseAimDirection;
    }

    // Método para calcular el ángulo de espejo basado en la posición del fire point
    private float GetMirrorAngleForFirePoint(int firePointIndex, int totalFirePoints)
    {
        // Crear un patrón simétrico según el número de fire points
        switch (totalFirePoints)
        {
            // The index here is the position in the selected array, not the boss's own fire point
            // numbering.
            case 2:
                // Para 2 fire points: izquierda y derecha
                return firePointIndex == 0 ? -30f : 30f; // -30° a la izquierda, +30° a la derecha
            
            case 3:
                // Para 3 fire points: izquierda, centro, derecha
                return (firePointIndex - 1) * 45f; // -45°, 0°, +45°
            
            case 4:
                // Para 4 fire points: diagonal y horizontal
                switch (firePointIndex)
                {
                    case 0: return -45f;  // Diagonal izquierda superior
                    case 1: return 45f;   // Diagonal derecha superior
                    case 2: return -135f; // Diagonal izquierda inferior  
                    case 3: return 135f;  // Diagonal derecha inferior
                    default: return 0f;
                }
            
            default:
                // Para múltiples fire points, distribuir uniformemente
                float angleStep = 360f / totalFirePoints;
                // Spreads points evenly around a circle from -90, for example 6 points give -90,
                // -30, 30, 90, 150, 210.
                return firePointIndex * angleStep - 90f; // -90° como base para apuntar hacia arriba
        }
    }
}
