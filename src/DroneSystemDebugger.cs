/*
 * Inspects and forces the state of the drone companion system at runtime, through hotkeys,
 * context-menu entries and an on-screen panel. Start caches the scene's PlayerStats and
 * DroneManager once, and later actions read those cached references rather than searching again.
 * RunDiagnosis gathers four sections into one StringBuilder and logs it as a single entry: player
 * stats, drone manager, meta progression and upgrade asset. The level actions either set
 * PlayerStats directly or write the upgrade level to PlayerPrefs and then ask PlayerStats to
 * reapply permanent upgrades.
 */
using UnityEngine;

public class DroneSystemDebugger : MonoBehaviour
{
    [Header("Debug Controls")]
    [SerializeField] private bool enableDetailedLogging = true;
    [SerializeField] private KeyCode debugKey = KeyCode.D;
    [SerializeField] private KeyCode setLevel1Key = KeyCode.Alpha1;
    [SerializeField] private KeyCode setLevel2Key = KeyCode.Alpha2;
    [SerializeField] private KeyCode setLevel3Key = KeyCode.Alpha3;
    [SerializeField] private KeyCode setLevel4Key = KeyCode.Alpha4;
    [SerializeField] private KeyCode refreshKey = KeyCode.R;
    
    /// <summary>
    /// These are filled only once, in Start. If either object appears later, or is destroyed, the
    /// field is not refreshed and the actions report that object as missing.
    /// </summary>
    private PlayerStats playerStats;
    private DroneManager droneManager;
    
    private void Start()
    {
        playerStats = FindObjectOfType<PlayerStats>();
        droneManager = FindObjectOfType<DroneManager>();
        
        if (enableDetailedLogging)
        {
            Debug.Log("<color=cyan>=== DRONE SYSTEM DEBUGGER INICIADO ===</color>");
            // The method is named by a string, so renaming LogStatus breaks this call without a
            // compile error. The first call comes after 2 seconds, then every 3 seconds.
            // Scheduling happens only here, so turning logging on later does not start it.
            InvokeRepeating("LogStatus", 2f, 3f);
        }
    }
    
    private void Update()
    {
        // GetKeyDown is true only on the frame the key goes down, so holding a key runs each
        // action once.
        if (Input.GetKeyDown(debugKey))
        {
            RunDiagnosis();
        }
        
        // Comandos de debug rápido
        if (Input.GetKeyDown(setLevel1Key)) SetDroneLevel(1);
        if (Input.GetKeyDown(setLevel2Key)) SetDroneLevel(2);
        if (Input.GetKeyDown(setLevel3Key)) SetDroneLevel(3);
        if (Input.GetKeyDown(setLevel4Key)) SetDroneLevel(4);
        if (Input.GetKeyDown(refreshKey)) RefreshDrones();
    }
    
    [ContextMenu("Ejecutar Diagnóstico Completo")]
    public void RunDiagnosis()
    {
        System.Text.StringBuilder report = new System.Text.StringBuilder();
        report.AppendLine("🤖 === DIAGNÓSTICO DE SISTEMA DE DRONES ===");
        
        // 1. Verificar PlayerStats
        DiagnosePlayerStats(report);
        
        // 2. Verificar DroneManager
        DiagnoseDroneManager(report);
        
        // 3. Verificar MetaProgression
        DiagnoseMetaProgression(report);
        
        // 4. Verificar el UpgradeAsset
        DiagnoseUpgradeAsset(report);
        
        // All sections are appended first and logged together, so the report lands as one console
        // entry even when a section stops early on a missing object.
        Debug.Log(report.ToString());
    }
    
