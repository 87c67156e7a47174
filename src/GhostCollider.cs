/*
 * Handles what a trigger collider meets and routes each hit by its layer to a player reaction. The
 * reactions are a counter-attack on boss projectiles, a phase shift on tracer lasers, a parry of a
 * vulnerable diving boss, or a one-time automatic special attack. Each contact looks up the tagged
 * player and its counter-attack, shooting and phase-shift components. The layer masks are tested
 * in a fixed order, and only the first match runs. Some branches start slow motion through
 * TimeManager. The tracer and auto-special branches destroy this object, while the projectile and
 * dive branches leave it alive.
 */
using UnityEngine;

/// <summary>
/// Start relies on this attribute to find a Collider2D to switch into trigger mode.
/// </summary>
[RequireComponent(typeof(Collider2D))]
public class GhostCollider : MonoBehaviour
{
    [Header("Interaction Layers")]
    [Tooltip("Layers de enemigos/obstáculos para el ataque especial automático original.")]
    [SerializeField] private LayerMask autoSpecialAttackLayers;
    
    [Tooltip("Layer de los proyectiles del jefe que pueden ser interceptados para el contraataque de alas.")]
    [SerializeField] private LayerMask bossProjectileInterceptLayers;

    [Tooltip("Layer en la que estará el jefe durante su Dive Attack para ser parried.")]
    [SerializeField] private LayerMask bossDiveAttackParryLayer;

    [Tooltip("Layer del rayo del Trazador que puede ser interceptada para el 'Salto de Fase'.")]
    [SerializeField] private LayerMask tracerLaserInterceptLayer;

    [Tooltip("Layer de las minas que pueden ser 'bateadas'.")]
    [SerializeField] private LayerMask homingMineParryLayer;

    [Header("Original Special Attack Settings")]
    [SerializeField] private float slowmoDuration = 2f;
    [SerializeField] private float slowmoFactor = 0.1f;
    [SerializeField] private string playerTag = "Player";
    /// <summary>
    /// One-shot guard per ghost instance for the automatic special attack branch.
    /// </summary>
    private bool _autoSpecialHasTriggered = false;

    [Header("Tracer Parry SlowMo Settings")]
    [Tooltip("Duración de la ralentización al hacer parry a un Trazador.")]
    [SerializeField] private float tracerParrySlowMoDuration = 0.8f;
    [Tooltip("Factor de ralentización al hacer parry a un Trazador (0.1 = muy lento).")]
    [SerializeField] private float tracerParrySlowMoFactor = 0.2f;

