using UnityEngine;
using System.Collections.Generic;

public class DroneController : MonoBehaviour
{
    [Header("Configuración Visual")]
    [Tooltip("El SpriteRenderer del drone para rotación visual.")]
    [SerializeField] private SpriteRenderer droneSprite;
    [Tooltip("Punto desde donde se disparan los proyectiles.")]
    [SerializeField] private Transform firePoint;
    
    [Header("Sistema de Láser")]
    [Tooltip("LineRenderer para el efecto visual del láser.")]
    [SerializeField] private LineRenderer laserLine;
    [Tooltip("Duración del láser activo en segundos.")]
    [SerializeField] private float laserDuration = 2f;
    [Tooltip("Daño por segundo del láser.")]
    [SerializeField] private float laserDamagePerSecond = 6f;
    
    private Vector2 individualFixedPosition; // Posición fija calculada individualmente
    
    [Header("Rango de Efectividad")]
    [Tooltip("Distancia máxima a la que el drone puede detectar y atacar enemigos.")]
    [SerializeField] private float effectiveRange = 8f;
    
    [Tooltip("Si es true, el drone rotará para mirar hacia su objetivo al disparar.")]
    [SerializeField] private bool rotateTowardsTarget = true;
    
    [Header("Efectos del Láser")]
    [Tooltip("Efecto visual al INICIAR el láser.")]
    [SerializeField] private GameObject laserStartEffect;
    [Tooltip("Efecto visual al TERMINAR el láser.")]
    [SerializeField] private GameObject laserEndEffect;
    [Tooltip("Efecto de muzzle flash al disparar (opcional).")]
    [SerializeField] private GameObject muzzleFlashEffect;
    
    [Header("Configuración del FirePoint")]
    [Tooltip("Offset local desde el centro del drone hasta donde sale el láser (en la dirección 'forward' del sprite).")]
    [SerializeField] private float firePointOffset = 0.5f;
    [Tooltip("Si es true, el firePoint se calcula dinámicamente basándose en la rotación del sprite.")]
    [SerializeField] private bool useDynamicFirePoint = true;
    [Tooltip("Dirección local del sprite que apunta hacia adelante (0=right, 1=up, 2=left, 3=down).")]
    [SerializeField] private int spriteForwardDirection = 1; // Por defecto 'up' (common for sprites)
    
    [Header("Alineación Precisa")]
    [Tooltip("Si es true, el sprite debe alinearse perfectamente con el objetivo antes de disparar.")]
    [SerializeField] private bool requirePerfectAlignment = true;
    [Tooltip("Tolerancia angular en grados para considerar que el sprite está alineado (menor = más preciso).")]
    [SerializeField] private float alignmentTolerance = 5f;
    [Tooltip("Velocidad de rotación para alinearse con el objetivo (grados por segundo).")]
    [SerializeField] private float alignmentRotationSpeed = 180f;
    
    [Header("Modo de Ataque Directo (Lock-On)")]
    [Tooltip("Si es true, el drone puede activar modo de ataque directo cuando se usa lock-on.")]
    [SerializeField] private bool enableDirectAttackMode = true;
    
    [Tooltip("Tiempo de cooldown entre ataques directos.")]
    [SerializeField] private float directAttackCooldown = 8f;
    
    [Tooltip("Velocidad de vuelo hacia el enemigo en modo de ataque directo.")]
    [SerializeField] private float directAttackSpeed = 12f;
    
    [Tooltip("Distancia mínima al enemigo antes de disparar en modo directo.")]
    [SerializeField] private float directAttackRange = 2f;
    
    [Tooltip("Tiempo máximo en modo de ataque directo antes de regresar automáticamente.")]
    [SerializeField] private float directAttackMaxDuration = 4f;
    
    [Header("Órbita Inteligente")]
    [Tooltip("Si es true, el radio orbital se ajusta dinámicamente según la posición del jugador.")]
    [SerializeField] private bool enableSmartOrbit = true;
    
    [Tooltip("Radio orbital mínimo cuando el jugador está cerca del borde.")]
    [SerializeField] private float minOrbitRadius = 1.5f;
    
    [Tooltip("Radio orbital máximo cuando el jugador está en el centro.")]
    [SerializeField] private float maxOrbitRadius = 3f;
    
    [Tooltip("Margen de la pantalla para calcular el radio dinámico (0.1 = 10% del borde).")]
    [SerializeField] private float screenMargin = 0.15f;
    
    [Tooltip("Si es true, clampea la posición del drone para mantenerlo en pantalla.")]
    [SerializeField] private bool clampToScreen = true;
    
    [Tooltip("Margen dentro de la pantalla para el clampeo del drone.")]
    [SerializeField] private float droneScreenMargin = 0.5f;
    
    [Header("Sincronización con Jugador")]
    [Tooltip("Si es true, el sprite del drone mira hacia donde mira el jugador mientras orbita.")]
    [SerializeField] private bool syncRotationWithPlayer = true;
    
    [Tooltip("Velocidad de rotación para sincronizarse con el jugador (grados por segundo).")]
    [SerializeField] private float playerSyncRotationSpeed = 360f;
    
    [Header("Modo de Posicionamiento")]
    [Tooltip("Si es true, el drone orbita alrededor del jugador. Si es false, mantiene una posición fija relativa.")]
    [SerializeField] private bool enableOrbitalMovement = true;
    
    [Tooltip("Posición relativa fija base (se modifica automáticamente según el índice del drone).")]
    [SerializeField] private Vector2 baseFixedRelativePosition = new Vector2(2f, 1f);
    
    [Tooltip("Velocidad de interpolación hacia la posición fija.")]
    [SerializeField] private float fixedPositionLerpSpeed = 5f;
    
    [Header("Audio")]
    [Tooltip("Sonidos de activación del láser.")]
    [SerializeField] private AudioClip[] laserStartSounds;
    [Tooltip("Sonidos mientras el láser está activo (loop).")]
    [SerializeField] private AudioClip[] laserLoopSounds;
    [Tooltip("Sonidos al finalizar el láser.")]
    [SerializeField] private AudioClip[] laserEndSounds;
    [Tooltip("Volumen de los sonidos del láser.")]
    [SerializeField, Range(0f, 1f)] private float laserSoundVolume = 0.7f;
    
    private Transform playerTransform;
    private PlayerStats playerStats;
    private Transform currentTarget;
    private float baseAngle; // Ángulo base asignado por el DroneManager
    private int droneIndex; // Índice de este drone
    public int DroneIndex => droneIndex;
    private float currentAngle; // Ángulo orbital actual
    private float lastFireTime;
    private float lastLaserActivationTime; // Timestamp de última activación de láser
    
    // Estados para el ataque del láser
    private bool hasValidTarget;
    private bool isLaserActive;
    private float laserStartTime;
    private Transform laserTarget;
    private Coroutine laserCoroutine;
    
    // Estados para el modo de ataque directo
    private enum DroneState
    {
        Orbital,
        DirectAttack,
        Returning
    }
    
    private DroneState currentState = DroneState.Orbital;
    private bool isInDirectAttackMode;
    private float directAttackStartTime;
    private float lastDirectAttackTime;
    private Vector3 originalOrbitalPosition;
    private Transform directAttackTarget;
    private PlayerMovement playerMovementRef;
    
    // Sistema de órbita inteligente
    private Camera mainCamera;
    private float currentDynamicRadius;
    private Vector2 screenBounds_Min;
    private Vector2 screenBounds_Max;
    
    // Estados para efectos visuales
    private GameObject activeLaserStartEffect;
    private GameObject activeLaserEndEffect;
    private AudioSource laserLoopAudioSource;
    
    // Configuración recibida
    private float orbitRadius;
    private float orbitSpeed;
    private float fireRate;
    private float damage;
    private float laserCooldown;
    private Color originalStartColor;
    private Color originalEndColor;
    
