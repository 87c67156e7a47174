using UnityEngine;
using System.Collections; // Necesario para usar Coroutines (efectos de parpadeo)

[RequireComponent(typeof(LineRenderer))]
public class TracerMovement : MonoBehaviour
{
    // ENUM PARA CONTROLAR EL ESTADO ACTUAL DEL ENEMIGO
    public enum TracerState
    {
        Entering,
        Aiming,    // La fase principal donde el láser busca al jugador
        PreFiring, // Instante breve antes de disparar el proyectil
        Firing,    // Instante activo con el proyectil
        Cooldown   // Tiempo de descanso y movimiento en patrulla
    }

    [Header("Activation")]
    [Tooltip("Si es verdadero, el enemigo no atacará hasta llegar a su posición de entrada.")]
    [SerializeField] private bool waitForEntryPosition = true;
    [Tooltip("Distancia al punto de entrada para considerarlo 'alcanzado'.")]
    [SerializeField] private float entryTargetReachedThreshold = 0.1f;

    [Header("Phase Durations")]
    [SerializeField] private float entryDuration = 1.0f;
    [SerializeField] private float aimDuration = 1.5f;
    [Tooltip("El breve instante en que el láser se queda fijo y rojo ANTES de disparar.")]
    [SerializeField] private float fireDelay = 0.3f;
    [Tooltip("Tiempo que el láser de disparo permanece visible")]
    [SerializeField] private float fireLingerDuration = 0.1f; // Tiempo que el láser de disparo permanece visible
    [SerializeField] private float cooldownDuration = 2.0f;
    
    [Header("Timing Variation (Staggered)")]
    [Tooltip("Variación aleatoria aplicada al aimDuration para evitar sincronización (-/+ segundos).")]
    [SerializeField] private float aimDurationVariation = 0.4f;
    [Tooltip("Variación aleatoria aplicada al cooldownDuration (-/+ segundos).")]
    [SerializeField] private float cooldownDurationVariation = 0.5f;

    [Header("Movement")]
    [SerializeField] private float entrySpeed = 3f;
    [Tooltip("Distancia desde el borde de la pantalla a la que se detendrá.")]
    [SerializeField] private float screenEdgeBuffer = 1f;
    [Tooltip("Velocidad a la que se mueve durante la fase de Cooldown.")]
    [SerializeField] private float patrolSpeed = 2f;
    [Tooltip("Distancia máxima que buscará para su siguiente punto de patrulla.")]
    [SerializeField] private float patrolRadius = 3f;
    [Tooltip("Tiempo de suavizado para el movimiento de patrulla. Valores más altos, más suave.")]
    [SerializeField] private float patrolSmoothTime = 0.5f;

    [Header("Combat")]
    [Tooltip("El prefab del proyectil que se disparará.")]
    [SerializeField] private GameObject laserProjectilePrefab;
    [Tooltip("La velocidad del proyectil disparado.")]
    [SerializeField] private float projectileSpeed = 30f;
    [SerializeField] private int laserDamage = 10;
    [Tooltip("Prefab del collider que se usa para detectar el parry del dash. Debe tener el script LaserTriggerInfo y un Collider2D.")]
    [SerializeField] private GameObject laserTriggerPrefab;
    [SerializeField] private LayerMask playerLayer; // Capa del jugador para colisiones precisas

    [Header("Line Renderer Settings")]
    [SerializeField] private Color aimingColor = Color.green;
    [SerializeField] private Color firingColor = Color.red;
    [SerializeField] private float firingWidth = 0.2f;
    [SerializeField, Range(0f, 1f)] private float aimSFXVolume = 0.8f;
    [SerializeField, Range(0f, 1f)] private float fireSFXVolume = 1f;
    [Tooltip("Duración de cada parpadeo al encender/apagar el láser.")]
    [SerializeField] private float blinkDuration = 0.05f;
    [Tooltip("Tamaño del flare cuando el láser está apuntando.")]
    [SerializeField] private float aimingFlareSize = 1f;
    [Tooltip("Tamaño del flare cuando el láser está a punto de disparar.")]
    [SerializeField] private float firingFlareSize = 1.5f;
    
