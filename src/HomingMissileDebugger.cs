/*
 * Inspects and exercises the homing missile ability at runtime. Start caches the PlayerStats and
 * PlayerShooting found in the scene once, and every other method uses those two references, so
 * objects created later are not seen. Keys, context menu entries and on-screen buttons lead to the
 * same three actions: a diagnosis that writes four sections into one StringBuilder and logs it as
 * one message, a forced unlock that sets the PlayerStats flag, and a test fire that calls a
 * private PlayerShooting method through reflection. Private members are found by name, so renaming
 * them yields NULL or not-found output, not compile errors.
 */
using UnityEngine;

[System.Serializable]
public class HomingMissileDebugger : MonoBehaviour
{
    [Header("Debug Controls")]
    [SerializeField] private bool enableDetailedLogging = true;
    [SerializeField] private KeyCode debugKey = KeyCode.H;
    [SerializeField] private KeyCode forceUnlockKey = KeyCode.U;
    [SerializeField] private KeyCode testFireKey = KeyCode.M;
    
    // Referencias
    private PlayerStats playerStats;
    private PlayerShooting playerShooting;

    void Start()
    {
        // Encontrar referencias
        playerStats = FindObjectOfType<PlayerStats>();
        playerShooting = FindObjectOfType<PlayerShooting>();
        
        if (enableDetailedLogging)
        {
            Debug.Log("<color=cyan>=== HOMING MISSILE DEBUGGER INICIADO ===</color>");
            // The repeating log is scheduled only if enableDetailedLogging is true when Start
            // runs; the first call comes after 2 s, then one every 5 s. Turning the flag on later
            // never starts it, and turning it off later only makes LogStatus return early.
            InvokeRepeating(nameof(LogStatus), 2f, 5f); // Log cada 5 segundos
        }
    }

    /// <summary>
    /// GetKeyDown is true only in the frame the key goes down, so holding a key runs its action
    /// once. If several keys go down in one frame, diagnosis, unlock and test fire run in that
    /// order, so a same-frame diagnosis reports the state before the unlock.
    /// </summary>
    void Update()
    {
        // Controles de debug
        if (Input.GetKeyDown(debugKey))
        {
            RunDiagnosis();
        }
        
        if (Input.GetKeyDown(forceUnlockKey))
        {
            ForceUnlockHomingMissiles();
        }
        
        if (Input.GetKeyDown(testFireKey))
        {
            TestFireHomingMissiles();
        }
    }

    [ContextMenu("Ejecutar Diagnóstico Completo")]
    public void RunDiagnosis()
    {
        var report = new System.Text.StringBuilder();
        report.AppendLine("🚀 === DIAGNÓSTICO DE HOMING MISSILES ===");
        
        // Each section is its own method and returns early on its own missing piece, so one
        // failure cuts only that section short and the others still run.
        DiagnosePlayerStats(report);
        DiagnosePlayerShooting(report);
        DiagnoseMetaProgression(report);
        DiagnoseUpgradeData(report);
        
        Debug.Log(report.ToString());
    }

    private void DiagnosePlayerStats(System.Text.StringBuilder report)
    {
        report.AppendLine("\n📊 === PLAYER STATS ===");
        
        if (playerStats == null)
        {
            report.AppendLine("❌ ERROR: PlayerStats no encontrado");
            return;
        }
        
        report.AppendLine("✅ PlayerStats encontrado");
        report.AppendLine($"   homingMissilesUnlocked: {playerStats.homingMissilesUnlocked}");
        report.AppendLine($"   homingMissileFireRate: {playerStats.homingMissileFireRate}s");
        
        // Verificar lista de upgrades permanentes
        var allUpgrades = playerStats.GetAllPermanentUpgrades();
        if (allUpgrades == null)
        {
            report.AppendLine("❌ ERROR: Lista de permanent upgrades es null");
            return;
        }
        
        report.AppendLine($"   Total permanent upgrades en lista: {allUpgrades.Count}");
        
        // Buscar específicamente Homing Missiles
        PermanentUpgradeData homingUpgrade = null;
        // Only an exact, case-sensitive match on the ID "Homing Missiles" counts, the first match
        // wins, and null entries are skipped.
        foreach (var upgrade in allUpgrades)
        {
            if (upgrade != null && upgrade.upgradeID == "Homing Missiles")
            {
                homingUpgrade = upgrade;
                break;
            }
        }
        
        if (homingUpgrade == null)
        {
            report.AppendLine("❌ ERROR: Upgrade 'Homing Missiles' no encontrado en la lista");
            return;
        }
        
        report.AppendLine("✅ Upgrade 'Homing Missiles' encontrado");
        report.AppendLine($"   upgradeID: '{homingUpgrade.upgradeID}'");
        report.AppendLine($"   upgradeName: '{homingUpgrade.upgradeName}'");
        report.AppendLine($"   upgradeType: {homingUpgrade.upgradeType}");
        report.AppendLine($"   abilityToUnlock: {homingUpgrade.abilityToUnlock}");
        report.AppendLine($"   HasLevels: {homingUpgrade.HasLevels}");
        report.AppendLine($"   MaxLevel: {homingUpgrade.MaxLevel}");
        
        // Verificar primer nivel
        if (homingUpgrade.HasLevels && homingUpgrade.levels.Count > 0)
        {
            // Only level index 0 is reported; any further levels are not shown.
            var firstLevel = homingUpgrade.levels[0];
            report.AppendLine($"   Nivel 1 - Tipo: {firstLevel.levelUpgradeType}");
            report.AppendLine($"   Nivel 1 - Habilidad: {firstLevel.abilityToUnlock}");
        }
    }