    public void Initialize(Transform player, float angle, int index)
    {
        SetPlayerReference(player);
        baseAngle = angle;
        currentAngle = angle;
        droneIndex = index;
        
        // Configurar posición fija individual
        CalculateIndividualFixedPosition(index);
        
        // Configurar orientación del sprite según la posición
        ConfigureSpriteOrientation(index);
        
        // Inicializar sistema de cámara
        InitializeCameraSystem();
        
        // Configurar componentes visuales
        if (firePoint == null)
        {
            // Falling back to the drone itself means firePoint is never null after initialisation.
            firePoint = transform; // Usar el centro si no hay firePoint específico
        }
        
        if (droneSprite == null)
        {
            droneSprite = GetComponent<SpriteRenderer>();
        }
        
        if (laserLine == null)
        {
            laserLine = GetComponent<LineRenderer>();
        }
        
        if (laserLine != null)
        {
            // The beam stays hidden until ActivateLaser enables it.
            laserLine.enabled = false; // Inicialmente apagado
            SetupLaserVisuals();
        }
        
        // Aplicar configuración inicial
        if (playerStats != null)
        {
            // Runs after the camera setup, so orbitRadius is still 0 when InitializeCameraSystem
            // reads it.
            UpdateConfiguration(playerStats);
        }
        
        Debug.Log($"<color=cyan>Drone {index + 1} inicializado en ángulo {angle}° | Posición fija: {individualFixedPosition} | Sprite flipped: {droneSprite?.flipX}</color>");
    }
    
    public void UpdateConfiguration(PlayerStats stats)
    {
        if (stats == null) return;
        
        // Actualizar configuración desde PlayerStats
        orbitRadius = stats.droneOrbitRadius;
        orbitSpeed = stats.droneOrbitSpeed;
        fireRate = stats.droneFireRate;
        damage = stats.droneDamage;
        laserCooldown = stats.droneLaserCooldown;
        
        // Actualizar configuración del láser basada en el daño
        laserDamagePerSecond = damage * 3f; // El láser hace más daño pero dura menos
        laserDuration = 2f; // Duración fija de 2 segundos
        
        // Aplicar multiplicadores por nivel
        ApplyLevelEnhancements(stats.droneLevel);
    }
    
    private void ApplyLevelEnhancements(int level)
    {
        // Multiplicadores por nivel (escalables)
        switch (level)
        {
            case 1:
                break; // Configuración base (sin cambios)
            case 2:
                // Mejoras del nivel 2
                damage *= 1.5f;
                laserDamagePerSecond *= 1.5f;
                fireRate *= 0.8f; // Más rápido
                laserDuration *= 1.2f;
                break;
            case 3:
                // Mejoras del nivel 3  
                damage *= 1.25f;
                laserDamagePerSecond *= 1.25f;
                fireRate *= 0.9f; // Más rápido
                laserDuration *= 1.1f;
                break;
            default:
                // Niveles más altos (escalado dinámico)
                float multiplier = 1f + ((level - 3) * 0.2f);
                damage *= multiplier;
                laserDamagePerSecond *= multiplier;
                fireRate *= Mathf.Max(0.5f, 1f - ((level - 3) * 0.1f));
                laserDuration *= 1f + ((level - 3) * 0.1f);
                break;
        }
    }
    
    void Update()
    {
        // Nothing runs until a player transform is set through Initialize or SetPlayerReference.
        if (playerTransform == null) return;
        
        // Actualizar estado y comportamiento según el estado actual
        UpdateStateTransitions();
        
        switch (currentState)
        {
            case DroneState.Orbital:
                UpdateOrbitalBehavior();
                break;
            case DroneState.DirectAttack:
                UpdateDirectAttackBehavior();
                break;
            case DroneState.Returning:
                UpdateReturningBehavior();
                break;
        }
        
        UpdateVisualRotation();
    }
    
    /// <summary>
    /// Actualiza las transiciones entre estados
    /// </summary>
    private void UpdateStateTransitions()
    {
        if (currentState == DroneState.Orbital)
        {
            // Verificar si debe activar ataque directo
            if (CanActivateDirectAttackMode())
            {
                ActivateDirectAttackMode();
            }
        }
        else if (currentState == DroneState.DirectAttack)
        {
            // Verificar si debe regresar a órbita
            if (ShouldExitDirectAttackMode())
            {
                StartReturningToOrbit();
            }
        }
        else if (currentState == DroneState.Returning)
        {
            // Verificar si ha llegado a la posición orbital
            if (HasReturnedToOrbit())
            {
                currentState = DroneState.Orbital;
            }
        }
    }
    
    /// <summary>
    /// Comportamiento normal de órbita y ataque
    /// </summary>
    private void UpdateOrbitalBehavior()
    {
        UpdateOrbitalMovement();
        UpdateTargeting();
        UpdateFiring();
    }
    
    /// <summary>
    /// Comportamiento durante ataque directo
    /// </summary>
    private void UpdateDirectAttackBehavior()
    {
        // A destroyed target ends the charge at once.
        if (directAttackTarget == null)
        {
            StartReturningToOrbit();
            return;
        }
        
        // Moverse directamente hacia el enemigo
        Vector3 directionToTarget = (directAttackTarget.position - transform.position).normalized;
        // No screen clamp applies while charging, and the drone keeps closing in even after it is
        // inside directAttackRange.
        transform.position += directionToTarget * directAttackSpeed * Time.deltaTime;
        
        // Actualizar objetivo para disparar
        float distanceToTarget = Vector3.Distance(transform.position, directAttackTarget.position);
        // Inside this range the lock-on enemy replaces normal targeting, since UpdateTargeting
        // does not run in this state.
        if (distanceToTarget <= directAttackRange)
        {
            currentTarget = directAttackTarget;
            hasValidTarget = true;
            UpdateFiring(); // Seguir disparando mientras ataca
        }
    }
    
    /// <summary>
    /// Comportamiento al regresar a órbita
    /// </summary>
    private void UpdateReturningBehavior()
    {
        Vector3 targetPosition;
        
        if (enableOrbitalMovement)
        {
            // Calcular posición orbital actual
            UpdateDynamicOrbitRadius();
            // The same angle as the orbital state, so the drone returns to the point where its
            // orbit goes on.
            currentAngle = baseAngle + Time.time * orbitSpeed;
            
            while (currentAngle >= 360f) currentAngle -= 360f;
            while (currentAngle < 0f) currentAngle += 360f;
            
            targetPosition = GetCurrentOrbitalPosition();
        }
        else
        {
            targetPosition = GetFixedRelativePosition();
        }
        
        // Moverse suavemente hacia la posición objetivo
        Vector3 directionToTarget = (targetPosition - transform.position).normalized;
        // The return speed is 0.8 times the charge speed, 9.6 units per second by default.
        Vector3 newPosition = transform.position + directionToTarget * (directAttackSpeed * 0.8f) * Time.deltaTime;
        
        // Aplicar clampeo si está habilitado
        transform.position = clampToScreen ? ClampPositionToScreen(newPosition) : newPosition;
    }
    
    private void UpdateOrbitalMovement()
    {
        Vector3 targetPosition;
        
        if (enableOrbitalMovement)
        {
            // Movimiento orbital original con sistema inteligente
            UpdateDynamicOrbitRadius();
            // The angle is derived from absolute time rather than accumulated. Drones with the
            // same orbitSpeed keep their baseAngle spacing, and orbitSpeed is in degrees per
            // second. Example: baseAngle 120, speed 30, Time.time 10 gives 420, wrapped to 60.
            currentAngle = baseAngle + Time.time * orbitSpeed;
            
            while (currentAngle >= 360f) currentAngle -= 360f;
            while (currentAngle < 0f) currentAngle += 360f;
            
            targetPosition = GetCurrentOrbitalPosition();
        }
        else
        {
            // Posición fija relativa al jugador - LITERALMENTE rigida, sin cálculos dinámicos
            targetPosition = GetFixedRelativePosition();
        }
        
        // Aplicar clampeo a la pantalla si está habilitado
        Vector3 finalPosition = clampToScreen ? ClampPositionToScreen(targetPosition) : targetPosition;
        
        if (enableOrbitalMovement)
        {
            // Movimiento orbital: actualizar posición directamente
            transform.position = finalPosition;
        }
        else
        {
            // Posición fija: mantener drone en posición relativa usando lerp
            transform.position = Vector3.Lerp(transform.position, finalPosition, fixedPositionLerpSpeed * Time.deltaTime);
        }
    }
    