    [Header("Effects")] 
    [Tooltip("VFX que se instancia y reproduce durante la fase de 'Aiming'.")]
    [SerializeField] private GameObject chargeVFX;
    [Tooltip("VFX adicional que rodea al tracer durante el aiming (energía acumulándose).")]
    [SerializeField] private GameObject aimingAuraVFX;
    [Tooltip("VFX que se intensifica conforme se acerca el momento del disparo.")]
    [SerializeField] private GameObject aimingIntensityVFX;
    [Tooltip("VFX que se muestra en el punto final del láser durante la fase de 'Aiming'.")]
    [SerializeField] private GameObject laserContactFlareVFX;
    [SerializeField] private GameObject impactVFX;
    [SerializeField] private AudioClip aimSFX;
    [SerializeField] private AudioClip fireSFX;
    
    [Header("Aiming VFX Intensity")]
    [Tooltip("Cuánto tiempo antes del disparo empieza a intensificarse el efecto.")]
    [SerializeField] private float intensityStartTime = 0.5f;
    [Tooltip("Multiplicador de intensidad máxima para el efecto.")]
    [SerializeField] private float maxIntensityMultiplier = 2.0f;

    // Referencias a componentes y objetivos
    private Transform playerTransform;
    private LineRenderer lineRenderer;
    private TracerState currentState;
    private Vector3 entryTargetPosition;
    private Vector3 lockedDirection;        // Dirección que se bloquea al comenzar el disparo
    private Vector3 patrolTargetPosition;
    private Vector3 patrolVelocity = Vector3.zero; // para SmoothDamp

    private float phaseTimer;
    private float initialLineWidth;
    private bool hasFired; // Booleano para asegurar que solo dispare una vez
    
    // VARIABLES PARA SISTEMA DE COORDINACIÓN
    private bool hasRequestedFirePermission = false; // Si ya preguntó al Fire Coordinator
    private bool isWaitingForFirePermission = false; // Si está esperando respuesta
    
    // Duraciones base sobre las que se aplica la variación temporal
    private float baseAimDuration;
    private float baseCooldownDuration;
    
    // Variables para manejar los VFX
    private GameObject currentChargeVFXInstance; // VFX de carga actual
    private GameObject currentAimingAuraVFXInstance; // Aura de aiming actual
    private GameObject currentAimingIntensityVFXInstance; // VFX de intensidad de aiming
    private GameObject currentLaserTriggerInstance; // El collider del láser activo
    private GameObject currentContactFlareInstance; // El flare/efecto en el punto final del láser
    private ParticleSystem contactFlareParticleSystem; // Referencia a la particle system del flare
    private SpriteRenderer contactFlareSpriteRenderer; // O referencia a SpriteRenderer del flare
    private Coroutine blinkCoroutine;
    private Coroutine aimingVFXCoroutine; // Coroutine para controlar la intensidad del VFX

    void Awake()
    {
        lineRenderer = GetComponent<LineRenderer>();
        // Buscamos al jugador. Asegúrate de que tu jugador tenga el tag "Player".
        GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
        if (playerObject != null)
        {
            playerTransform = playerObject.transform;
        }

        // Disabling the component stops Update and LateUpdate, and triggers OnDisable cleanup.
        if (lineRenderer == null || playerTransform == null)
        {
            Debug.LogError("Tracer " + gameObject.name + " no puede funcionar.");
            enabled = false;
            return;
        }
        // Captured before any state changes the width. Aiming always returns to this width.
        initialLineWidth = lineRenderer.startWidth;
        lineRenderer.enabled = false;
    }

    void Start()
    {
        // Guardar las duraciones base para aplicar variación aleatoria
        baseAimDuration = aimDuration;
        baseCooldownDuration = cooldownDuration;
        
        // Instanciar el efecto de flare al inicio (desactivado)
        if (laserContactFlareVFX != null)
        {
            // Created without a parent so it can sit at the beam's end in world space. OnDisable
            // destroys it, since it does not follow this object.
            currentContactFlareInstance = Instantiate(laserContactFlareVFX, Vector3.zero, Quaternion.identity);
            contactFlareParticleSystem = currentContactFlareInstance.GetComponent<ParticleSystem>();
            contactFlareSpriteRenderer = currentContactFlareInstance.GetComponent<SpriteRenderer>();
            if (contactFlareSpriteRenderer == null)
            {
                contactFlareSpriteRenderer = currentContactFlareInstance.GetComponentInChildren<SpriteRenderer>();
            }
            currentContactFlareInstance.SetActive(false);
        }
        
        CalculateEntryPosition();
        SetState(TracerState.Entering);
    }