    private void DiagnosePlayerShooting(System.Text.StringBuilder report)
    {
        report.AppendLine("\n🔫 === PLAYER SHOOTING ===");
        
        if (playerShooting == null)
        {
            report.AppendLine("❌ ERROR: PlayerShooting no encontrado");
            return;
        }
        
        report.AppendLine("✅ PlayerShooting encontrado");
        
        // Verificar prefab y puntos de disparo via reflection
        var homingPrefab = GetPrivateField<GameObject>(playerShooting, "homingMissilePrefab");
        var firePoints = GetPrivateField<Transform[]>(playerShooting, "homingMissileFirePoints");
        var launchSFX = GetPrivateField<AudioClip>(playerShooting, "homingMissileLaunchSFX");
        
        // GetPrivateField returns null both for a field it cannot find and for an unassigned
        // field, so a NULL line here can mean either.
        report.AppendLine($"   homingMissilePrefab: {(homingPrefab != null ? "✅ Asignado" : "❌ NULL")}");
        
        if (firePoints == null)
        {
            report.AppendLine("   homingMissileFirePoints: ❌ NULL");
        }
        else
        {
            report.AppendLine($"   homingMissileFirePoints: ✅ Array con {firePoints.Length} elementos");
            for (int i = 0; i < firePoints.Length; i++)
            {
                var fp = firePoints[i];
                report.AppendLine($"     FirePoint[{i}]: {(fp != null ? "✅ " + fp.name : "❌ NULL")}");
            }
        }
        
        report.AppendLine($"   homingMissileLaunchSFX: {(launchSFX != null ? "✅ Asignado" : "❌ NULL")}");
    }

    private void DiagnoseMetaProgression(System.Text.StringBuilder report)
    {
        report.AppendLine("\n💾 === META PROGRESSION MANAGER ===");
        
        if (MetaProgressionManager.Instance == null)
        {
            report.AppendLine("❌ ERROR: MetaProgressionManager.Instance es null");
            return;
        }
        
        report.AppendLine("✅ MetaProgressionManager disponible");
        
        // Verificar estado del upgrade
        int homingLevel = MetaProgressionManager.Instance.GetUpgradeLevel("Homing Missiles");
        bool isPurchased = MetaProgressionManager.Instance.IsUpgradePurchased("Homing Missiles");
        
        report.AppendLine($"   Nivel actual: {homingLevel}");
        report.AppendLine($"   IsUpgradePurchased: {isPurchased}");
        
        // Verificar monedas
        var currencies = MetaProgressionManager.Instance.LoadAllCurrencies();
        report.AppendLine($"   Monedas disponibles: {currencies.ToString()}");
    }

    private void DiagnoseUpgradeData(System.Text.StringBuilder report)
    {
        report.AppendLine("\n🔧 === UPGRADE DATA ASSET ===");
        
        // Buscar el asset en Resources
        PermanentUpgradeData homingAsset = Resources.Load<PermanentUpgradeData>("HomingMissiles");
        
        // Resources.Load with "HomingMissiles" finds an asset only under that name in a Resources
        // folder. Otherwise FindObjectsOfTypeAll scans every PermanentUpgradeData already loaded
        // in memory, not just the scene, and takes the first one with the matching ID. An asset
        // not yet loaded is found by neither.
        if (homingAsset == null)
        {
            // Buscar en toda la escena
            var allAssets = Resources.FindObjectsOfTypeAll<PermanentUpgradeData>();
            foreach (var asset in allAssets)
            {
                if (asset.upgradeID == "Homing Missiles")
                {
                    homingAsset = asset;
                    break;
                }
            }
        }
        
        if (homingAsset == null)
        {
            report.AppendLine("❌ ERROR: Asset de Homing Missiles no encontrado");
            return;
        }
        
        report.AppendLine($"✅ Asset encontrado: {homingAsset.name}");
        report.AppendLine($"   upgradeID: '{homingAsset.upgradeID}'");
        report.AppendLine($"   abilityToUnlock: {homingAsset.abilityToUnlock}");
        
        if (homingAsset.HasLevels)
        {
            report.AppendLine($"   Tiene {homingAsset.levels.Count} niveles");
            
            if (homingAsset.levels.Count > 0)
            {
                var level1 = homingAsset.levels[0];
                report.AppendLine($"   Nivel 1 - Tipo: {level1.levelUpgradeType}");
                report.AppendLine($"   Nivel 1 - Habilidad: {level1.abilityToUnlock}");
                // The null-conditional and the fallback print NULL for a missing cost instead of
                // throwing.
                report.AppendLine($"   Nivel 1 - Costo: {level1.cost?.ToString() ?? "NULL"}");
            }
        }
    }