    private Vector3 GetCurrentOrbitalPosition()
    {
        if (playerTransform == null) return transform.position;
        
        // Calcular posición orbital actual usando radio dinámico si está habilitado
        float angleInRadians = currentAngle * Mathf.Deg2Rad;
        float radius = enableSmartOrbit ? currentDynamicRadius : orbitRadius;
        Vector3 orbitOffset = new Vector3(
            Mathf.Cos(angleInRadians) * radius,
            Mathf.Sin(angleInRadians) * radius,
            0f
        );
        
        return playerTransform.position + orbitOffset;
    }
    
    /// <summary>
    /// Calcula la posición fija individual del drone según su índice
    /// </summary>
    private void CalculateIndividualFixedPosition(int index)
    {
        // Definir posiciones específicas para cada drone basándose en la posición base
        switch (index)
        {
            case 0: // Primer drone usa la posición base configurada
                individualFixedPosition = baseFixedRelativePosition;
                break;
            
            case 1: // Segundo drone va hacia la izquierda
                individualFixedPosition = new Vector2(-baseFixedRelativePosition.x, baseFixedRelativePosition.y);
                break;
            
            case 2: // Tercer drone va hacia abajo
                // Abs keeps this drone below the player whatever the sign of the base y.
                individualFixedPosition = new Vector2(0f, -Mathf.Abs(baseFixedRelativePosition.y));
                break;
            
            default: // Drones adicionales siguen un patrón circular equidistante
                // Index 3 lands at 180°, 4 at 240° and 5 at 300°. Index 6 wraps back to 0°, so
                // from there positions repeat every six drones. With the default base (2, 1) the
                // radius is about 2.236, so index 3 sits at (-2.236, 0).
                float angle = index * 60f; // 60 grados de separación entre drones
                float radius = baseFixedRelativePosition.magnitude;
                float angleRad = angle * Mathf.Deg2Rad;
                individualFixedPosition = new Vector2(
                    Mathf.Cos(angleRad) * radius,
                    Mathf.Sin(angleRad) * radius
                );
                break;
        }
        
        // Debug para verificar posiciones
        Debug.Log($"<color=yellow>Drone {index + 1}: Posición fija calculada = {individualFixedPosition}</color>");
    }
    
    /// <summary>
    /// Configura la orientación del sprite según la posición del drone (frente a cola)
    /// </summary>
    private void ConfigureSpriteOrientation(int index)
    {
        if (droneSprite == null)
        {
            droneSprite = GetComponent<SpriteRenderer>();
        }
        
        if (droneSprite == null)
        {
            Debug.LogWarning($"Drone {index + 1}: No se encontró SpriteRenderer para configurar orientación");
            return;
        }
        
        // Configurar orientación según la posición del drone
        switch (index)
        {
            case 0: // Primer drone (posición derecha) - orientación normal (frente)
                droneSprite.flipX = false;
                Debug.Log($"<color=cyan>Drone {index + 1}: Sprite orientación normal</color>");
                break;
                
            case 1: // Segundo drone (posición izquierda) - flipped horizontalmente (enfrente)
                droneSprite.flipX = true;
                Debug.Log($"<color=magenta>Drone {index + 1}: Sprite flipped horizontalmente</color>");
                break;
                
            case 2: // Tercer drone (posición abajo) - orientación normal (retaguardia)
                droneSprite.flipX = false;
                Debug.Log($"<color=cyan>Drone {index + 1}: Sprite orientación normal (retaguardia)</color>");
                break;
                
            default: // Drones adicionales - determinar por posición
                // Drones placed left of the player are mirrored, so their sprite orientation
                // follows the fixed position computed for the same index.
                bool shouldFlip = individualFixedPosition.x < 0; // Izquierda = flipped
                droneSprite.flipX = shouldFlip;
                Debug.Log($"<color=orange>Drone {index + 1}: Sprite {(shouldFlip ? "flipped" : "normal")} (posición automática)</color>");
                break;
        }
    }
    
    /// <summary>
    /// Calcula la posición fija relativa al jugador
    /// </summary>
    private Vector3 GetFixedRelativePosition()
    {
        if (playerTransform == null) return transform.position;
        
        // El drone debe alejarse perpendicular al sprite del personaje (posición individual)
        Vector3 relativePosition = new Vector3(individualFixedPosition.x, individualFixedPosition.y, 0f);
        
        // NO aplicar clampeo aquí - se hace en el lugar de llamada para más flexibilidad
        return playerTransform.position + relativePosition;
    }
    
    // === SISTEMA DE ÓRBITA INTELIGENTE ===
    
    /// <summary>
    /// Inicializa el sistema de cámara para órbita inteligente
    /// </summary>
    private void InitializeCameraSystem()
    {
        mainCamera = Camera.main;
        if (mainCamera == null)
        {
            Debug.LogWarning("DroneController: No se encontró la cámara principal. El sistema de órbita inteligente se desactivará.");
            // Without a main camera, both features that need viewport data are switched off for
            // the life of this drone.
            enableSmartOrbit = false;
            clampToScreen = false;
            return;
        }
        
        // Inicializar radio dinámico
        currentDynamicRadius = enableSmartOrbit ? maxOrbitRadius : orbitRadius;
        
        // Calcular límites iniciales de pantalla
        if (playerTransform != null)
        {
            UpdateScreenBounds();
        }
    }
    
    /// <summary>
    /// Actualiza los límites de la pantalla en coordenadas mundo
    /// </summary>
    private void UpdateScreenBounds()
    {
        if (mainCamera == null) return;
        
        // Obtener los límites de la cámara en coordenadas mundo
        screenBounds_Min = mainCamera.ViewportToWorldPoint(new Vector3(0, 0, mainCamera.nearClipPlane));
        screenBounds_Max = mainCamera.ViewportToWorldPoint(new Vector3(1, 1, mainCamera.nearClipPlane));
    }
    
    /// <summary>
    /// Calcula el radio orbital dinámico basado en la posición del jugador en pantalla
    /// </summary>
    private void UpdateDynamicOrbitRadius()
    {
        if (!enableSmartOrbit || mainCamera == null || playerTransform == null)
        {
            currentDynamicRadius = orbitRadius;
            return;
        }
        
        UpdateScreenBounds();
        
        // Convertir la posición del jugador a coordenadas de viewport (0-1)
        Vector3 playerViewportPos = mainCamera.WorldToViewportPoint(playerTransform.position);
        
        // Calcular distancia mínima a los bordes de pantalla
        float distanceToLeftEdge = playerViewportPos.x;
        float distanceToRightEdge = 1f - playerViewportPos.x;
        float distanceToBottomEdge = playerViewportPos.y;
        float distanceToTopEdge = 1f - playerViewportPos.y;
        
        // Encontrar la distancia mínima a cualquier borde
        float minDistanceToEdge = Mathf.Min(distanceToLeftEdge, distanceToRightEdge, 
                                           distanceToBottomEdge, distanceToTopEdge);
        
        // Normalizar la distancia (0-1) donde 0 = en el borde, 1 = en el centro
        float normalizedDistance = Mathf.Clamp01(minDistanceToEdge / (0.5f - screenMargin));
        
        // Calcular radio dinámico: más cerca del borde = radio más pequeño
        float targetDynamicRadius = Mathf.Lerp(minOrbitRadius, maxOrbitRadius, normalizedDistance);
        
        // Aplicar suavizado para transiciones fluidas
        currentDynamicRadius = Mathf.Lerp(currentDynamicRadius, targetDynamicRadius, Time.deltaTime * 5f);
    }
    