    void OnDisable()
    {
        // Cancelar cualquier solicitud pendiente en el coordinador
        if (TracerFireCoordinator.Instance != null)
        {
            // Drops any pending request so the coordinator does not keep waiting on a disabled
            // tracer.
            TracerFireCoordinator.Instance.CancelFireRequest(this);
        }
        
        // Detener coroutines de VFX
        if (aimingVFXCoroutine != null)
        {
            StopCoroutine(aimingVFXCoroutine);
        }
        
        // Destruir VFX instanciados
        if (currentChargeVFXInstance != null)
        {
            Destroy(currentChargeVFXInstance);
        }
        if (currentAimingAuraVFXInstance != null)
        {
            Destroy(currentAimingAuraVFXInstance);
        }
        if (currentAimingIntensityVFXInstance != null)
        {
            Destroy(currentAimingIntensityVFXInstance);
        }
        if (currentLaserTriggerInstance != null)
        {
            Destroy(currentLaserTriggerInstance);
        }
        if (currentContactFlareInstance != null)
        {
            Destroy(currentContactFlareInstance);
            contactFlareParticleSystem = null;
            contactFlareSpriteRenderer = null;
        }
    }

    void Update()
    {
        // Stops all behaviour if the player object is destroyed during play.
        if (playerTransform == null) return;

        phaseTimer -= Time.deltaTime;
        HandleRotation();

        switch (currentState)
        {
            case TracerState.Entering:
                transform.position = Vector3.MoveTowards(transform.position, entryTargetPosition, entrySpeed * Time.deltaTime);
                // Si se espera a llegar a la posición y ya está lo bastante cerca, forzar inicio
                if (waitForEntryPosition && Vector3.Distance(transform.position, entryTargetPosition) < entryTargetReachedThreshold)
                {
                    // Zeroing the timer lets the generic transition below move to Aiming in this
                    // same frame.
                    phaseTimer = 0f;
                }
                break;
            
            case TracerState.Aiming:
                if (phaseTimer <= 0)
                {
                    HandleAimingToPreFiringTransition();
                }
                break;
            
            case TracerState.Cooldown:
                // Usar SmoothDamp para un movimiento más suave
                transform.position = Vector3.SmoothDamp(transform.position, patrolTargetPosition, ref patrolVelocity, patrolSmoothTime);
                break;
        }

        // Transición de estado simple y sin sorpresas
        // Aiming → PreFiring es manejado por HandleAimingToPreFiringTransition
        // Cooldown → Aiming es un ciclo normal
        if (phaseTimer <= 0 && currentState != TracerState.Aiming)
        {
            // Relies on the enum order. PreFiring goes to Firing, Firing to Cooldown, and past
            // Cooldown the cycle wraps to Aiming. Entering is sent to Aiming explicitly.
            TracerState nextState = currentState + 1;
            if (currentState == TracerState.Entering) nextState = TracerState.Aiming;
            if (nextState > TracerState.Cooldown) nextState = TracerState.Aiming;
            SetState(nextState);
        }
    }
    
    /// <summary>
    /// Maneja la transición de Aiming a PreFiring con coordinación opcional
    /// </summary>
    void HandleAimingToPreFiringTransition()
    {
        // Solicitar permiso solo una vez al final del aiming
        if (!hasRequestedFirePermission)
        {
            // Both flags stay set until the next Aiming resets them. IsReadyToFire reads them
            // while the request is pending.
            hasRequestedFirePermission = true;
            isWaitingForFirePermission = true;
        }
        
        // Si hay coordinador, verificar permiso periódicamente
        if (TracerFireCoordinator.Instance != null)
        {
            // Verificar si ya tenemos permiso
            if (TracerFireCoordinator.Instance.RequestFirePermission(this))
            {
                // ¡Permiso concedido! Disparar inmediatamente
                isWaitingForFirePermission = false;
                SetState(TracerState.PreFiring);
            }
            else
            {
                // Sin permiso aún, reintentar tras una pausa breve
                phaseTimer = 0.1f;
            }
        }
        else
        {
            // Sin coordinador, transición inmediata
            SetState(TracerState.PreFiring);
        }
    }
    