    private void DiagnosePlayerStats(System.Text.StringBuilder report)
    {
        report.AppendLine("\n📊 === PLAYER STATS ===");
        
        // Returning here ends only this section; RunDiagnosis still runs the following sections on
        // the same builder.
        if (playerStats == null)
        {
            report.AppendLine("❌ ERROR: PlayerStats no encontrado");
            return;
        }
        
        report.AppendLine($"✅ PlayerStats encontrado");
        report.AppendLine($"   droneSystemUnlocked: {playerStats.droneSystemUnlocked}");
        report.AppendLine($"   droneLevel: {playerStats.droneLevel}");
        report.AppendLine($"   droneOrbitRadius: {playerStats.droneOrbitRadius}");
        report.AppendLine($"   droneDamage: {playerStats.droneDamage}");
        report.AppendLine($"   droneFireRate: {playerStats.droneFireRate}");
    }
    
    private void DiagnoseDroneManager(System.Text.StringBuilder report)
    {
        report.AppendLine("\n🤖 === DRONE MANAGER ===");
        
        if (droneManager == null)
        {
            report.AppendLine("❌ ERROR: DroneManager no encontrado");
            return;
        }
        
        report.AppendLine("✅ DroneManager encontrado");
        
        // Acceder a los drones activos
        var activeDrones = droneManager.GetActiveDrones();
        report.AppendLine($"   Drones activos: {activeDrones.Count}");
        
        for (int i = 0; i < activeDrones.Count; i++)
        {
            var drone = activeDrones[i];
            // Unity's overloaded null check is also true for destroyed objects, so a drone that
            // was destroyed while still listed prints as NULL.
            if (drone != null)
            {
                report.AppendLine($"   Drone {i+1}: ✅ {drone.name}");
            }
            else
            {
                report.AppendLine($"   Drone {i+1}: ❌ NULL");
            }
        }
        
        // Verificar configuración calculada
        if (droneManager != null)
        {
            // Usar reflexión para acceder al método privado (solo para debug)
            var method = droneManager.GetType().GetMethod("GetTargetDroneCount", 
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // GetMethod with NonPublic and Instance finds only a non-public instance method with
            // exactly this name. If that method is renamed or made public, method is null and the
            // target count line is left out without notice. PlayerStats is also required because
            // the line prints its droneLevel.
            if (method != null && playerStats != null)
            {
                try
                {
                    // Passing null as the arguments matches only a parameterless method, and the
                    // cast assumes an int return; a mismatch throws and is caught below.
                    int targetCount = (int)method.Invoke(droneManager, null);
                    report.AppendLine($"   Target count (nivel {playerStats.droneLevel}): {targetCount}");
                }
                catch (System.Exception e)
                {
                    // Exceptions thrown inside the invoked method arrive wrapped in
                    // TargetInvocationException, so the original message is in InnerException
                    // rather than in Message.
                    report.AppendLine($"   Error calculando target count: {e.Message}");
                }
            }
        }
    }
    
    private void DiagnoseMetaProgression(System.Text.StringBuilder report)
    {
        report.AppendLine("\n💾 === META PROGRESSION ===");
        
        if (MetaProgressionManager.Instance == null)
        {
            report.AppendLine("❌ ERROR: MetaProgressionManager.Instance es null");
            return;
        }
        
        report.AppendLine("✅ MetaProgressionManager disponible");
        
        // This id string must equal the upgradeID searched for in DiagnoseUpgradeAsset and the
        // suffix of the PlayerPrefs key written by the force, test and reset actions.
        int currentLevel = MetaProgressionManager.Instance.GetUpgradeLevel("drone_companion_system");
        bool isPurchased = MetaProgressionManager.Instance.IsUpgradePurchased("drone_companion_system");
        
        report.AppendLine($"   Nivel actual upgrade: {currentLevel}");
        report.AppendLine($"   IsUpgradePurchased: {isPurchased}");
        
        // Verificar monedas
        CurrencyCollection collection = MetaProgressionManager.Instance.LoadAllCurrencies();
        report.AppendLine($"   Monedas disponibles: {collection.ToString()}");
    }
    
    private void DiagnoseUpgradeAsset(System.Text.StringBuilder report)
    {
        report.AppendLine("\n🔧 === UPGRADE ASSET ===");
        
        // Buscar el asset entre los objetos cargados
        var allUpgrades = Resources.FindObjectsOfTypeAll<PermanentUpgradeData>();
        PermanentUpgradeData droneUpgrade = null;
        
        // FindObjectsOfTypeAll sees only objects already loaded in memory, so an asset that has
        // not been loaded reports as not found. When several objects match the id, the first one
        // found is used.
        foreach (var upgrade in allUpgrades)
        {
            if (upgrade.upgradeID == "drone_companion_system")
            {
                droneUpgrade = upgrade;
                break;
            }
        }
        
        if (droneUpgrade == null)
        {
            report.AppendLine("❌ ERROR: Asset de Drone_Companion no encontrado");
            return;
        }
        
        report.AppendLine($"✅ Asset encontrado: {droneUpgrade.name}");
        report.AppendLine($"   upgradeID: '{droneUpgrade.upgradeID}'");
        report.AppendLine($"   MaxLevel: {droneUpgrade.MaxLevel}");
        
        // HasLevels guards the loop. Each entry prints its own level field rather than the list
        // index, and a missing cost prints NULL instead of throwing.
        if (droneUpgrade.HasLevels)
        {
            for (int i = 0; i < droneUpgrade.levels.Count; i++)
            {
                var level = droneUpgrade.levels[i];
                report.AppendLine($"   Nivel {level.level}: {level.levelDescription}");
                report.AppendLine($"     Costo: {(level.cost != null ? level.cost.ToString() : "NULL")}");
                report.AppendLine($"     Tipo: {level.levelUpgradeType}, Valor: {level.effectValue}");
            }
        }
    }
    
    /// <summary>
    /// The context menu cannot pass an argument, so its entry calls this with level 1.
    /// </summary>
    [ContextMenu("Set Drone Level 1")]
    public void SetDroneLevel1() => SetDroneLevel(1);

    public void SetDroneLevel(int level)
    {
        if (playerStats == null)
        {
            Debug.LogError("❌ PlayerStats no encontrado");
            return;
        }
        
        // Marks the system unlocked before setting the level, so forcing a level from a locked
        // state also unlocks it. No range check is made here; the hotkeys and buttons only pass 1
        // to 4.
        playerStats.droneSystemUnlocked = true;
        playerStats.SetDroneLevel(level);
        Debug.Log($"🤖 <color=lime>Drone Level establecido a {level}!</color>");
    }
    
    [ContextMenu("Refresh Drones")]
    public void RefreshDrones()
    {
        if (droneManager == null)
        {
            Debug.LogError("❌ DroneManager no encontrado");
            return;
        }
        
        // Delegates to the manager's own refresh, since this class keeps no drone list.
        droneManager.RefreshDrones();
        Debug.Log("🤖 <color=cyan>Drones refrescados manualmente!</color>");
    }
    
    [ContextMenu("Force Unlock All Levels")]
    public void ForceUnlockAllLevels()
    {
        if (MetaProgressionManager.Instance == null)
        {
            Debug.LogError("❌ MetaProgressionManager no encontrado");
            return;
        }
        
        // Simular que el jugador tiene el nivel máximo
        PlayerPrefs.SetInt("UpgradeLevel_drone_companion_system", 4);
        // Save writes PlayerPrefs to disk at once, so the forced level 4 survives an abnormal exit
        // before the next automatic save.
        PlayerPrefs.Save();
        
        // Reaplicar upgrades
        if (playerStats != null)
        {
            // The level is written to PlayerPrefs directly, not through the manager.
            // ApplyPermanentUpgrades is then called so that PlayerStats is rebuilt after the
            // write; without a cached PlayerStats the value is only stored.
            playerStats.ApplyPermanentUpgrades();
        }
        
        Debug.Log("🤖 <color=lime>Todos los niveles de drones desbloqueados!</color>");
    }
    
    [ContextMenu("Test Level 3 Specifically")]
    public void TestLevel3Specifically()
    {
        if (MetaProgressionManager.Instance == null)
        {
            Debug.LogError("❌ MetaProgressionManager no encontrado");
            return;
        }
        
        // Forzar nivel 3 específicamente
        PlayerPrefs.SetInt("UpgradeLevel_drone_companion_system", 3);
        PlayerPrefs.Save();
        
        if (playerStats != null)
        {
            playerStats.ApplyPermanentUpgrades();
        }
        
        Debug.Log("🤖 <color=yellow>Nivel 3 de drones establecido - Deberías tener 2 drones</color>");
    }
    
    [ContextMenu("Reset Drone System")]
    public void ResetDroneSystem()
    {
        if (MetaProgressionManager.Instance == null)
        {
            Debug.LogError("❌ MetaProgressionManager no encontrado");
            return;
        }
        
        // Follows the same steps as the force and test actions, using level 0: write the key,
        // flush it, then reapply upgrades when PlayerStats is present.
        PlayerPrefs.SetInt("UpgradeLevel_drone_companion_system", 0);
        PlayerPrefs.Save();
        
        if (playerStats != null)
        {
            playerStats.ApplyPermanentUpgrades();
        }
        
        Debug.Log("🤖 <color=red>Sistema de drones reseteado</color>");
    }
    
    private void LogStatus()
    {
        // Re-checks the flag on every call because InvokeRepeating keeps firing after the flag is
        // turned off in the Inspector; turning it off only silences the output.
        if (!enableDetailedLogging || playerStats == null || droneManager == null) return;
        
        var activeDrones = droneManager.GetActiveDrones();
        Debug.Log($"🤖 Drone Status: Nivel={playerStats.droneLevel}, Activos={activeDrones.Count}, Desbloqueado={playerStats.droneSystemUnlocked}");
    }
    
    private void OnGUI()
    {
        if (!enableDetailedLogging) return;
        
        // The box spans y 140 to 320, which encloses the button rows at 170 and 200 and the labels
        // at 230, 250 and 270.
        GUI.Box(new Rect(10, 140, 320, 180), "Drone System Debugger");
        
        // GUI.Button returns true only for the click event, so each button runs its action once
        // per click even though OnGUI runs several times per frame.
        if (GUI.Button(new Rect(20, 170, 80, 20), "Diagnóstico"))
        {
            RunDiagnosis();
        }
        
        if (GUI.Button(new Rect(110, 170, 60, 20), "Refresh"))
        {
            RefreshDrones();
        }
        
        if (GUI.Button(new Rect(180, 170, 80, 20), "Unlock All"))
        {
            ForceUnlockAllLevels();
        }
        
        if (GUI.Button(new Rect(20, 200, 60, 20), "Level 1"))
        {
            SetDroneLevel(1);
        }
        
        if (GUI.Button(new Rect(90, 200, 60, 20), "Level 2"))
        {
            SetDroneLevel(2);
        }
        
        if (GUI.Button(new Rect(160, 200, 60, 20), "Level 3"))
        {
            SetDroneLevel(3);
        }
        
        if (GUI.Button(new Rect(230, 200, 60, 20), "Level 4"))
        {
            SetDroneLevel(4);
        }
        
        // The labels need both cached objects. droneFireRate prints with one decimal, so 1.234
        // shows as 1.2s.
        if (playerStats != null && droneManager != null)
        {
            var activeDrones = droneManager.GetActiveDrones();
            GUI.Label(new Rect(20, 230, 280, 20), $"Nivel: {playerStats.droneLevel} | Activos: {activeDrones.Count}");
            GUI.Label(new Rect(20, 250, 280, 20), $"Desbloqueado: {playerStats.droneSystemUnlocked}");
            GUI.Label(new Rect(20, 270, 280, 20), $"Daño: {playerStats.droneDamage} | Rate: {playerStats.droneFireRate:F1}s");
        }
    }
}
