/*
 * Drives two wing particle trails from the player's movement speed. Awake finds PlayerStats and
 * Rigidbody2D, disabling this component if either is missing. It then caches each trail's emission
 * and main modules, takes movementSpeed as the top speed and configures both systems with emission
 * off. Each frame Update reads the speed from PlayerMovement. UpdateTrails switches emission only
 * when the speed crosses the threshold, and while it is on it scales rate, lifetime and size by
 * the ratio of speed to top speed. SetTrailReferences swaps systems and re-runs caching and setup.
 */
using UnityEngine;

public class WingTrailController : MonoBehaviour
{
    [Header("Wing Trail References")]
    [Tooltip("Particle System para el trail del ala izquierda")]
    [SerializeField] private ParticleSystem leftWingTrail;
    [Tooltip("Particle System para el trail del ala derecha")]
    [SerializeField] private ParticleSystem rightWingTrail;

    [Header("Trail Parameters")]
    [Tooltip("Emisión base cuando el jugador está parado")]
    [SerializeField] private float baseEmissionRate = 10f;
    [Tooltip("Emisión máxima cuando el jugador se mueve a máxima velocidad")]
    [SerializeField] private float maxEmissionRate = 50f;
    [Tooltip("Lifetime base de las partículas")]
    [SerializeField] private float baseLifetime = 0.3f;
    [Tooltip("Lifetime máximo cuando el jugador se mueve rápido")]
    [SerializeField] private float maxLifetime = 0.8f;
    [Tooltip("Velocidad mínima del jugador para activar los trails")]
    [SerializeField] private float minSpeedThreshold = 0.1f;

    [Header("Visual Settings")]
    [Tooltip("Color base de los trails")]
    [SerializeField] private Color trailColor = Color.white;
    [Tooltip("Tamaño base de las partículas")]
    [SerializeField] private float baseParticleSize = 0.1f;
    [Tooltip("Multiplier del tamaño cuando el jugador se mueve rápido")]
    [SerializeField] private float speedSizeMultiplier = 1.5f;

    [Header("Debug")]
    [Tooltip("Mostrar información de debug en la consola")]
    [SerializeField] private bool enableDebug = false;

    private PlayerStats playerStats;
    private Rigidbody2D playerRigidbody;
    /// <summary>
    /// Unity's module structs act as handles onto their particle system, so writing to these cached
    /// copies changes the live systems.
    /// </summary>
    private ParticleSystem.EmissionModule leftEmission;
    private ParticleSystem.EmissionModule rightEmission;
    private ParticleSystem.MainModule leftMain;
    private ParticleSystem.MainModule rightMain;
    private float currentSpeed;
    /// <summary>
    /// This is read once in Awake, so later changes to PlayerStats.movementSpeed do not change the
    /// speed ratio.
    /// </summary>
    private float maxPlayerSpeed;
    /// <summary>
    /// This mirrors whether emission is on, so UpdateTrails can flip emission only on a change
    /// instead of every frame.
    /// </summary>
    private bool trailsActive = false;

    void Awake()
    {
        // Obtener referencias
        playerStats = GetComponent<PlayerStats>();
        playerRigidbody = GetComponent<Rigidbody2D>();

        if (playerStats == null)
        {
            Debug.LogError("WingTrailController no puede encontrar PlayerStats en el mismo GameObject!");
            // Disabling the component stops Update. The return skips setup, leaving both trails as
            // they were authored.
            enabled = false;
            return;
        }

        if (playerRigidbody == null)
        {
            Debug.LogError("WingTrailController no puede encontrar Rigidbody2D en el mismo GameObject!");
            enabled = false;
            return;
        }

        CacheParticleModules();
        // The player's configured speed is the value that maps to full emission, lifetime and
        // size.
        maxPlayerSpeed = playerStats.movementSpeed;
        InitializeTrails();
    }

    void Update()
    {
        // Calcular velocidad actual
        currentSpeed = GetComponent<PlayerMovement>().CurrentVelocity.magnitude;

        UpdateTrails();

        if (enableDebug)
        {
            DebugTrailInfo();
        }
    }

    void CacheParticleModules()
    {
        if (leftWingTrail != null)
        {
            leftEmission = leftWingTrail.emission;
            leftMain = leftWingTrail.main;
        }

        if (rightWingTrail != null)
        {
            rightEmission = rightWingTrail.emission;
            rightMain = rightWingTrail.main;
        }
    }

    void InitializeTrails()
    {
        // The modules are passed by value, but because they are handles the writes in
        // SetupTrailSystem still reach each system.
        SetupTrailSystem(leftWingTrail, leftEmission, leftMain);
        SetupTrailSystem(rightWingTrail, rightEmission, rightMain);
    }