    void LateUpdate()
    {
        // Same guard as Update: the laser follows the player, so it stops once the player is
        // destroyed.
        if (playerTransform == null) return;
        // Asegurarse de que el láser se actualiza después de que todas las posiciones se hayan calculado
        UpdateLaserPosition();
    }

    void SetState(TracerState newState)
    {
        currentState = newState;
        
        // Detenemos cualquier parpadeo anterior
        if (blinkCoroutine != null) StopCoroutine(blinkCoroutine);

        switch (newState)
        {
            case TracerState.Entering:
                // With float.MaxValue the timer never runs out in practice, so only reaching the
                // entry point ends this phase.
                phaseTimer = waitForEntryPosition ? float.MaxValue : entryDuration;
                lineRenderer.enabled = false;
                if (currentContactFlareInstance != null)
                {
                    currentContactFlareInstance.SetActive(false); // Ocultar flare durante entrada
                }
                
                // Detener coroutine de intensidad VFX
                if (aimingVFXCoroutine != null) StopCoroutine(aimingVFXCoroutine);
                
                // Limpiar todos los VFX de carga
                if (currentChargeVFXInstance != null) Destroy(currentChargeVFXInstance);
                if (currentAimingAuraVFXInstance != null) Destroy(currentAimingAuraVFXInstance);
                if (currentAimingIntensityVFXInstance != null) Destroy(currentAimingIntensityVFXInstance);
                break;
                
            case TracerState.Aiming:
                phaseTimer = GetVariedDuration(baseAimDuration, aimDurationVariation); // Usar duración con variación
                hasFired = false; // Resetear el booleano al empezar a apuntar
                
                // Resetear coordinación de disparo
                hasRequestedFirePermission = false;
                isWaitingForFirePermission = false;
                
                // Usamos el color y grosor de apuntar aquí
                blinkCoroutine = StartCoroutine(BlinkLaser(true, aimingColor, initialLineWidth, aimingFlareSize));
                
                // Actualizar flare para aiming si está visible
                if (currentContactFlareInstance != null && currentContactFlareInstance.activeSelf)
                {
                    SetFlare(aimingColor, aimingFlareSize);
                }
                
                if (aimSFX != null) AudioManager.Instance?.PlaySFXAtPoint(aimSFX, transform.position, aimSFXVolume);
                if (chargeVFX != null)
                {
                    currentChargeVFXInstance = Instantiate(chargeVFX, transform.position, transform.rotation, transform);
                }
                
                // Instanciar VFX de aura y intensidad para mejor feedback visual
                if (aimingAuraVFX != null)
                {
                    currentAimingAuraVFXInstance = Instantiate(aimingAuraVFX, transform.position, transform.rotation, transform);
                }
                if (aimingIntensityVFX != null)
                {
                    currentAimingIntensityVFXInstance = Instantiate(aimingIntensityVFX, transform.position, transform.rotation, transform);
                }
                
                // Iniciar coroutine para controlar la intensidad del VFX
                aimingVFXCoroutine = StartCoroutine(ManageAimingVFXIntensity());
                break;

            case TracerState.PreFiring:
                // En este estado el láser se queda fijo y rojo por un breve instante justo antes de disparar
                phaseTimer = fireDelay;
                
                // Bloqueamos la dirección para disparar en línea recta
                lockedDirection = (playerTransform.position - transform.position).normalized;
                
                // Mostrar flare cuando entra en estado PreFiring
                if (currentContactFlareInstance != null && !currentContactFlareInstance.activeSelf)
                {
                    currentContactFlareInstance.SetActive(true);
                }
                
                // Usar configuración IDÉNTICA a la fase de disparo para evitar "pestañeo"
                SetFlare(firingColor, firingFlareSize);
                // Line colour and width are set to the firing values now, so the switch to Firing
                // causes no visible change.
                lineRenderer.startColor = firingColor;
                lineRenderer.endColor = firingColor;
                lineRenderer.startWidth = firingWidth;
                lineRenderer.endWidth = firingWidth;
                
                if (blinkCoroutine != null) StopCoroutine(blinkCoroutine);
                blinkCoroutine = StartCoroutine(FireWarningFlash()); // Corrutina que hace parpadear el flare
                
                if (fireSFX != null) AudioManager.Instance?.PlaySFXAtPoint(fireSFX, transform.position, fireSFXVolume);
                
                // Limpiar VFX de carga ya que estamos por disparar
                if (aimingVFXCoroutine != null) StopCoroutine(aimingVFXCoroutine);
                if (currentChargeVFXInstance != null) Destroy(currentChargeVFXInstance);
                if (currentAimingAuraVFXInstance != null) Destroy(currentAimingAuraVFXInstance);
                if (currentAimingIntensityVFXInstance != null) Destroy(currentAimingIntensityVFXInstance);
                
                // Si tenemos un prefab de trigger de láser, lo instanciamos aquí a lo largo del láser
                if (laserTriggerPrefab != null)
                {
                    // Reads the line's end points as drawn in the last LateUpdate. The hit zone
                    // therefore matches the beam the player last saw, not the freshly locked
                    // direction.
                    CreateLaserTrigger();
                }
                break;

            case TracerState.Firing:
                // En este estado disparamos el proyectil después del delay
                phaseTimer = fireLingerDuration; // Tiempo que el láser de disparo permanece visible
                FireProjectile();
                break;

            case TracerState.Cooldown:
                phaseTimer = GetVariedDuration(baseCooldownDuration, cooldownDurationVariation); // Duración con variación para desincronizar
                
                // Notificar al coordinador y terminar turno
                if (TracerFireCoordinator.Instance != null)
                {
                    // Releases this tracer's turn so the coordinator can grant permission to
                    // another one.
                    TracerFireCoordinator.Instance.NotifyFireCompleted(this);
                }
                
                // Iniciamos parpadeo de desactivación tras el disparo
                blinkCoroutine = StartCoroutine(BlinkLaser(false, firingColor, firingWidth, 0f));

                // Removing the trigger here means the parry zone exists only through PreFiring and
                // Firing.
                if (currentLaserTriggerInstance != null) Destroy(currentLaserTriggerInstance);
                PickNewPatrolTarget();
                break;
        }
    }