    void Start()
    {
        Collider2D ghostCol = GetComponent<Collider2D>();
        if (ghostCol != null && !ghostCol.isTrigger)
        {
            // Forced into a trigger so that contacts arrive through OnTriggerEnter2D and the ghost
            // does not physically block anything.
            ghostCol.isTrigger = true;
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // The player is looked up by tag on every contact. Without a match, nothing else runs.
        GameObject player = GameObject.FindGameObjectWithTag(playerTag);
        if (player == null)
        {
            Debug.LogWarning("GhostCollider: Player not found!");
            return;
        }

        PlayerCounterAttack playerCounterAttack = player.GetComponent<PlayerCounterAttack>();
        PlayerShooting playerShooting = player.GetComponent<PlayerShooting>();
        PlayerPhaseShift playerPhaseShift = player.GetComponent<PlayerPhaseShift>();

        // --- Lógica de Proyectiles del Jefe (Contraataque de Alas) ---
        if (((1 << other.gameObject.layer) & bossProjectileInterceptLayers) != 0) // Si se intercepta un proyectil del jefe
        {
            // Each branch tests the hit object's layer bit against a mask. For example, layer 8
            // gives 1 << 8 = 256, which matches only if that bit is set in the mask. A layer
            // present in several masks is handled by the earliest branch only.
            Debug.Log($"Ghost intercepted Boss Projectile: {other.name}");
            BossLaserProjectile projectile = other.GetComponent<BossLaserProjectile>();

            // Contraataque de Alas
            if (playerCounterAttack != null && projectile != null && projectile.ShooterTransform != null)
            {
                playerCounterAttack.InitiateCounterAttack(projectile.ShooterTransform);
            }
            else
            {
                if (playerCounterAttack == null) Debug.LogWarning("GhostCollider: PlayerCounterAttack script missing on Player!");
                else if (projectile == null) Debug.LogWarning($"GhostCollider: {other.name} is not a BossLaserProjectile or is missing the script.");
                else if (projectile.ShooterTransform == null) Debug.LogWarning($"GhostCollider: BossLaserProjectile {other.name} is missing ShooterTransform.");
            }
            // Returns whether or not the counter-attack started, and the ghost is not destroyed.
            return;
        }
        // --- Lógica del Rayo del Trazador ---
        else if (((1 << other.gameObject.layer) & tracerLaserInterceptLayer) != 0)
        {
            Debug.Log("<color=magenta>Ghost ha interceptado un rayo de Trazador!</color>");
            LaserTriggerInfo laserInfo = other.GetComponent<LaserTriggerInfo>();

            // If any piece is missing, execution falls out of the chain without destroying the
            // ghost, and the later branches are skipped because they are else-ifs.
            if (playerPhaseShift != null && laserInfo != null && laserInfo.owner != null)
            {
                // --- INICIAR SLOW MO CON DURACIÓN ESPECÍFICA ---
                if (TimeManager.Instance != null)
                {
                    TimeManager.Instance.DoSlowmotion(tracerParrySlowMoDuration, tracerParrySlowMoFactor);
                }
                // --- FIN SLOW MO ---

                playerPhaseShift.ExecutePhaseShift(laserInfo.owner);
                
                // Destruir el ghost tras el impacto
                Destroy(gameObject);
                // Slow motion starts before the phase shift, and the ghost is removed after one
                // successful intercept.
                return;
            }
        }
        // --- Lógica de Parry de Dive Attack del Jefe ---
        else if (((1 << other.gameObject.layer) & bossDiveAttackParryLayer) != 0) // Si se atraviesa la capa del Dive Attack del jefe
        {
            BossController boss = other.GetComponent<BossController>();
            // A dive hit counts as a parry only while the boss reports itself vulnerable.
            // Otherwise this branch only logs.
            if (boss != null && boss.IsVulnerableToPlayerCounter) // Verificar si el jefe es vulnerable
            {
                Debug.Log($"<color=cyan>Ghost PARRIED Boss Dive Attack! Boss: {other.name}</color>");

                // Slow-mo
                if (TimeManager.Instance != null)
                {
                    // Uses the general slowmo settings, not the tracer-specific ones.
                    TimeManager.Instance.DoSlowmotion(slowmoDuration, slowmoFactor);
                    Debug.Log($"GhostCollider: Initiated slowmo for Dive Attack Parry. Duration: {slowmoDuration}, Factor: {slowmoFactor}");
                } else {
                    Debug.LogWarning("GhostCollider: TimeManager instance not found for Dive Attack Parry slowmo!");
                }
                
                // Notificar al DiveAttackAbility que fue un parry exitoso
                var diveAttackAbility = boss.CurrentlyExecutingAbility as DiveAttackAbility;
                // The parry is reported to the ability only when the boss's current ability is a
                // DiveAttackAbility. The slow motion and special attack still run either way.
                if (diveAttackAbility != null)
                {
                    diveAttackAbility.NotifyParrySuccess(boss);
                }
                else
                {
                    Debug.LogWarning("Ghost parried diving boss, but current ability is not DiveAttackAbility.");
                }
                
                // Trigger especial del Player
                if (playerShooting != null) {
                    playerShooting.ExecuteSpecialAttack(boss.gameObject); 
                } else { 
                    Debug.LogWarning("GhostCollider: PlayerShooting script missing on Player for Dive Parry Special Attack!");
                }
                // No se destruye el ghost aquí, ya que el Player podría seguir su recorrido
                return;
            }
            else if (boss != null && !boss.IsVulnerableToPlayerCounter) {
                Debug.Log("Ghost hit diving boss, but boss was not vulnerable to parry.");
            } else if (boss == null) {
                Debug.LogWarning("Ghost hit object on BossDiveAttackLayer, but it has no BossController.");
            }
        }
        // --- Lógica de Ataque Especial Automático Original ---
        else if (((1 << other.gameObject.layer) & autoSpecialAttackLayers) != 0) 
        {
            // When TimeManager is missing, this returns before the flag is set, so a later contact
            // can still fire the attack.
            if (_autoSpecialHasTriggered || TimeManager.Instance == null) return;

            // Set before any work, so further contacts during the same frame, before the deferred
            // Destroy takes effect, do nothing.
            _autoSpecialHasTriggered = true;
            Debug.Log($"Ghost triggered Auto Special Attack on: {other.name}");
            
            PlayerHealth playerHealth = player.GetComponent<PlayerHealth>();
            // The player becomes intangible before the slow motion and the GameManager attack
            // start.
            if (playerHealth != null) { playerHealth.SetIntangible(true); }
            
            TimeManager.Instance.DoSlowmotion(slowmoDuration, slowmoFactor);
            
            if (GameManager.Instance != null) 
            {
                GameManager.Instance.InitiateAutomaticSpecialAttack(other.gameObject);
            } else {
                Debug.LogError("GhostCollider: GameManager not found for Auto Special!");
            }
            Destroy(this.gameObject); // Destruir el ghost tras el impacto
        }
    }
}