    void SetupTrailSystem(ParticleSystem trail, ParticleSystem.EmissionModule emission, ParticleSystem.MainModule main)
    {
        // Called for both wings, and a wing left unassigned is simply skipped, as UpdateTrails
        // skips it.
        if (trail == null) return;

        // Configurar propiedades base
        main.startColor = trailColor;
        main.startSize = baseParticleSize;
        // These base values hold until UpdateTrails first runs while the player is moving.
        main.startLifetime = baseLifetime;
        emission.rateOverTime = baseEmissionRate;
        
        // Inicialmente desactivado
        emission.enabled = false;

        // Configurar para movimiento direccional
        var shape = trail.shape;
        shape.enabled = true;
        shape.shapeType = ParticleSystemShapeType.Cone;
        // The cone has a 15-degree spread and is rotated -90 degrees about X.
        shape.angle = 15f;
        shape.rotation = new Vector3(-90f, 0f, 0f); // Apuntar hacia atrás

        // Agregar velocidad hacia atrás para que las partículas se muevan en dirección opuesta
        var velocityOverLifetime = trail.velocityOverLifetime;
        velocityOverLifetime.enabled = true;
        velocityOverLifetime.space = ParticleSystemSimulationSpace.Local;
        // The Y speed is the constant -3 scaled by a curve that falls from 1 to 0.2 over the
        // particle's life. In local space each particle starts at -3 and ends at -0.6.
        velocityOverLifetime.y = new ParticleSystem.MinMaxCurve(-3f, new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0.2f)));
        // X and Z take the same curve mode with no speed, since Unity applies no velocity when the
        // three axes' modes differ.
        velocityOverLifetime.x = new ParticleSystem.MinMaxCurve(0f, new AnimationCurve(new Keyframe(0f, 0f)));
        velocityOverLifetime.z = new ParticleSystem.MinMaxCurve(0f, new AnimationCurve(new Keyframe(0f, 0f)));

        // Configurar fade out gradual
        var colorOverLifetime = trail.colorOverLifetime;
        colorOverLifetime.enabled = true;
        Gradient gradient = new Gradient();
        // The color stays white, so trailColor is kept, while alpha falls linearly from 1 at birth
        // to 0 at death.
        gradient.SetKeys(
            new GradientColorKey[] { 
                new GradientColorKey(Color.white, 0f), 
                new GradientColorKey(Color.white, 1f) 
            },
            new GradientAlphaKey[] { 
                new GradientAlphaKey(1f, 0f), 
                new GradientAlphaKey(0f, 1f) 
            }
        );
        colorOverLifetime.color = gradient;
    }

    void UpdateTrails()
    {
        // Determinar si los trails deben estar activos
        bool shouldBeActive = currentSpeed > minSpeedThreshold;

        // Solo hacer cambios si hay un cambio de estado
        if (shouldBeActive != trailsActive)
        {
            trailsActive = shouldBeActive;
            ToggleTrails(trailsActive);
        }

        // Si están activos, actualizar parámetros basados en velocidad
        if (trailsActive)
        {
            // With a top speed of 5 and a current speed of 2.5, the factor is 0.5. That gives a
            // rate of 30 (between 10 and 50), a lifetime of 0.55 and a size of 0.1 × 1.25 = 0.125.
            // Speeds above the top speed are clamped to a factor of 1.
            float speedFactor = Mathf.Clamp01(currentSpeed / maxPlayerSpeed);

            // Calcular valores dinámicos basados en la velocidad
            float currentEmissionRate = Mathf.Lerp(baseEmissionRate, maxEmissionRate, speedFactor);
            float currentLifetime = Mathf.Lerp(baseLifetime, maxLifetime, speedFactor);
            float currentSize = baseParticleSize * Mathf.Lerp(1f, speedSizeMultiplier, speedFactor);

            // Aplicar valores a ambos sistemas
            if (leftWingTrail != null) UpdateTrailValues(leftEmission, leftMain, currentEmissionRate, currentLifetime, currentSize);
            if (rightWingTrail != null) UpdateTrailValues(rightEmission, rightMain, currentEmissionRate, currentLifetime, currentSize);
        }
    }

    void UpdateTrailValues(ParticleSystem.EmissionModule emission, ParticleSystem.MainModule main,
                          float emissionRate, float lifetime, float size)
    {
        // This is called every frame while the trails are active, overwriting the base values set
        // at setup.
        emission.rateOverTime = emissionRate;
        main.startLifetime = lifetime;
        main.startSize = size;
    }

    void ToggleTrails(bool active)
    {
        // Solo cambiar el emission.enabled sin tocar Play() o Stop()
        // Esto evita que el sistema de partículas se resetee

        if (leftWingTrail != null)
        {
            // The module is fetched fresh here instead of using the cached one; both refer to the
            // same system.
            var emission = leftWingTrail.emission;
            emission.enabled = active;
        }

        if (rightWingTrail != null)
        {
            var emission = rightWingTrail.emission;
            emission.enabled = active;
        }
    }

    void DebugTrailInfo()
    {
        // The factor is recomputed only for the log line, which prints every frame while debug is
        // enabled.
        float speedFactor = Mathf.Clamp01(currentSpeed / maxPlayerSpeed);
        Debug.Log($"WingTrails - Speed: {currentSpeed:F2}, Factor: {speedFactor:F2}, Active: {trailsActive}");
    }

    // Método público para configurar referencias desde código si es necesario
    public void SetTrailReferences(ParticleSystem leftTrail, ParticleSystem rightTrail)
    {
        leftWingTrail = leftTrail;
        rightWingTrail = rightTrail;
        CacheParticleModules();
        // The new systems are reset to base values with emission off. trailsActive is left
        // unchanged.
        InitializeTrails();
    }

    // Método para forzar activación/desactivación (útil para debug o eventos especiales)
    public void ForceToggleTrails(bool active)
    {
        // The forced state lasts only until UpdateTrails next finds that the speed disagrees and
        // switches it back.
        trailsActive = active;
        ToggleTrails(active);
    }

    void OnValidate()
    {
        // Esto se ejecuta cuando cambias valores en el inspector
        if (maxEmissionRate < baseEmissionRate)
            maxEmissionRate = baseEmissionRate + 10f;

        if (maxLifetime < baseLifetime)
            maxLifetime = baseLifetime + 0.2f;
    }
}