    void UpdateLaserPosition()
    {
        // Solo procesar cuando el LineRenderer está habilitado
        if (lineRenderer.enabled)
        {
            Vector3 firePosition = transform.position;
            lineRenderer.SetPosition(0, firePosition);

            Vector3 endPoint;
            bool flareShown = false;
            // Only Aiming follows the live player. PreFiring, Firing and Cooldown draw along the
            // direction locked on entering PreFiring.
            Vector3 dirToShoot = (currentState == TracerState.Aiming) ? (playerTransform.position - firePosition).normalized : lockedDirection;
            
            // Only colliders on playerLayer can end the ray. With a hit, the beam is snapped to
            // the player's pivot rather than to the hit point.
            RaycastHit2D hit = Physics2D.Raycast(firePosition, dirToShoot, 100f, playerLayer);
            
            if (hit.collider != null)
            {
                // Con hit: terminar láser en el jugador
                endPoint = playerTransform.position;
                
                // Durante aiming: mostrar flare solo en contacto con el jugador
                if (currentState == TracerState.Aiming && currentContactFlareInstance != null && !currentContactFlareInstance.activeSelf)
                {
                    currentContactFlareInstance.SetActive(true);
                    flareShown = true;
                }
            }
            else
            {
                // Sin hit: láser largo
                endPoint = firePosition + (dirToShoot * 100f);
                
                // Durante aiming: ocultar flare sin colisión
                if (currentState == TracerState.Aiming && currentContactFlareInstance != null && currentContactFlareInstance.activeSelf)
                {
                    currentContactFlareInstance.SetActive(false);
                }
            }
            
            lineRenderer.SetPosition(1, endPoint);

            // Posicionar el flare en el punto final cuando es visible
            if (currentContactFlareInstance != null && currentContactFlareInstance.activeSelf)
            {
                currentContactFlareInstance.transform.position = endPoint;
                
                // Actualizar la apariencia del flare según el estado actual
                if (currentState == TracerState.Aiming && flareShown)
                {
                    // During aiming the flare settings are applied when contact shows it, so its
                    // particle system is restarted once, not every frame.
                    SetFlare(aimingColor, aimingFlareSize);
                }
                // Para PreFiring y Firing el flare se actualiza en SetState
            }
        }
    }