    /// <summary>
    /// Sets only the flag on the cached PlayerStats. No MetaProgressionManager method is called, so
    /// the level and purchase values in the diagnosis stay unchanged.
    /// </summary>
    [ContextMenu("Forzar Desbloqueo")]
    public void ForceUnlockHomingMissiles()
    {
        if (playerStats == null)
        {
            Debug.LogError("❌ PlayerStats no encontrado");
            return;
        }
        
        playerStats.homingMissilesUnlocked = true;
        Debug.Log("🚀 <color=lime>Homing Missiles forzadamente desbloqueado!</color>");
    }

    /// <summary>
    /// GetMethod searches non-public instance methods only, so a public or renamed
    /// FireHomingMissiles lands in the not-found branch. Invoke passes no arguments, so a version
    /// with parameters throws. An exception raised inside the method arrives wrapped in
    /// TargetInvocationException, and the catch logs that wrapper's message, with the original
    /// error in InnerException.
    /// </summary>
    [ContextMenu("Test Fire")]
    public void TestFireHomingMissiles()
    {
        if (playerShooting == null)
        {
            Debug.LogError("❌ PlayerShooting no encontrado");
            return;
        }
        
        // Usar reflection para llamar al método privado
        var method = playerShooting.GetType().GetMethod("FireHomingMissiles", 
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            
        if (method != null)
        {
            try
            {
                method.Invoke(playerShooting, null);
                Debug.Log("🚀 <color=cyan>Test Fire ejecutado!</color>");
            }
            catch (System.Exception e)
            {
                Debug.LogError($"❌ Error al ejecutar test fire: {e.Message}");
            }
        }
        else
        {
            Debug.LogError("❌ Método FireHomingMissiles no encontrado");
        }
    }

    private void LogStatus()
    {
        // The flag is checked on every call because the repeat scheduled in Start keeps running
        // after the flag is cleared.
        if (!enableDetailedLogging || playerStats == null) return;
        
        Debug.Log($"🚀 Homing Missiles Status: " +
                 $"Desbloqueado={playerStats.homingMissilesUnlocked}, " +
                 $"FireRate={playerStats.homingMissileFireRate}s");
    }

    // Helper para acceso a campos privados
    private T GetPrivateField<T>(object obj, string fieldName)
    {
        // Looks up only non-public instance fields on the object's runtime type, so private fields
        // declared in a base class are not found. A missing field returns default(T), which is
        // null for the reference types used here. A field holding an incompatible type makes the
        // cast throw.
        var field = obj.GetType().GetField(fieldName, 
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        return field != null ? (T)field.GetValue(obj) : default(T);
    }

    /// <summary>
    /// OnGUI can run several times per frame, once per GUI event. GUI.Button returns true only for
    /// the event that completes a click, so each click runs its action once. Rects are screen
    /// pixels from the top left, and the 300 by 120 box at (10, 10) frames the buttons and the
    /// status label.
    /// </summary>
    void OnGUI()
    {
        if (!enableDetailedLogging) return;
        
        // Mostrar info de debug en pantalla
        GUI.Box(new Rect(10, 10, 300, 120), "Homing Missile Debugger");
        
        if (GUI.Button(new Rect(20, 40, 100, 20), "Diagnóstico"))
        {
            RunDiagnosis();
        }
        if (GUI.Button(new Rect(130, 40, 100, 20), "Forzar Unlock"))
        {
            ForceUnlockHomingMissiles();
        }
        if (GUI.Button(new Rect(20, 70, 100, 20), "Test Fire"))
        {
            TestFireHomingMissiles();
        }
        
        if (playerStats != null)
        {
            // The :F1 format shows the rate with one decimal, so a rate of 2 shows as 2.0.
            GUI.Label(new Rect(20, 100, 280, 20), 
                     $"Desbloqueado: {playerStats.homingMissilesUnlocked} | Rate: {playerStats.homingMissileFireRate:F1}s");
        }
    }
}
