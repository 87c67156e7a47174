using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Coordinador que controla qué tracer puede disparar en cada momento.
/// Script ligero que vigila a todos los tracers desde un objeto separado.
/// </summary>
public class TracerFireCoordinator : MonoBehaviour
{
    /// <summary>
    /// Lets only one tracer hold permission to fire at a time, with a minimum gap between shots
    /// from different tracers.
    /// </summary>
    [Header("Coordination Settings")]
    [Tooltip("Tiempo mínimo entre disparos de diferentes tracers (en segundos).")]
    [SerializeField] private float minimumFireInterval = 0.8f;
    
    [Tooltip("Si es true, prioriza al tracer más cercano al jugador.")]
    [SerializeField] private bool prioritizeClosest = true;

    // Singleton para acceso global
    public static TracerFireCoordinator Instance { get; private set; }
    
    // Variables de control
    private TracerMovement currentAuthorizedTracer = null;
    /// <summary>
    /// Starts far in the past so the very first request passes the interval check.
    /// </summary>
    private float lastFireTime = -999f;
    private Queue<TracerMovement> pendingTracers = new Queue<TracerMovement>();
    
    void Awake()
    {
        // Singleton pattern
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    /// <summary>
    /// Llamado por un tracer para pedir permiso para disparar.
    /// </summary>
    public bool RequestFirePermission(TracerMovement tracer)
    {
        if (tracer == null) return false;
        
        // Si ya tiene permiso actual, concederlo
        if (currentAuthorizedTracer == tracer)
        {
            // Repeated requests from the authorized tracer keep succeeding until it reports
            // completion or cancels.
            return true;
        }
        
        // Si no hay nadie autorizado Y ha pasado suficiente tiempo, conceder permiso
        if (currentAuthorizedTracer == null && Time.time >= lastFireTime + minimumFireInterval)
        {
            // Granting takes the tracer out of the queue, so it is never both authorized and
            // pending.
            GrantFirePermission(tracer);
            return true;
        }
        
        // Si hay alguien autorizado pero este está más cerca del jugador
        if (prioritizeClosest && currentAuthorizedTracer != null)
        {
            // A closer tracer takes over at once, without waiting for the interval; the displaced
            // tracer is not queued here.
            if (IsTracerCloserToPlayer(tracer, currentAuthorizedTracer))
            {
                // Cambiar prioridad si el nuevo tracer está más cerca
                currentAuthorizedTracer = null;
                GrantFirePermission(tracer);
                return true;
            }
        }
        
        // En cualquier otro caso, añadir a la cola y denegar permiso
        if (!pendingTracers.Contains(tracer))
        {
            // Duplicates are rejected, so each tracer waits in the queue at most once.
            pendingTracers.Enqueue(tracer);
        }
        
        return false;
    }
    
    /// <summary>
    /// Notifica que un tracer ha completado su disparo.
    /// </summary>
    public void NotifyFireCompleted(TracerMovement tracer)
    {
        if (currentAuthorizedTracer == tracer)
        {
            // The interval is counted from the end of a shot, not from when permission was
            // granted.
            lastFireTime = Time.time;
            currentAuthorizedTracer = null;
            
            // Procesar el siguiente tracer en la cola
            ProcessNextInQueue();
        }
    }
    
    /// <summary>
    /// Cancela el permiso de disparo de un tracer (en caso de muerte, etc.).
    /// </summary>
    public void CancelFireRequest(TracerMovement tracer)
    {
        if (currentAuthorizedTracer == tracer)
        {
            currentAuthorizedTracer = null;
            // Cancelling does not update lastFireTime, so the next tracer may be granted at once
            // if the previous interval has already passed.
            ProcessNextInQueue();
        }
        
        RemoveFromQueue(tracer);
    }
    
    /// <summary>
    /// Verifica si un tracer tiene permiso para disparar.
    /// </summary>
    public bool HasFirePermission(TracerMovement tracer)
    {
        return currentAuthorizedTracer == tracer;
    }
    
    private void GrantFirePermission(TracerMovement tracer)
    {
        currentAuthorizedTracer = tracer;
        RemoveFromQueue(tracer);
    }
    
    private void ProcessNextInQueue()
    {
        // Limpiar referencias nulas o desactivadas
        while (pendingTracers.Count > 0 && 
               (pendingTracers.Peek() == null || !pendingTracers.Peek().gameObject.activeInHierarchy))
        {
            // Destroyed or inactive tracers at the head are dropped so they cannot block the
            // queue.
            pendingTracers.Dequeue();
        }
        
        // Procesar siguiente si hay alguno válido Y ha pasado suficiente tiempo
        if (pendingTracers.Count > 0 && Time.time >= lastFireTime + minimumFireInterval)
        {
            // If the interval has not passed, nothing is dequeued; Update retries every frame
            // while no tracer is authorized.
            TracerMovement nextTracer = pendingTracers.Dequeue();
            if (nextTracer != null && nextTracer.gameObject.activeInHierarchy)
            {
                GrantFirePermission(nextTracer);
            }
        }
    }
    
    private void RemoveFromQueue(TracerMovement tracer)
    {
        // Queue has no removal by value, so the queue is rebuilt; this also drops null and
        // inactive entries.
        Queue<TracerMovement> newQueue = new Queue<TracerMovement>();
        
        while (pendingTracers.Count > 0)
        {
            TracerMovement currentTracer = pendingTracers.Dequeue();
            if (currentTracer != tracer && currentTracer != null && currentTracer.gameObject.activeInHierarchy)
            {
                newQueue.Enqueue(currentTracer);
            }
        }
        
        pendingTracers = newQueue;
    }
    
    private bool IsTracerCloserToPlayer(TracerMovement tracerA, TracerMovement tracerB)
    {
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player == null) 
        {
            // Without a tagged player, no tracer can take over from the authorized one.
            return false;
        }
        
        float distanceA = Vector3.Distance(tracerA.transform.position, player.transform.position);
        float distanceB = Vector3.Distance(tracerB.transform.position, player.transform.position);
        
        return distanceA < distanceB;
    }
    
    void Update()
    {
        // Limpieza periódica: si el tracer autorizado ha sido destruido, buscar siguiente
        if (currentAuthorizedTracer == null)
        {
            // A destroyed tracer compares equal to null through Unity's overloaded operator, so
            // this also recovers the slot when the authorized tracer dies without cancelling.
            ProcessNextInQueue();
        }
    }
    
    // Debug visual (opcional)
    void OnGUI()
    {
        // The overlay is drawn only in debug builds.
        if (!Debug.isDebugBuild) return;
        
        GUILayout.BeginArea(new Rect(10, 10, 300, 150));
        GUILayout.Label("<b>TracerFireCoordinator Debug</b>");
        GUILayout.Label($"Current Authorized: {(currentAuthorizedTracer ? currentAuthorizedTracer.name : "None")}");
        GUILayout.Label($"Pending Count: {pendingTracers.Count}");
        GUILayout.Label($"Last Fire Time: {lastFireTime:F2}");
        GUILayout.Label($"Can Fire In: {Mathf.Max(0, (lastFireTime + minimumFireInterval) - Time.time):F2}s");
        GUILayout.EndArea();
    }
}