    void SetFlare(Color color, float size)
    {
        if (contactFlareParticleSystem != null)
        {
            // Detener la particle system
            contactFlareParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            
            // Configurar color y tamaño de las partículas
            var main = contactFlareParticleSystem.main;
            main.startColor = color;
            main.startSize = size;
            
            // Reproducir de nuevo
            contactFlareParticleSystem.Play();
        }
        
        // Alternativa: si es un SpriteRenderer
        if (contactFlareSpriteRenderer != null)
        {
            contactFlareSpriteRenderer.color = color;
            // Scale is relative to the aiming size. With the defaults, a firing size of 1.5 over 1
            // gives scale 1.5, and a size of 0 collapses the sprite.
            Vector3 flareScale = Vector3.one * (size / aimingFlareSize); // Escalar basado en el tamaño original
            contactFlareSpriteRenderer.transform.localScale = flareScale;
        }
    }

    IEnumerator BlinkLaser(bool fadeIn, Color color, float width, float flareSize)
    {
        // A fade-in blink ends with the line and flare on. A fade-out blink ends with both off.
        if (fadeIn) yield return new WaitForSeconds(blinkDuration); // Espera inicial para que se vea el estado anterior

        // Simulación de parpadeos al prender
        lineRenderer.enabled = true;
        if (currentContactFlareInstance != null) currentContactFlareInstance.SetActive(true);
        
        // Configurar tanto el color como el tamaño del flare
        SetFlare(color, flareSize);
        lineRenderer.startColor = color;
        lineRenderer.endColor = color;
        lineRenderer.startWidth = width;
        lineRenderer.endWidth = width;
        yield return new WaitForSeconds(blinkDuration);

        // Simulación de parpadeos al apagar
        lineRenderer.enabled = false;
        if (currentContactFlareInstance != null) currentContactFlareInstance.SetActive(false);
        yield return new WaitForSeconds(blinkDuration);
        
        lineRenderer.enabled = true; 
        if (currentContactFlareInstance != null) currentContactFlareInstance.SetActive(true);
        if (!fadeIn)
        {
            yield return new WaitForSeconds(blinkDuration);
            lineRenderer.enabled = false;
            if (currentContactFlareInstance != null) currentContactFlareInstance.SetActive(false);
        }

        blinkCoroutine = null;
    }

    // Corrutina para el "calentamiento" final
    IEnumerator FireWarningFlash()
    {
        float flashInterval = 0.1f;
        Color warningColor = firingColor; // Usar siempre firingColor (rojo)
        // Each channel is scaled without clamping. Pure red (1,0,0) becomes (1.5,0,0).
        Color intensifiedColor = new Color(firingColor.r * 1.5f, firingColor.g * 0.5f, firingColor.b * 0.5f, 1f); // Rojo más intenso
        while (currentState == TracerState.PreFiring)
        {
            // Destello más intenso y grande del flare
            SetFlare(intensifiedColor, firingFlareSize * 1.2f);
            // Each 0.1 s cycle is 0.03 s bright and large, then 0.07 s normal. The loop ends once
            // the state leaves PreFiring.
            yield return new WaitForSeconds(flashInterval * 0.3f); // Destello muy breve
            
            // Vuelta al estado normal
            SetFlare(warningColor, firingFlareSize);
            yield return new WaitForSeconds(flashInterval * 0.7f);
        }
        blinkCoroutine = null;
    }

    void PickNewPatrolTarget()
    {
        // Normalizing puts the point exactly patrolRadius away. If the random point is the origin,
        // normalized gives zero and the target is the current position.
        Vector2 randomPatrolPoint = Random.insideUnitCircle.normalized * patrolRadius;
        patrolTargetPosition = transform.position + (Vector3)randomPatrolPoint;

        Vector3 viewportPos = Camera.main.WorldToViewportPoint(patrolTargetPosition);
        // Keeps the patrol target inside the middle 80% of the view on both axes.
        viewportPos.x = Mathf.Clamp(viewportPos.x, 0.1f, 0.9f);
        viewportPos.y = Mathf.Clamp(viewportPos.y, 0.1f, 0.9f);
        patrolTargetPosition = Camera.main.ViewportToWorldPoint(viewportPos);
    }