    /// <summary>
    /// Clampea una posición para mantenerla dentro de los límites de la pantalla
    /// </summary>
    private Vector3 ClampPositionToScreen(Vector3 position)
    {
        if (mainCamera == null || playerTransform == null) return position;
        
        UpdateScreenBounds();
        
        // Aplicar margen interno
        float clampedX = Mathf.Clamp(position.x, screenBounds_Min.x + droneScreenMargin, 
                                                 screenBounds_Max.x - droneScreenMargin);
        float clampedY = Mathf.Clamp(position.y, screenBounds_Min.y + droneScreenMargin, 
                                                 screenBounds_Max.y - droneScreenMargin);
        
        return new Vector3(clampedX, clampedY, position.z);
    }
    
    /// <summary>
    /// Actualiza la referencia del jugador y sus componentes
    /// </summary>
    public void SetPlayerReference(Transform player)
    {
        playerTransform = player;
        if (playerTransform != null)
        {
            playerStats = playerTransform.GetComponent<PlayerStats>();
            playerMovementRef = playerTransform.GetComponent<PlayerMovement>();
        }
        else
        {
            playerStats = null;
            playerMovementRef = null;
        }
    }
    
    private void UpdateTargeting()
    {
        hasValidTarget = false;
        currentTarget = null;
        
        // Targeting depends on the spawner singleton. Without it the drone never gets a target.
        if (EnemySpawner.Instance != null && EnemySpawner.Instance.ActiveEnemies.Count > 0)
        {
            // Encontrar el enemigo más cercano que esté visible en pantalla
            Transform closestEnemy = FindClosestVisibleEnemy();
            if (closestEnemy != null)
            {
                currentTarget = closestEnemy;
                hasValidTarget = true;
            }
        }
    }
    
    /// <summary>
    /// Encuentra el enemigo más cercano dentro del rango efectivo que esté visible en pantalla
    /// </summary>
    /// <returns>Transform del enemigo más cercano o null si no hay enemigos visibles</returns>
    private Transform FindClosestVisibleEnemy()
    {
        Transform closestEnemy = null;
        float closestDistance = float.MaxValue;
        
        foreach (var enemy in EnemySpawner.Instance.ActiveEnemies)
        {
            if (enemy == null) continue;
            
            // Calcular distancia desde la posición actual del drone
            float distance = Vector3.Distance(transform.position, enemy.transform.position);
            
            // Solo considerar enemigos dentro del rango efectivo
            if (distance <= effectiveRange)
            {
                // Convertir posición enemigo a viewport para verificación precisa
                Vector3 enemyViewport = Camera.main.WorldToViewportPoint(enemy.transform.position);
                
                // Verificar que esté dentro de la pantalla (0-1 en viewport)
                bool isVisible = enemyViewport.x >= 0f && enemyViewport.x <= 1f &&
                               enemyViewport.y >= 0f && enemyViewport.y <= 1f &&
                               enemyViewport.z > 0f; // z > 0 significa que está delante de la cámara
                
                if (isVisible && distance < closestDistance)
                {
                    closestDistance = distance;
                    closestEnemy = enemy.transform;
                }
            }
        }
        
        return closestEnemy;
    }
    
    private void UpdateFiring()
    {
        // Si no hay objetivo válido, desactivar láser
        if (!hasValidTarget || currentTarget == null)
        {
            if (isLaserActive)
            {
                DeactivateLaser();
            }
            return;
        }
        
        // Actualizar visuales del láser si está activo (sin rotación)
        if (isLaserActive)
        {
            UpdateLaserVisuals();
            return;
        }
        
        // Verificar cooldown del láser
        if (Time.time - lastLaserActivationTime < laserCooldown)
        {
            return; // Todavía en cooldown
        }
        
        // Verificar alineación precisa antes de activar láser
        if (requirePerfectAlignment && !IsPerfectlyAligned())
        {
            return; // No está perfectamente alineado - NO disparar
        }
        
        // Si llegamos aquí y requirePerfectAlignment está activo, significa que SÍ está alineado
        if (requirePerfectAlignment)
        {
            Debug.Log($"<color=green>Drone {droneIndex + 1}: ¡Alineación perfecta lograda! Disparando láser.</color>");
        }
        
        // Activar láser continuo
        ActivateLaser();
        lastLaserActivationTime = Time.time;
    }
    
    private void SetupLaserVisuals()
    {
        if (laserLine == null) return;
        
        // Configurar LineRenderer con dos puntos
        laserLine.positionCount = 2;
        
        // Asegurar que tenga un material por defecto si no tiene uno
        if (laserLine.material == null)
        {
            laserLine.material = new Material(Shader.Find("Sprites/Default"));
        }
        
        // Configurar colores por defecto si no están configurados
        if (laserLine.startColor.a == 0f && laserLine.endColor.a == 0f)
        {
            laserLine.startColor = Color.red;
            laserLine.endColor = Color.red;
        }
        
        // Guardar colores originales
        originalStartColor = laserLine.startColor;
        originalEndColor = laserLine.endColor;
        
        // Configurar ancho para efecto láser visible
        if (laserLine.startWidth == 0f) laserLine.startWidth = 0.1f;
        if (laserLine.endWidth == 0f) laserLine.endWidth = 0.05f;
        
        // Configurar sorting para que se vea sobre el drone
        if (laserLine.sortingOrder == 0)
        {
            laserLine.sortingOrder = 10;
        }
    }
    
    private void ActivateLaser()
    {
        if (firePoint == null || currentTarget == null) return;
        
        isLaserActive = true;
        laserStartTime = Time.time;
        laserTarget = currentTarget;
        
        // Mostrar láser inmediatamente
        if (laserLine != null)
        {
            laserLine.enabled = true;
            UpdateLaserVisuals();
        }
        
        // Reproducir efectos y sonidos iniciales
        PlayLaserStartEffects();
        
        // Crear efecto continuo en el punto de impacto
        CreateContinuousLaserEndEffect();
        
        // Iniciar daño continuo a lo largo del láser
        if (laserCoroutine != null)
        {
            StopCoroutine(laserCoroutine);
        }
        laserCoroutine = StartCoroutine(LaserDamageCoroutine());
        
        Debug.Log($"<color=lime>Drone {droneIndex + 1} activó láser hacia {currentTarget.name}</color>");
    }
    
    /// <summary>
    /// Calcula la posición del firePoint dinámicamente según la rotación del sprite
    /// </summary>
    private Vector3 GetDynamicFirePointPosition()
    {
        
        if (!useDynamicFirePoint || droneSprite == null)
        {
            // Usar firePoint fijo como fallback
            return firePoint != null ? firePoint.position : transform.position;
        }
        
        // Obtener la dirección 'forward' del sprite
        Vector3 spriteForward = GetSpriteForwardDirection();
        
        // Calcular posición: centro del drone + offset en dirección forward
        return transform.position + spriteForward * firePointOffset;
    }
    
    /// <summary>
    /// Obtiene la dirección 'forward' del sprite basándose en su orientación
    /// </summary>
    private Vector3 GetSpriteForwardDirection()
    {
        if (droneSprite == null)
        {
            return Vector3.up; // Fallback
        }
        
        Vector3 localForward;
        
        // Determinar dirección local según configuración
        switch (spriteForwardDirection)
        {
            case 0: localForward = Vector3.right; break;
            case 1: localForward = Vector3.up; break;
            case 2: localForward = Vector3.left; break;
            case 3: localForward = Vector3.down; break;
            default: localForward = Vector3.up; break;
        }
        
        // Transformar la dirección local a espacio mundial usando la rotación del sprite
        return droneSprite.transform.TransformDirection(localForward);
    }
    
    
    /// <summary>
    /// Verifica si el sprite está perfectamente alineado con el objetivo
    /// </summary>
    private bool IsPerfectlyAligned()
    {
        if (!hasValidTarget || currentTarget == null || droneSprite == null)
            return false;
            
        // Obtener la dirección forward real del sprite
        Vector3 spriteForward = GetSpriteForwardDirection();
        
        // Calcular la dirección hacia el objetivo desde el centro del drone (no desde firePoint)
        Vector3 directionToTarget = (currentTarget.position - transform.position).normalized;
        
        // Calcular el ángulo usando la dirección forward real del sprite
        float angleToTarget = Vector3.Angle(spriteForward, directionToTarget);
        
        return angleToTarget <= alignmentTolerance;
    }
    
