using UnityEngine;

/// <summary>
/// Helper para crear automáticamente el TracerFireCoordinator en la escena si no existe.
/// </summary>
public class AutoCreateTracerCoordinator : MonoBehaviour 
{
    [Header("Settings")]
    [Tooltip("Si es true, crea automáticamente el coordinator al iniciar.")]
    [SerializeField] private bool autoCreate = true;
    
    [Tooltip("Configuración del coordinator a crear.")]
    [SerializeField] private float minimumFireInterval = 0.8f;
    [SerializeField] private bool prioritizeClosest = true;
    
    /// <summary>
    /// Runs in Awake so the coordinator exists before other components ask for the Instance in
    /// Start.
    /// </summary>
    private void Awake()
    {
        if (autoCreate && TracerFireCoordinator.Instance == null)
        {
            CreateTracerCoordinator();
        }
    }
    
    private void CreateTracerCoordinator()
    {
        // Crear nuevo GameObject
        GameObject coordinatorGO = new GameObject("TracerFireCoordinator");
        
        // Añadir el componente
        TracerFireCoordinator coordinator = coordinatorGO.AddComponent<TracerFireCoordinator>();
        
        // Configurar parámetros usando reflexión (ya que los campos son privados)
        var type = typeof(TracerFireCoordinator);
        // The fields are looked up by name, so renaming them in TracerFireCoordinator silently
        // skips the setting and leaves its defaults in place.
        var intervalField = type.GetField("minimumFireInterval", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        var closestField = type.GetField("prioritizeClosest", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        
        // This runs after AddComponent, so the coordinator's own Awake has already run with its
        // default values before these are written.
        if (intervalField != null)
            intervalField.SetValue(coordinator, minimumFireInterval);
            
        if (closestField != null)
            closestField.SetValue(coordinator, prioritizeClosest);
        
        Debug.Log($"[AutoCreateTracerCoordinator] TracerFireCoordinator creado automáticamente con intervalo: {minimumFireInterval}s, prioridad por cercanía: {prioritizeClosest}");
    }
    
    /// <summary>
    /// Método para crear el coordinator manualmente desde el inspector o código.
    /// </summary>
    [ContextMenu("Force Create Coordinator")]
    public void ForceCreateCoordinator()
    {
        // Only one coordinator is allowed, whether it is created automatically or by hand.
        if (TracerFireCoordinator.Instance != null)
        {
            Debug.LogWarning("[AutoCreateTracerCoordinator] Ya existe un TracerFireCoordinator en la escena.");
            return;
        }
        
        CreateTracerCoordinator();
    }
}