    // Rota el tracer suavemente hacia el jugador
    void HandleRotation()
    {
        // No rotar durante fase de Firing o PreFiring - mantener dirección fija
        if (currentState == TracerState.Firing || currentState == TracerState.PreFiring)
            return;
            
        // En los demás estados, rotar lentamente hacia el jugador
        if (playerTransform != null)
        {
            Vector2 direction = playerTransform.position - transform.position;
            // The 90 degree offset makes the local up axis, not the right axis, point at the
            // player.
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90f;
            Quaternion targetRotation = Quaternion.AngleAxis(angle, Vector3.forward);
            // Closes about 5 × deltaTime of the remaining angle each frame, so turning eases out
            // as it nears the target.
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * 5f);
        }
    }

    void CalculateEntryPosition()
    {
        Vector3 viewportPos = Camera.main.WorldToViewportPoint(transform.position);
        float roundedX = Mathf.Round(viewportPos.x);
        float roundedY = Mathf.Round(viewportPos.y);

        // The axis farther from the viewport centre picks the edge. For viewport (1.3, 0.6), 0.8
        // exceeds 0.1, so x rounds to 1: right edge, y clamped to 0.6, then moved screenEdgeBuffer
        // inward.
        if (Mathf.Abs(viewportPos.x - 0.5f) > Mathf.Abs(viewportPos.y - 0.5f))
        {
            entryTargetPosition = Camera.main.ViewportToWorldPoint(new Vector3(roundedX == 0 ? 0 : 1, Mathf.Clamp(viewportPos.y, 0.1f, 0.9f), viewportPos.z));
            // The buffer is applied in world units after converting, so it does not depend on the
            // camera size.
            entryTargetPosition.x += (roundedX == 0) ? screenEdgeBuffer : -screenEdgeBuffer;
        }
        else
        {
            entryTargetPosition = Camera.main.ViewportToWorldPoint(new Vector3(Mathf.Clamp(viewportPos.x, 0.1f, 0.9f), roundedY == 0 ? 0 : 1, viewportPos.z));
            entryTargetPosition.y += (roundedY == 0) ? screenEdgeBuffer : -screenEdgeBuffer;
        }
    }

    void FireProjectile()
    {
        // The flag is reset only on entering Aiming, so at most one projectile spawns per attack
        // cycle.
        if (hasFired || laserProjectilePrefab == null) return;
        hasFired = true;

        Vector3 firePosition = transform.position;
        // Using lockedDirection as the up vector aligns the projectile's up axis with the shot,
        // matching how the tracer itself is rotated.
        Quaternion projectileRotation = Quaternion.LookRotation(Vector3.forward, lockedDirection);
        GameObject projectileGO = Instantiate(laserProjectilePrefab, firePosition, projectileRotation);
        // Obtener el Rigidbody2D del proyectil
        Rigidbody2D rb = projectileGO.GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            // Without a Rigidbody2D the projectile is spawned but does not move.
            rb.linearVelocity = lockedDirection * projectileSpeed;
        }
    }
    
    void CreateLaserTrigger()
    {
        Vector3 firePosition = lineRenderer.GetPosition(0);
        Vector3 hitPos = lineRenderer.GetPosition(1);
        
        currentLaserTriggerInstance = Instantiate(laserTriggerPrefab, firePosition, Quaternion.identity);
        LaserTriggerInfo triggerInfo = currentLaserTriggerInstance.GetComponent<LaserTriggerInfo>();
        if(triggerInfo != null) triggerInfo.owner = this;

        // Length and orientation come from the beam segment. The trigger is centred on it and
        // rotated so its local up runs along it.
        Vector3 toHit = hitPos - firePosition;
        float laserLength = toHit.magnitude;
        currentLaserTriggerInstance.transform.up = toHit.normalized;
        currentLaserTriggerInstance.transform.position = firePosition + toHit / 2;

        CapsuleCollider2D capsule = currentLaserTriggerInstance.GetComponent<CapsuleCollider2D>();
        if (capsule != null)
        {
            // The capsule's y size spans the beam because its up axis was aligned to it. The x
            // size keeps the prefab's thickness.
            capsule.size = new Vector2(capsule.size.x, laserLength);
        }
    }

    // Devuelve duración con una variación (-/+) para desincronizar y hacer irregular el combate
    float GetVariedDuration(float baseDuration, float variation)
    {
        // Uniform in the range base ± variation. The default aim of 1.5 ± 0.4 gives 1.1 to 1.9 s.
        return baseDuration + Random.Range(-variation, variation);
    }
    
    // MÉTODOS PARA SISTEMA DE COORDINACIÓN
    
    /// <summary>
    /// Verifica si el tracer está listo para disparar (ya terminó su aiming)
    /// </summary>
    public bool IsReadyToFire()
    {
        // True only in the window between the aim timer first running out and permission being
        // granted.
        return currentState == TracerState.Aiming && 
               hasRequestedFirePermission && 
               isWaitingForFirePermission;
    }
    
    /// <summary>
    /// Obtiene el estado actual del tracer
    /// </summary>
    public TracerState GetCurrentState()
    {
        return currentState;
    }
    
    /// <summary>
    /// Verifica si está esperando permiso para disparar
    /// </summary>
    public bool IsWaitingForPermission()
    {
        return isWaitingForFirePermission;
    }
    
    /// <summary>
    /// Coroutine que maneja la intensidad del VFX durante la fase de aiming
    /// </summary>
    System.Collections.IEnumerator ManageAimingVFXIntensity()
    {
        // This starts right after phaseTimer is set in SetState, so it holds this cycle's varied
        // aim duration.
        float originalAimDuration = phaseTimer; // Guardar la duración original de aiming
        
        while (currentState == TracerState.Aiming && phaseTimer > 0f)
        {
            // Calcular el progreso del aiming (0 = inicio, 1 = listo para disparar)
            float aimingProgress = 1f - (phaseTimer / originalAimDuration);
            
            // Calcular intensidad basada en el progreso y tiempo configurado
            UpdateVFXIntensity(aimingProgress);
            
            yield return null; // Esperar al siguiente frame
        }
    }
    
    /// <summary>
    /// Actualiza la intensidad del VFX basada en el progreso del aiming
    /// </summary>
    void UpdateVFXIntensity(float progress)
    {
        // Calcular intensidad multiplicadora
        float intensity = 1f; // Intensidad base
        
        // Solo aplicar intensificación si estamos en los últimos segundos
        float timeThreshold = Mathf.Max(0f, 1f - (intensityStartTime / baseAimDuration));
        
        if (progress >= timeThreshold)
        {
            // Calcular intensidad adicional (de 0 a maxIntensityMultiplier)
            float additionalProgress = (progress - timeThreshold) / (1f - timeThreshold);
            intensity = Mathf.Lerp(1f, maxIntensityMultiplier, additionalProgress);
        }
        
        // Aplicar intensidad al VFX de intensity
        if (currentAimingIntensityVFXInstance != null)
        {
            ParticleSystem[] particleSystems = currentAimingIntensityVFXInstance.GetComponentsInChildren<ParticleSystem>();
            // The prefab's systems keep the base values, so each frame scales those instead of the
            // values already scaled last frame.
            ParticleSystem[] baseSystems = aimingIntensityVFX.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < particleSystems.Length; i++)
            {
                ParticleSystem ps = particleSystems[i];
                var main = ps.main;
                var emission = ps.emission;
                
                // Intensificar el emission rate y size
                emission.rateOverTime = baseSystems[i].emission.rateOverTime.constant * intensity;
                // Only constant start sizes are scaled. Curve or random modes are left as they
                // are.
                if (main.startSize.mode == ParticleSystemCurveMode.Constant)
                {
                    main.startSize = baseSystems[i].main.startSize.constant * intensity;
                }
            }
        }
        
        // Pulsar el aura cada vez más rápido conforme avanza el aiming
        if (currentAimingAuraVFXInstance != null)
        {
            // The pulse speeds up from a 2 s period at the start of aiming to about 0.67 s at the
            // end.
            float pulseSpeed = Mathf.Lerp(1f, 3f, progress);
            // The sine is remapped to 0..1, so the aura scale swings between 0.8 and 1.2.
            float auraScale = Mathf.Lerp(0.8f, 1.2f, Mathf.Sin(Time.time * pulseSpeed * Mathf.PI) * 0.5f + 0.5f);
            currentAimingAuraVFXInstance.transform.localScale = Vector3.one * auraScale;
        }
    }
}