    /// <summary>
    /// Obtiene la rotación perfecta para alinear el sprite con el objetivo
    /// </summary>
    private Quaternion GetPerfectAlignmentRotation()
    {
        if (!hasValidTarget || currentTarget == null)
            return droneSprite != null ? droneSprite.transform.rotation : transform.rotation;
            
        // Calcular hacia dónde debe mirar el sprite
        Vector3 directionToTarget = (currentTarget.position - transform.position).normalized;
        // Atan2 gives the world angle of the target with right as 0°. The switch subtracts the
        // sprite's own forward offset. Example: a target straight above with forward = up gives 90
        // - 90 = 0°.
        float targetAngle = Mathf.Atan2(directionToTarget.y, directionToTarget.x) * Mathf.Rad2Deg;
        
        // Ajustar según la dirección forward configurada
        switch (spriteForwardDirection)
        {
            case 1: // up
                targetAngle -= 90f; // Compensar que up = 0 grados normalmente
                break;
            case 2: // left
                targetAngle -= 180f;
                break;
            case 3: // down
                targetAngle += 90f;
                break;
            case 0: // right - no ajuste necesario
            default:
                break;
        }
        
        return Quaternion.AngleAxis(targetAngle, Vector3.forward);
    }
    
    // === MÉTODOS PARA ATAQUE DIRECTO ===
    
    /// <summary>
    /// Verifica si se puede activar el modo de ataque directo
    /// </summary>
    private bool CanActivateDirectAttackMode()
    {
        if (!enableDirectAttackMode) return false;
        if (playerMovementRef == null) return false;
        if (!playerMovementRef.IsLockOnActive) return false;
        if (playerMovementRef.LockedOnEnemy == null) return false;
        // lastDirectAttackTime starts at 0, so no charge can begin in the first
        // directAttackCooldown seconds of play (8 s by default). The cooldown runs from the start
        // of a charge, not from its end.
        if (Time.time - lastDirectAttackTime < directAttackCooldown) return false;
        
        Transform target = playerMovementRef.LockedOnEnemy;
        // The range is measured from the drone, not the player. A lock-on farther than
        // effectiveRange from the drone never triggers a charge.
        float distance = Vector3.Distance(transform.position, target.position);
        if (distance > effectiveRange) return false;
        
        return true;
    }
    
    /// <summary>
    /// Verifica si debe salir del modo de ataque directo (lock-on perdido, objetivo cambiado o timeout)
    /// </summary>
    private bool ShouldExitDirectAttackMode()
    {
        if (playerMovementRef == null || !playerMovementRef.IsLockOnActive) return true;
        if (directAttackTarget == null) return true;
        // Switching the lock-on to another enemy ends the charge instead of redirecting it. A new
        // charge then waits for the cooldown.
        if (playerMovementRef.LockedOnEnemy != directAttackTarget) return true;
        if (Time.time - directAttackStartTime > directAttackMaxDuration) return true;
        
        return false;
    }
    
    /// <summary>
    /// Verifica si el drone ha regresado a su posición orbital
    /// </summary>
    private bool HasReturnedToOrbit()
    {
        Vector3 targetPos = enableOrbitalMovement ? GetCurrentOrbitalPosition() : GetFixedRelativePosition();
        // With the default return speed of 9.6 units per second, a frame step stays well under
        // this 0.5 tolerance at normal frame rates.
        return Vector3.Distance(transform.position, targetPos) < 0.5f;
    }
    
    /// <summary>
    /// Activa el modo de ataque directo
    /// </summary>
    private void ActivateDirectAttackMode()
    {
        if (playerMovementRef == null) return;
        
        // lastDirectAttackTime is stamped here, at the start of the charge, which starts the
        // cooldown.
        currentState = DroneState.DirectAttack;
        directAttackTarget = playerMovementRef.LockedOnEnemy;
        directAttackStartTime = Time.time;
        lastDirectAttackTime = Time.time;
        
        // Detener láser actual si hay uno activo
        if (isLaserActive)
        {
            DeactivateLaser();
        }
        
        Debug.Log($"<color=yellow>Drone {droneIndex + 1}: ¡Modo de Ataque Directo activado hacia {directAttackTarget.name}!</color>");
    }
    
    /// <summary>
    /// Inicia el proceso de regreso a la órbita normal
    /// </summary>
    private void StartReturningToOrbit()
    {
        currentState = DroneState.Returning;
        // Clearing the target keeps UpdateDirectAttackBehavior from acting on it again.
        directAttackTarget = null;
        
        // Desactivar disparo durante el regreso
        if (isLaserActive)
        {
            DeactivateLaser();
        }
        
        Debug.Log($"<color=cyan>Drone {droneIndex + 1}: Regresando a órbita...</color>");
    }
    
    private void UpdateLaserVisuals()
    {
        if (laserLine == null || laserTarget == null) return;
        
        // Usar posición dinámica del firePoint (más preciso)
        Vector3 dynamicFirePointPosition = GetDynamicFirePointPosition();
        
        // Actualizar posiciones del láser
        laserLine.SetPosition(0, dynamicFirePointPosition);
        laserLine.SetPosition(1, laserTarget.position);
        
        // Efecto de parpadeo sutil
        float flickerIntensity = 0.8f + 0.2f * Mathf.Sin(Time.time * 20f);
        Color flickeredStart = originalStartColor;
        Color flickeredEnd = originalEndColor;
        
        flickeredStart.r *= flickerIntensity;
        flickeredStart.g *= flickerIntensity;
        flickeredStart.b *= flickerIntensity;
        flickeredEnd.r *= flickerIntensity;
        flickeredEnd.g *= flickerIntensity;
        flickeredEnd.b *= flickerIntensity;
        
        laserLine.startColor = flickeredStart;
        laserLine.endColor = flickeredEnd;
        
        // Actualizar posición de efectos visuales si están activos
        if (activeLaserStartEffect != null && activeLaserStartEffect.transform.parent != firePoint)
        {
            // Solo actualizar si el efecto está en el mundo, no en el parent
            activeLaserStartEffect.transform.position = dynamicFirePointPosition;
            if (droneSprite != null)
            {
                activeLaserStartEffect.transform.rotation = droneSprite.transform.rotation;
            }
        }
        
        if (activeLaserEndEffect != null)
        {
            activeLaserEndEffect.transform.position = laserTarget.position;
            // Rotar el efecto hacia el drone para efectos direccionales
            Vector3 beamDirection = (laserTarget.position - dynamicFirePointPosition).normalized;
            // Points the effect's up axis back toward the fire point while keeping it in the 2D
            // plane.
            activeLaserEndEffect.transform.rotation = Quaternion.LookRotation(Vector3.forward, -beamDirection);
        }
    }
    
    private void DeactivateLaser()
    {
        // PlayLaserEndEffects still needs to run before laserTarget is cleared below. This method
        // does not check isLaserActive, so the end sound also plays when it is called on destroy.
        isLaserActive = false;
        
        // Efectos de finalización
        PlayLaserEndEffects();
        
        laserTarget = null;
        
        if (laserLine != null)
        {
            laserLine.enabled = false;
        }
        
        if (laserCoroutine != null)
        {
            StopCoroutine(laserCoroutine);
            laserCoroutine = null;
        }
    }
    
