using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class BackgroundParticlesController : MonoBehaviour
{
    [SerializeField] private string playerTag = "Player";
    [SerializeField, Tooltip("How strongly the particles react to player movement (multiplier)")] private float velocityInfluence = 1f;
    [SerializeField, Tooltip("Maximum speed applied to particles based on player velocity")] private float maxParticleSpeedFromVelocity = 5f;

    private ParticleSystem ps;
    private ParticleSystem.VelocityOverLifetimeModule velocityModule;
    private PlayerMovement playerMovement;
    private bool loggedMissingComponent; // To avoid spamming Update checks

    // Store the base velocity set in the editor
    private ParticleSystem.MinMaxCurve baseVelocityX;
    private ParticleSystem.MinMaxCurve baseVelocityY;
    private ParticleSystem.MinMaxCurve baseVelocityZ;

    void OnEnable()
    {
        PlayerHealth.OnPlayerActuallyDestroyed += HandlePlayerDestroyed;
    }

    void OnDisable()
    {
        PlayerHealth.OnPlayerActuallyDestroyed -= HandlePlayerDestroyed;
    }

    void Start()
    {
        ps = GetComponent<ParticleSystem>();
        // Get the Velocity Over Lifetime module
        velocityModule = ps.velocityOverLifetime;
        
        // Store base velocity BEFORE enabling/modifying
        baseVelocityX = velocityModule.x;
        baseVelocityY = velocityModule.y;
        baseVelocityZ = velocityModule.z;
        
        // Curve and RandomBetweenTwoCurves bases report 0 here, so only Constant and TwoConstants
        // contribute a base drift.
        Debug.Log($"Background Particles Base Velocity saved: X={GetCurveValue(baseVelocityX)}, Y={GetCurveValue(baseVelocityY)}, Z={GetCurveValue(baseVelocityZ)}");

        // Find player using tag
        FindPlayer();

        // Ensure the module is enabled
        velocityModule.enabled = true;

        // Check if needed properties are set up correctly in editor
        if (velocityModule.x.mode != ParticleSystemCurveMode.Constant && velocityModule.x.mode != ParticleSystemCurveMode.Curve)
        {
             Debug.LogWarning("BackgroundParticlesController: VelocityOverLifetime X mode should be Constant or Curve for velocity influence.");
        }
         if (velocityModule.y.mode != ParticleSystemCurveMode.Constant && velocityModule.y.mode != ParticleSystemCurveMode.Curve)
        {
             Debug.LogWarning("BackgroundParticlesController: VelocityOverLifetime Y mode should be Constant or Curve for velocity influence.");
        }
    }

    void FindPlayer()
    {
         GameObject playerObject = GameObject.FindGameObjectWithTag(playerTag);
        if (playerObject != null)
        {
            Debug.Log($"Found GameObject tagged '{playerTag}': Name='{playerObject.name}', InstanceID={playerObject.GetInstanceID()}");
            playerMovement = playerObject.GetComponent<PlayerMovement>();
            if (playerMovement == null)
            {
                 Debug.LogError("BackgroundParticlesController: Found player object '" + playerObject.name + "' but it's missing PlayerMovement script!");
            }
            else
            {
                Debug.Log("Successfully found PlayerMovement component on '" + playerObject.name + "'");
            }
        }
        else
        {
            Debug.LogWarning("BackgroundParticlesController: Player with tag '" + playerTag + "' not found initially! Particles will not react until player is found.");
        }
    }

    void HandlePlayerDestroyed()
    {
        Debug.Log("Player destroyed event received by BackgroundParticlesController. Clearing player reference.");
        // Clearing the reference makes Update search by tag again each frame until a new player
        // appears.
        playerMovement = null;
        // Reset particle velocity to the base values when the player dies
        if (ps != null && velocityModule.enabled)
        {
            // Restores the editor curves so particles stop reacting to the last known player
            // velocity.
            velocityModule.x = baseVelocityX; 
            velocityModule.y = baseVelocityY; 
            velocityModule.z = baseVelocityZ; 
            Debug.Log("BackgroundParticlesController: Player destroyed. Resetting particle velocity to base.");
        }
    }

    // Helper to get the value from a MinMaxCurve (uses constant or average of min/max for random)
    float GetCurveValue(ParticleSystem.MinMaxCurve curve)
    {
        // TwoConstants collapses to its midpoint, e.g. min -2 and max 4 give 1.
        if (curve.mode == ParticleSystemCurveMode.Constant)
            return curve.constant;
        if (curve.mode == ParticleSystemCurveMode.TwoConstants)
            return (curve.constantMin + curve.constantMax) / 2f;
        // We'll treat Curve/RandomBetweenTwoCurves as 0 for the base calculation for simplicity,
        // as we are overriding with a Constant value anyway.
        return 0f; 
    }

    void Update()
    {
        // --- Player Check ---
        if (playerMovement == null)
        {
            // Tag lookup repeats every frame while no player is found, so a late-spawned player is
            // picked up without a reset.
            FindPlayer();
            if (playerMovement == null) 
            {
                return; // Still no player found, exit update
            }
        }
        // --- End Player Check ---

        // --- Last Valid ParticleSystem Check ---
        if (ps == null)
        {
             if (!loggedMissingComponent)
            {
                 Debug.LogError("BackgroundParticlesController: Missing ParticleSystem reference in Update!");
                 loggedMissingComponent = true; // Prevent spamming
            }
            return;
        }
        // Resetting lets the error log again if the reference is lost a second time.
        loggedMissingComponent = false; // Reset flag if component is found again
        // --- End Last Valid Check ---

        // 1. Calculate Influence Velocity
        Vector3 influenceVelocity = -playerMovement.CurrentVelocity * velocityInfluence;
        // Clamps the whole vector, not each axis, e.g. influence (-6, -8) with a max of 5 becomes
        // (-3, -4).
        influenceVelocity = Vector3.ClampMagnitude(influenceVelocity, maxParticleSpeedFromVelocity);

        // 2. Get Base Velocity Values (as floats)
        float baseX = GetCurveValue(baseVelocityX);
        float baseY = GetCurveValue(baseVelocityY);
        float baseZ = GetCurveValue(baseVelocityZ);

        // 3. Calculate Final Velocity Values (as floats)
        float finalX = baseX + influenceVelocity.x;
        float finalY = baseY + influenceVelocity.y;
        float finalZ = baseZ + influenceVelocity.z;

        // 4. Assign as CONSTANT values
        velocityModule.x = new ParticleSystem.MinMaxCurve(finalX);
        velocityModule.y = new ParticleSystem.MinMaxCurve(finalY);
        velocityModule.z = new ParticleSystem.MinMaxCurve(finalZ);
    }
} 
