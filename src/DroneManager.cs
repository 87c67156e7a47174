/*
 * Keeps a set of orbiting drone objects in step with the player's drone level held in PlayerStats.
 * Start and every Update that sees a changed level call RefreshDrones. RefreshDrones maps the
 * level to a target count, spawns or destroys drones to match, then pushes the current stats into
 * each one. The activeDrones list holds the spawned controllers and is shared by spawning,
 * removal, configuration, cleanup and the external death notice. A drone's slot index picks its
 * angle from dronePositionAngles, so that array also caps how many drones can exist.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Because of this attribute, the GetComponent call in Awake can rely on PlayerStats being present
/// on the same object.
/// </summary>
[RequireComponent(typeof(PlayerStats))]
public class DroneManager : MonoBehaviour
{
    [Header("Prefabs de Drones")]
    [Tooltip("El prefab del drone que se instanciará.")]
    [SerializeField] private GameObject dronePrefab;
    
    [Header("Configuración de Posicionamiento")]
    [Tooltip("Posiciones relativas donde aparecerán los drones (en ángulos).")]
    [SerializeField] private float[] dronePositionAngles = { 45f, -45f, 135f }; // Máximo 3 drones

    [Header("Referencias")]
    [Tooltip("Transform del jugador al que seguirán los drones.")]
    [SerializeField] private Transform playerTransform;
    
    private PlayerStats playerStats;
    /// <summary>
    /// Controllers in creation order. RemoveExcessDrones trims from the end of this list.
    /// </summary>
    private List<DroneController> activeDrones = new List<DroneController>();
    /// <summary>
    /// Starts at -1 so that no real level matches the cached value before the first RefreshDrones
    /// runs.
    /// </summary>
    private int lastDroneLevel = -1;

    void Awake()
    {
        playerStats = GetComponent<PlayerStats>();
        if (playerTransform == null)
        {
            // With no transform assigned, the drones follow the object carrying this manager.
            playerTransform = transform;
        }
    }

    void Start()
    {
        RefreshDrones();
    }

    void Update()
    {
        // Verificar si el nivel de drones cambió
        if (playerStats != null && playerStats.droneLevel != lastDroneLevel)
        {
            // Only droneLevel is compared here, so a change to droneSystemUnlocked alone is picked
            // up on the next level change or on an explicit RefreshDrones call.
            RefreshDrones();
        }
    }

    public void RefreshDrones()
    {
        if (playerStats == null) return;

        // The level is cached before any spawning, so Update does not call RefreshDrones again for
        // the same level.
        lastDroneLevel = playerStats.droneLevel;
        int targetDroneCount = GetTargetDroneCount();

        Debug.Log($"<color=yellow>DroneManager: Refrescando drones. Nivel: {playerStats.droneLevel}, Target Count: {targetDroneCount}, Current Count: {activeDrones.Count}</color>");

        // Ajustar el número de drones activos
        if (targetDroneCount > activeDrones.Count)
        {
            // Spawnear drones adicionales
            int dronesToSpawn = targetDroneCount - activeDrones.Count;
            SpawnDrones(dronesToSpawn);
        }
        else if (targetDroneCount < activeDrones.Count)
        {
            // Remover drones excedentes
            int dronesToRemove = activeDrones.Count - targetDroneCount;
            RemoveExcessDrones(dronesToRemove);
        }

        // Actualizar configuración de todos los drones activos
        UpdateDroneConfigurations();
    }

    private int GetTargetDroneCount()
    {
        // Negative levels fall here too, so the switch below only sees levels of 1 or more.
        if (!playerStats.droneSystemUnlocked || playerStats.droneLevel <= 0)
        {
            Debug.Log($"<color=orange>DroneManager: Sistema no desbloqueado o nivel 0. Unlocked: {playerStats.droneSystemUnlocked}, Level: {playerStats.droneLevel}</color>");
            return 0;
        }

        // Mapear niveles a cantidad de drones: Nivel 1 = 1 drone, Nivel 2 = 1 drone mejorado, Nivel 3 = 2 drones, Nivel 4 = 3 drones
        int count;
        switch (playerStats.droneLevel)
        {
            case 1:
                count = 1; // Nivel 1: Un solo drone
                Debug.Log($"<color=cyan>DroneManager: Nivel 1 - Target Count: {count} (Un solo drone)</color>");
                break;
            case 2:
                // Same count as level 1, so no spawn happens. The difference reaches the drone
                // only through UpdateConfiguration.
                count = 1; // Nivel 2: 1 drone mejorado
                Debug.Log($"<color=cyan>DroneManager: Nivel 2 - Target Count: {count} (Un drone mejorado)</color>");
                break;
            case 3:
                count = 2; // Nivel 3: 2 drones
                Debug.Log($"<color=lime>DroneManager: Nivel 3 - Target Count: {count} (¡DOS DRONES!)</color>");
                break;
            case 4:
                count = 3; // Nivel 4: 3 drones
                Debug.Log($"<color=purple>DroneManager: Nivel 4 - Target Count: {count} (Tres drones)</color>");
                break;
            default:
                // Para niveles superiores, usar el nivel - 1 pero limitado por el número de posiciones disponibles
                count = Mathf.Min(playerStats.droneLevel - 1, dronePositionAngles.Length);
                Debug.Log($"<color=magenta>DroneManager: Nivel {playerStats.droneLevel} - Target Count: {count} (Cálculo automático)</color>");
                break;
        }
        
        return count;
    }

    private void SpawnDrones(int count)
    {
        if (dronePrefab == null)
        {
            Debug.LogError("DroneManager: dronePrefab es null! No se pueden spawnear drones.");
            return;
        }

        for (int i = 0; i < count; i++)
        {
            // Calcular la próxima posición: el primer índice que ningún drone activo ocupa, así un
            // hueco dejado por OnDroneDestroyed se vuelve a llenar
            int droneIndex = 0;
            while (activeDrones.Exists(d => d != null && d.DroneIndex == droneIndex)) droneIndex++;
            // The index is the lowest slot no live drone holds. With drones at 0 and 2 the new one
            // takes 1. With every slot taken the loop stops, leaving the count below the target.
            if (droneIndex >= dronePositionAngles.Length)
            {
                Debug.LogWarning($"DroneManager: No hay más posiciones de drone definidas. Máximo: {dronePositionAngles.Length}");
                break;
            }

            float angle = dronePositionAngles[droneIndex];
            
            // Calcular posición inicial del drone
            Vector3 dronePosition = new Vector3(
                Mathf.Cos(angle * Mathf.Deg2Rad) * playerStats.droneOrbitRadius,
                Mathf.Sin(angle * Mathf.Deg2Rad) * playerStats.droneOrbitRadius,
                0f
            );
            
            // Instanciar el drone
            Vector3 worldPosition = playerTransform.position + dronePosition;
            // The offset lies on the XY plane. Example: angle 45 and radius 2 give about (1.41,
            // 1.41) from the player.
            GameObject droneObj = Instantiate(dronePrefab, worldPosition, Quaternion.identity);
            
            // Configurar el DroneController
            DroneController droneController = droneObj.GetComponent<DroneController>();
            if (droneController != null)
            {
                // The controller is added to the list only after Initialize receives its angle and
                // slot.
                droneController.Initialize(playerTransform, angle, droneIndex);
                activeDrones.Add(droneController);
                Debug.Log($"<color=green>Drone {droneIndex + 1} spawneado en ángulo {angle}°</color>");
            }
            else
            {
                Debug.LogError("DroneManager: El prefab del drone no tiene DroneController!");
                // A prefab without a DroneController is destroyed at once, so it never counts
                // toward activeDrones.
                Destroy(droneObj);
            }
        }
    }

    private void RemoveExcessDrones(int count)
    {
        // Removes the most recently added drones first, whatever their slot indices. The Count
        // check stops early if the list runs out.
        for (int i = 0; i < count && activeDrones.Count > 0; i++)
        {
            int lastIndex = activeDrones.Count - 1;
            DroneController drone = activeDrones[lastIndex];
            activeDrones.RemoveAt(lastIndex);
            
            if (drone != null)
            {
                Debug.Log($"<color=red>Removiendo drone {lastIndex + 1}</color>");
                // The entry is already out of the list, so a later Exists scan in SpawnDrones
                // treats that slot as free.
                Destroy(drone.gameObject);
            }
        }
    }

    private void UpdateDroneConfigurations()
    {
        for (int i = 0; i < activeDrones.Count; i++)
        {
            if (activeDrones[i] != null)
            {
                // Runs after every refresh, even when the count did not change, so level-only
                // upgrades still reach each drone.
                activeDrones[i].UpdateConfiguration(playerStats);
            }
        }
    }

    // Limpiar drones cuando se destruye este componente
    void OnDestroy()
    {
        // Drones are spawned without a parent, so they would outlive this manager unless they are
        // destroyed here.
        foreach (DroneController drone in activeDrones)
        {
            if (drone != null)
            {
                Destroy(drone.gameObject);
            }
        }
        activeDrones.Clear();
    }

    // Método público para obtener todos los drones activos (útil para otros sistemas)
    public List<DroneController> GetActiveDrones()
    {
        // Returns a new list, so callers can't add or remove entries in the internal one.
        return new List<DroneController>(activeDrones);
    }

    // Método para notificar cuando un drone específico muere
    public void OnDroneDestroyed(DroneController drone)
    {
        // The freed slot is not refilled until RefreshDrones runs again, for example on the next
        // level change.
        if (activeDrones.Contains(drone))
        {
            activeDrones.Remove(drone);
            Debug.Log($"<color=orange>Drone removido de la lista activa</color>");
        }
    }
}