    private System.Collections.IEnumerator LaserDamageCoroutine()
    {
        float elapsedTime = 0f;
        float damageInterval = 0.1f; // Aplicar daño cada 0.1 segundos para suavidad
        float nextDamageTime = 0f;
        
        // The loop ends when laserDuration has elapsed or the target transform is gone, then turns
        // the laser off itself. The first tick lands at elapsed 0, so a 2 second laser with a 0.1
        // interval deals about 20 ticks. At most one tick is applied per frame, because
        // nextDamageTime advances by one interval per pass. A frame longer than 0.1 s therefore
        // applies fewer ticks than the duration implies.
        while (elapsedTime < laserDuration && laserTarget != null)
        {
            // Aplicar daño a intervalos regulares
            if (elapsedTime >= nextDamageTime)
            {
                ApplyLaserDamage();
                nextDamageTime += damageInterval;
            }
            
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        
        // Desactivar láser al finalizar
        DeactivateLaser();
    }
    
    private void ApplyLaserDamage()
    {
        if (laserTarget == null) return;
        
        // Calcular daño para este tick (daño por segundo * intervalo)
        float damagePerTick = laserDamagePerSecond * 0.1f; // 0.1 = damageInterval
        
        // Aplicar daño al objetivo del láser (con críticos)
        EnemyHealth enemyHealth = laserTarget.GetComponent<EnemyHealth>();
        if (enemyHealth != null)
        {
            // Knockback points from the drone centre to the target, not from the fire point.
            Vector3 knockbackDirection = (laserTarget.position - transform.position).normalized;
            
            // === APLICAR CRÍTICOS AL LÁSER DEL DRONE ===
            float finalDamagePerTick = damagePerTick;
            bool isDroneCritical = false;
            
            // The player is looked up by tag on every tick rather than through the cached
            // playerStats field. A scene with no "Player" tag deals the uncritted base tick.
            PlayerStats playerStats = GameObject.FindWithTag("Player")?.GetComponent<PlayerStats>();
            if (playerStats != null)
            {
                // Usar el método CalculateFinalDamage que combina críticos + elementales
                var (calculatedDamage, wasCritical) = playerStats.CalculateFinalDamage(damagePerTick, true);
                finalDamagePerTick = calculatedDamage;
                isDroneCritical = wasCritical;
            }
            
            // Mostrar número especial para críticos del drone
            if (isDroneCritical && DamageNumberManager.Instance != null)
            {
                // Only criticals show a number here, rounded to whole points. Non-critical ticks
                // rely on whatever TakeDamage shows.
                DamageNumberManager.Instance.ShowDamageNumber(laserTarget.position, Mathf.RoundToInt(finalDamagePerTick), Color.yellow, true);
                Debug.Log($"<color=red>¡DRONE LÁSER CRÍTICO! Daño: {finalDamagePerTick} (base: {damagePerTick})</color>");
            }
            
            // Siempre usar TakeDamage para aplicar stats del jugador
            enemyHealth.TakeDamage(finalDamagePerTick, laserTarget.position, knockbackDirection, 0.5f, false, gameObject);
        }
        else
        {
            // También verificar BossHealth con críticos
            BossHealth bossHealth = laserTarget.GetComponent<BossHealth>();
            if (bossHealth != null)
            {
                Vector3 knockbackDirection = (laserTarget.position - transform.position).normalized;
                
                // === APLICAR CRÍTICOS AL LÁSER DEL DRONE CONTRA JEFES ===
                float finalDamagePerTick = damagePerTick;
                bool isDroneCritical = false;
                
                PlayerStats playerStats = GameObject.FindWithTag("Player")?.GetComponent<PlayerStats>();
                if (playerStats != null)
                {
                    // Usar el método CalculateFinalDamage que combina críticos + elementales
                    var (calculatedDamage, wasCritical) = playerStats.CalculateFinalDamage(damagePerTick, true);
                    finalDamagePerTick = calculatedDamage;
                    isDroneCritical = wasCritical;
                }
                
                // Mostrar número especial para críticos del drone contra jefe
                if (isDroneCritical && DamageNumberManager.Instance != null)
                {
                    DamageNumberManager.Instance.ShowDamageNumber(laserTarget.position, Mathf.RoundToInt(finalDamagePerTick), Color.magenta, true);
                    Debug.Log($"<color=red>¡DRONE LÁSER CRÍTICO vs JEFE! Daño: {finalDamagePerTick} (base: {damagePerTick})</color>");
                }
                
                // Siempre usar TakeDamage para aplicar stats del jugador
                bossHealth.TakeDamage(finalDamagePerTick, laserTarget.position, knockbackDirection, 0.2f, false, gameObject);
            }
        }
    }
    
    // === MÉTODOS DE EFECTOS VISUALES Y AUDIO ===
    
    /// <summary>
    /// Crea efecto visual continuo en el punto de impacto del láser
    /// </summary>
    private void CreateContinuousLaserEndEffect()
    {
        if (activeLaserEndEffect != null)
        {
            // An earlier impact effect is removed first, so there is at most one per drone.
            Destroy(activeLaserEndEffect);
            activeLaserEndEffect = null;
        }
        
        if (laserEndEffect != null && laserTarget != null)
        {
            // Crear efecto en la posición del objetivo (sin parent para evitar heredar rotación)
            activeLaserEndEffect = Instantiate(
                laserEndEffect,
                laserTarget.position,
                Quaternion.identity
            );
            
        }
    }
    
    /// <summary>
    /// Reproduce efectos visuales y sonidos al iniciar el láser
    /// </summary>
    private void PlayLaserStartEffects()
    {
        // Efecto visual de activación - usar sistema dinámico de FirePoint
        if (laserStartEffect != null)
        {
            Vector3 effectPosition = GetDynamicFirePointPosition();
            Quaternion effectRotation = droneSprite != null ? droneSprite.transform.rotation : transform.rotation;
            
            activeLaserStartEffect = Instantiate(
                laserStartEffect,
                effectPosition,
                effectRotation
            );
        }
        
        // Muzzle flash (opcional)
        if (muzzleFlashEffect != null)
        {
            Vector3 flashPosition = GetDynamicFirePointPosition();
            Quaternion flashRotation = droneSprite != null ? droneSprite.transform.rotation : transform.rotation;
            
            GameObject flash = Instantiate(
                muzzleFlashEffect,
                flashPosition,
                flashRotation
            );
            
            // Destruir flash después de 0.2 segundos
            Destroy(flash, 0.2f);
        }
        
        // Sonido de inicio
        if (laserStartSounds.Length > 0 && AudioManager.Instance != null)
        {
            AudioClip startSound = laserStartSounds[Random.Range(0, laserStartSounds.Length)];
            AudioManager.Instance.PlaySFXAtPoint(startSound, transform.position, laserSoundVolume);
        }
        
        // Iniciar sonido en loop
        PlayLaserLoopSound();
    }
    
    /// <summary>
    /// Reproduce efectos visuales y sonidos al finalizar el láser
    /// </summary>
    private void PlayLaserEndEffects()
    {
        // Detener efecto de activación
        if (activeLaserStartEffect != null)
        {
            Destroy(activeLaserStartEffect);
            activeLaserStartEffect = null;
        }
        
        // Destruir efecto del punto de impacto
        if (activeLaserEndEffect != null)
        {
            Destroy(activeLaserEndEffect);
            activeLaserEndEffect = null;
        }
        
        // Detener sonido en loop
        StopLaserLoopSound();
        
        // Sonido de finalización
        if (laserEndSounds.Length > 0 && AudioManager.Instance != null)
        {
            AudioClip endSound = laserEndSounds[Random.Range(0, laserEndSounds.Length)];
            AudioManager.Instance.PlaySFXAtPoint(endSound, transform.position, laserSoundVolume);
        }
    }
    
    
    
    /// <summary>
    /// Reproduce sonido en loop mientras el láser está activo
    /// </summary>
    private void PlayLaserLoopSound()
    {
        if (laserLoopSounds.Length == 0) return;
        
        // Crear audio source para el loop si no existe
        if (laserLoopAudioSource == null)
        {
            GameObject audioObj = new GameObject("LaserLoopAudio");
            audioObj.transform.SetParent(transform);
            laserLoopAudioSource = audioObj.AddComponent<AudioSource>();
            laserLoopAudioSource.loop = true;
            // Volume is set only when the source is first created. Later changes to
            // laserSoundVolume do not reach the loop.
            laserLoopAudioSource.volume = laserSoundVolume;
            // A spatialBlend of 1 makes the loop fully positional, so it fades with distance from
            // the listener.
            laserLoopAudioSource.spatialBlend = 1f; // Sonido 3D
        }
        
        // Siempre asignar y reproducir el loop audio
        AudioClip loopSound = laserLoopSounds[Random.Range(0, laserLoopSounds.Length)];
        laserLoopAudioSource.clip = loopSound;
        laserLoopAudioSource.Play();
    }
    
    /// <summary>
    /// Detiene el sonido en loop del láser
    /// </summary>
    private void StopLaserLoopSound()
    {
        if (laserLoopAudioSource != null && laserLoopAudioSource.isPlaying)
        {
            laserLoopAudioSource.Stop();
        }
    }
    
    private void UpdateVisualRotation()
    {
        if (droneSprite == null) return;
        
        // Rotar hacia objetivo si hay uno válido
        if (rotateTowardsTarget && hasValidTarget && currentTarget != null)
        {
            Quaternion targetRotation;
            float rotationSpeedToUse;
            
            if (requirePerfectAlignment)
            {
                // Rotación perfecta hacia el objetivo
                targetRotation = GetPerfectAlignmentRotation();
                rotationSpeedToUse = alignmentRotationSpeed;
            }
            else
            {
                // Rotación original (menos precisa)
                Vector3 direction = (currentTarget.position - transform.position).normalized;
                float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
                targetRotation = Quaternion.AngleAxis(angle, Vector3.forward);
                // A fixed turn rate in degrees per second, independent of alignmentRotationSpeed.
                rotationSpeedToUse = 458.3664f; // Velocidad fija en grados por segundo
            }
            
            droneSprite.transform.rotation = Quaternion.RotateTowards(
                droneSprite.transform.rotation,
                targetRotation,
                rotationSpeedToUse * Time.deltaTime
            );
        }
        else if (syncRotationWithPlayer && currentState == DroneState.Orbital && playerTransform != null)
        {
            // Sincronizar con la rotación del jugador cuando no hay objetivo
            Quaternion targetRotation = playerTransform.rotation;
            
            droneSprite.transform.rotation = Quaternion.RotateTowards(
                droneSprite.transform.rotation,
                targetRotation,
                playerSyncRotationSpeed * Time.deltaTime
            );
        }
        else
        {
            // Rotación suave según el ángulo orbital cuando no hay objetivo
            Quaternion centerRotation = Quaternion.AngleAxis(currentAngle + 90f, Vector3.forward);
            droneSprite.transform.rotation = Quaternion.Slerp(
                droneSprite.transform.rotation,
                centerRotation,
                Time.deltaTime * 4f
            );
        }
    }
    
    // Limpieza cuando el drone es destruido
    void OnDestroy()
    {
        // Asegurar que el láser se desactive y libere coroutines
        DeactivateLaser();
        
        // Limpiar efectos visuales y audio
        CleanupEffects();
        
        // Notificar al DroneManager que este drone fue destruido
        if (playerTransform != null)
        {
            // The manager is looked up on the player, so a drone whose player reference is gone
            // cannot notify it.
            DroneManager droneManager = playerTransform.GetComponent<DroneManager>();
            if (droneManager != null)
            {
                droneManager.OnDroneDestroyed(this);
            }
        }
    }
    
    /// <summary>
    /// Limpia todos los efectos visuales y audio del drone
    /// </summary>
    private void CleanupEffects()
    {
        // Destruir efectos visuales
        if (activeLaserStartEffect != null)
        {
            Destroy(activeLaserStartEffect);
            activeLaserStartEffect = null;
        }
        
        if (activeLaserEndEffect != null)
        {
            Destroy(activeLaserEndEffect);
            activeLaserEndEffect = null;
        }
        
        
        // Destruir audio source del láser loop
        if (laserLoopAudioSource != null)
        {
            if (laserLoopAudioSource.isPlaying)
            {
                laserLoopAudioSource.Stop();
            }
            // Destroying the child object removes the loop source together with its host
            // GameObject.
            Destroy(laserLoopAudioSource.gameObject);
            laserLoopAudioSource = null;
        }
    }
    
    // Visualización de gizmos en el editor
    void OnDrawGizmosSelected()
    {
        // Mostrar rango orbital o posición fija
        if (playerTransform == null)
        {
            // Si no hay referencia del jugador, intentar encontrarlo
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (player != null)
            {
                // In the editor this writes into playerTransform, the same field that Update
                // reads.
                playerTransform = player.transform;
            }
            else
            {
                // Sin jugador, solo mostrar posición actual
                Gizmos.color = Color.white;
                Gizmos.DrawWireSphere(transform.position, 0.2f);
                return;
            }
        }
        
        if (enableOrbitalMovement)
        {
            // Modo órbita: mostrar círculo orbital con color según estado
            switch (currentState)
            {
                case DroneState.Orbital:
                    Gizmos.color = Color.cyan;
                    break;
                case DroneState.DirectAttack:
                    Gizmos.color = Color.red;
                    break;
                case DroneState.Returning:
                    Gizmos.color = Color.yellow;
                    break;
            }
            // This draws the configured orbitRadius. The dynamic radius is drawn separately below.
            DrawWireCircle(playerTransform.position, orbitRadius);
        }
        else
        {
            // Posición fija: mostrar punto objetivo y línea hacia el drone con color según estado
            Vector3 targetPos = GetFixedRelativePosition();
            switch (currentState)
            {
                case DroneState.Orbital:
                    Gizmos.color = Color.cyan;
                    break;
                case DroneState.DirectAttack:
                    Gizmos.color = Color.red;
                    break;
                case DroneState.Returning:
                    Gizmos.color = Color.yellow;
                    break;
            }
            Gizmos.DrawWireSphere(targetPos, 0.3f);
            
            // Línea desde jugador hasta posición objetivo
            Gizmos.color = new Color(Gizmos.color.r, Gizmos.color.g, Gizmos.color.b, 0.5f);
            Gizmos.DrawLine(playerTransform.position, targetPos);
            
            // Línea desde posición actual hasta objetivo (movimiento suave)
            if (Vector3.Distance(transform.position, targetPos) > 0.1f)
            {
                Gizmos.color = Color.white;
                Gizmos.DrawLine(transform.position, targetPos);
            }
        }
        
        // Rango de efectividad
        Gizmos.color = Color.green;
        DrawWireCircle(transform.position, effectiveRange);
        
        // Gizmos del sistema de órbita inteligente
        if (enableOrbitalMovement && enableSmartOrbit && playerTransform != null)
        {
            // Mostrar radio orbital dinámico actual
            Gizmos.color = Color.magenta;
            DrawWireCircle(playerTransform.position, currentDynamicRadius);
            
            // Mostrar radios límite
            Gizmos.color = new Color(1f, 0.5f, 0f, 0.3f); // Naranja semitransparente para radio mínimo
            DrawWireCircle(playerTransform.position, minOrbitRadius);
            
            Gizmos.color = new Color(0f, 0.5f, 1f, 0.3f); // Azul semitransparente para radio máximo
            DrawWireCircle(playerTransform.position, maxOrbitRadius);
        }
        
        // Gizmos de límites de pantalla
        if (clampToScreen && mainCamera != null)
        {
            UpdateScreenBounds();
            
            // Mostrar límites de pantalla con margen
            Gizmos.color = new Color(1f, 1f, 0f, 0.5f); // Amarillo semitransparente
            Vector3 boundsMin = new Vector3(screenBounds_Min.x + droneScreenMargin, 
                                           screenBounds_Min.y + droneScreenMargin, 0f);
            Vector3 boundsMax = new Vector3(screenBounds_Max.x - droneScreenMargin, 
                                           screenBounds_Max.y - droneScreenMargin, 0f);
            
            // Dibujar rectángulo de límites
            Gizmos.DrawLine(new Vector3(boundsMin.x, boundsMin.y), new Vector3(boundsMax.x, boundsMin.y));
            Gizmos.DrawLine(new Vector3(boundsMax.x, boundsMin.y), new Vector3(boundsMax.x, boundsMax.y));
            Gizmos.DrawLine(new Vector3(boundsMax.x, boundsMax.y), new Vector3(boundsMin.x, boundsMax.y));
            Gizmos.DrawLine(new Vector3(boundsMin.x, boundsMax.y), new Vector3(boundsMin.x, boundsMin.y));
        }
        
        // Gizmos de ataque directo
        if (currentState == DroneState.DirectAttack)
        {
            // Mostrar rango de ataque directo
            Gizmos.color = Color.red;
            DrawWireCircle(transform.position, directAttackRange);
            
            // Mostrar línea hacia el objetivo
            if (directAttackTarget != null)
            {
                Gizmos.color = Color.magenta;
                Gizmos.DrawLine(transform.position, directAttackTarget.position);
                Gizmos.DrawWireSphere(directAttackTarget.position, 0.3f);
            }
        }
        else if (currentState == DroneState.Returning)
        {
            // Mostrar posición orbital objetivo
            Vector3 targetOrbitalPos = enableOrbitalMovement ? GetCurrentOrbitalPosition() : GetFixedRelativePosition();
            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(transform.position, targetOrbitalPos);
            Gizmos.DrawWireSphere(targetOrbitalPos, 0.2f);
        }
        
        // Objetivo y líneas de disparo
        if (isLaserActive && laserTarget != null)
        {
            // Línea del láser activo usando FirePoint dinámico
            Vector3 dynamicFirePointPosition = GetDynamicFirePointPosition();
            
            Gizmos.color = Color.red;
            Gizmos.DrawLine(dynamicFirePointPosition, laserTarget.position);
            
            // Punto de impacto
            Gizmos.color = Color.magenta;
            Gizmos.DrawWireSphere(laserTarget.position, 0.2f);
            
            // Dirección del drone
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireSphere(dynamicFirePointPosition, 0.1f);
        }
        else if (hasValidTarget && currentTarget != null)
        {
            // Línea de apuntado (cambia color según alineación)
            if (requirePerfectAlignment)
            {
                bool isAligned = IsPerfectlyAligned();
                Gizmos.color = isAligned ? Color.green : Color.yellow;
                
                if (isAligned)
                {
                    // Línea sólida cuando está perfectamente alineado
                    Gizmos.DrawLine(transform.position, currentTarget.position);
                }
                else
                {
                    // Línea punteada cuando no está alineado
                    Vector3 dirToTarget = (currentTarget.position - transform.position);
                    // Ten dashes, each covering the first half of its tenth of the line.
                    for (int i = 0; i < 10; i++)
                    {
                        Vector3 segmentStart = transform.position + dirToTarget * (i / 10f);
                        Vector3 segmentEnd = transform.position + dirToTarget * ((i + 0.5f) / 10f);
                        Gizmos.DrawLine(segmentStart, segmentEnd);
                    }
                }
            }
            else
            {
                Gizmos.color = Color.yellow;
                Gizmos.DrawLine(transform.position, currentTarget.position);
            }
            
            // Objetivo potencial con color según distancia
            float distanceToTarget = Vector3.Distance(transform.position, currentTarget.position);
            Gizmos.color = distanceToTarget <= effectiveRange ? Color.green : Color.red;
            Gizmos.DrawWireSphere(currentTarget.position, 0.15f);
        }
        
        // Mostrar estado del modo de ataque directo
        if (enableDirectAttackMode && playerMovementRef != null)
        {
            // Clamped so the remaining time never goes below zero once the cooldown has passed.
            float directAttackTimeRemaining = Mathf.Max(0f, directAttackCooldown - (Time.time - lastDirectAttackTime));
            bool canDirectAttack = CanActivateDirectAttackMode();
            
            // Indicador visual del estado
            Gizmos.color = canDirectAttack ? Color.green : 
                          (directAttackTimeRemaining > 0f ? Color.red : Color.grey);
            
            // Pequeño círculo sobre el drone para mostrar estado
            Gizmos.DrawWireSphere(transform.position + Vector3.up * 0.8f, 0.1f);
            
            // Mostrar línea de lock-on si está activo
            if (playerMovementRef.IsLockOnActive && playerMovementRef.LockedOnEnemy != null)
            {
                Gizmos.color = canDirectAttack ? Color.green : Color.grey;
                Vector3 lockTarget = playerMovementRef.LockedOnEnemy.position;
                Gizmos.DrawLine(transform.position + Vector3.up * 0.8f, lockTarget + Vector3.up * 0.8f);
            }
        }
        
        // Gizmos del sprite y su orientación para alineación precisa
        if (droneSprite != null)
        {
            Vector3 spriteForward = GetSpriteForwardDirection();
            bool hasAttackTarget = rotateTowardsTarget && hasValidTarget && currentTarget != null;
            bool hasPlayerSync = syncRotationWithPlayer && currentState == DroneState.Orbital && !hasAttackTarget && playerTransform != null;
            
            // Mostrar dirección forward del sprite - según objetivo, sincronización con jugador o modo normal
            if (hasAttackTarget)
            {
                if (requirePerfectAlignment)
                {
                    bool isAligned = IsPerfectlyAligned();
                    Gizmos.color = isAligned ? Color.green : Color.red; // VERDE si está alineado, ROJO si no
                    
                    // Mostrar flecha y dirección ideal cuando no está perfectamente alineado
                    if (!isAligned)
                    {
                        Vector3 directionToTarget = (currentTarget.position - transform.position).normalized;
                        
                        // Eje principal del sprite
                        Gizmos.color = Color.red;
                        Gizmos.DrawRay(transform.position, spriteForward * 1f);
                        
                        // Mostrar dirección objetivo ideal (cian)
                        Gizmos.color = Color.cyan;
                        Gizmos.DrawRay(transform.position, directionToTarget * 1f);
                    }
                    else
                    {
                        // Mostrar rayo verde simple cuando está perfectamente alineado
                        Gizmos.color = Color.green;
                        Gizmos.DrawRay(transform.position, spriteForward * 1.2f);
                    }
                }
                else
                {
                    // Mostrar rayo verde simple sin requisito de alineación
                    Gizmos.color = Color.green;
                    Gizmos.DrawRay(transform.position, spriteForward * 1f);
                }
            }
            else if (hasPlayerSync)
            {
                // Drone copiando rotación del jugador - mostrar en AZUL
                Gizmos.color = Color.blue;
                Gizmos.DrawRay(transform.position, spriteForward * 1f);
                
                // Mostrar línea hacia el jugador (el drone copia su dirección)
                Gizmos.color = new Color(0f, 0f, 1f, 0.5f); // Azul semi-transparente
                Gizmos.DrawLine(transform.position, playerTransform.position);
            }
            else
            {
                // Modo normal (sin copiar jugador ni objetivo)
                Gizmos.color = Color.white;
                Gizmos.DrawRay(transform.position, spriteForward * 1f);
            }
            
            // Mostrar posición del FirePoint dinámico
            if (useDynamicFirePoint)
            {
                Vector3 dynamicFirePointPosition = GetDynamicFirePointPosition();
                
                // Color del firePoint - ajustado según estado del drone
                if (hasAttackTarget && requirePerfectAlignment)
                {
                    Gizmos.color = IsPerfectlyAligned() ? Color.green : Color.yellow;
                }
                else if (hasPlayerSync)
                {
                    Gizmos.color = Color.blue; // Azul cuando copia al jugador
                }
                else
                {
                    Gizmos.color = Color.yellow;
                }
                
                Gizmos.DrawWireSphere(dynamicFirePointPosition, 0.08f);
                
                // Línea desde centro a firePoint
                Gizmos.DrawLine(transform.position, dynamicFirePointPosition);
            }
        }
    }
    
    /// <summary>
    /// Dibuja un círculo en el gizmos usando segmentos de línea
    /// </summary>
    private void DrawWireCircle(Vector3 center, float radius)
    {
        int segments = 32;
        // 32 segments of 11.25° each. The last point, i = 32, closes the circle back at the start.
        float angleStep = 360f / segments;
        
        Vector3 previousPoint = center + new Vector3(radius, 0f, 0f);
        
        for (int i = 1; i <= segments; i++)
        {
            float angle = i * angleStep * Mathf.Deg2Rad;
            Vector3 currentPoint = center + new Vector3(
                Mathf.Cos(angle) * radius,
                Mathf.Sin(angle) * radius,
                0f
            );
            
            Gizmos.DrawLine(previousPoint, currentPoint);
            previousPoint = currentPoint;
        }
    }
}
