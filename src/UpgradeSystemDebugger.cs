/*
 * Checks at runtime how the permanent upgrade menu is set up, and offers commands to add test
 * currency or reset saved progress. RunFullDiagnostic, started by Start or the context menu, calls
 * four sections in order that all write into one StringBuilder, which is logged as one message.
 * Only the first section falls back to FindObjectOfType when the serialized manager field is
 * empty, and it stores the result in that field. The upgrade-data and prefab sections just return
 * if the field is still null, so they depend on running after it. MainMenuManager's private fields
 * are read by name through reflection.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

public class UpgradeSystemDebugger : MonoBehaviour
{
    [Header("Diagnóstico")]
    [SerializeField] private MainMenuManager mainMenuManager;

    [Header("Controles de Debug")]
    [SerializeField] private bool runDiagnosticOnStart = true;
    
    void Start()
    {
        // Ejecutar diagnóstico automático
        if (runDiagnosticOnStart)
        {
            // nameof keeps the name passed to Invoke tied to the method, so a rename cannot
            // silently break the delayed call.
            Invoke(nameof(RunFullDiagnostic), 0.1f); // Delay para asegurar que todo se inicialice
        }
    }
    
    [ContextMenu("Run Full Diagnostic")]
    public void RunFullDiagnostic()
    {
        var report = new System.Text.StringBuilder();
        report.AppendLine("=== DIAGNÓSTICO DEL SISTEMA DE UPGRADES ===");
        report.AppendLine();
        
        DiagnoseMainMenuManager(report);
        DiagnoseMetaProgressionManager(report);
        DiagnoseUpgradeData(report);
        DiagnosePrefabs(report);
        
        Debug.Log(report.ToString());
    }
    
    private void DiagnoseMainMenuManager(System.Text.StringBuilder report)
    {
        report.AppendLine("--- MAIN MENU MANAGER ---");
        
        if (mainMenuManager == null)
        {
            // The found instance is stored in the serialized field, so the later sections and
            // later runs reuse it instead of searching again.
            mainMenuManager = FindObjectOfType<MainMenuManager>();
        }
        
        if (mainMenuManager == null)
        {
            report.AppendLine("❌ ERROR: No se encontró MainMenuManager en la escena");
            return;
        }
        
        report.AppendLine("✅ MainMenuManager encontrado");
        
        // Verificar si allPermanentUpgrades está asignado
        var fieldInfo = typeof(MainMenuManager).GetField("allPermanentUpgrades", 
            BindingFlags.NonPublic | BindingFlags.Instance);
        
        // GetField with NonPublic | Instance sees only non-public instance fields declared on
        // MainMenuManager itself, so a renamed, public or inherited field lands in the else
        // branch. The as cast turns a value of any other collection type into null, which is then
        // reported as null.
        if (fieldInfo != null)
        {
            var upgrades = fieldInfo.GetValue(mainMenuManager) as List<PermanentUpgradeData>;
            if (upgrades == null)
            {
                report.AppendLine("❌ ERROR: allPermanentUpgrades es null");
            }
            else if (upgrades.Count == 0)
            {
                report.AppendLine("⚠️  WARNING: allPermanentUpgrades está vacío");
            }
            else
            {
                report.AppendLine($"✅ {upgrades.Count} upgrades configurados en la lista");
                
                // Null slots are listed by index and all others by name, so an entry at index 2
                // left empty in the Inspector shows as position 2.
                for (int i = 0; i < upgrades.Count; i++)
                {
                    if (upgrades[i] == null)
                    {
                        report.AppendLine($"❌ ERROR: Upgrade en posición {i} es null");
                    }
                    else
                    {
                        report.AppendLine($"   [{i}] '{upgrades[i].upgradeName}'");
                    }
                }
            }
        }
        else
        {
            report.AppendLine("❌ ERROR: No se pudo acceder a allPermanentUpgrades");
        }
        
        report.AppendLine();
    }
    
    private void DiagnoseMetaProgressionManager(System.Text.StringBuilder report)
    {
        report.AppendLine("--- META PROGRESSION MANAGER ---");
        
        if (MetaProgressionManager.Instance == null)
        {
            report.AppendLine("❌ ERROR: MetaProgressionManager.Instance es null");
        }
        else
        {
            report.AppendLine("✅ MetaProgressionManager.Instance disponible");
            
            // Probar carga de monedas
            var currencies = MetaProgressionManager.Instance.LoadAllCurrencies();
            // Only the three currency types named here are reported. LoadAllCurrencies is called
            // once, and each amount is read from that one result.
            report.AppendLine($"   💰 Gold: {currencies.GetAmount(CurrencyType.Gold)}");
            report.AppendLine($"   💎 Crystals: {currencies.GetAmount(CurrencyType.Crystals)}");
            report.AppendLine($"   🌟 Essence: {currencies.GetAmount(CurrencyType.Essence)}");
        }
        
        report.AppendLine();
    }
    
    private void DiagnoseUpgradeData(System.Text.StringBuilder report)
    {
        report.AppendLine("--- UPGRADE DATA ANALYSIS ---");
        
        // These early returns leave only the section header in the report, with no error line; the
        // missing pieces are already reported by DiagnoseMainMenuManager.
        if (mainMenuManager == null)
        {
            return;
        }
        
        var fieldInfo = typeof(MainMenuManager).GetField("allPermanentUpgrades", 
            BindingFlags.NonPublic | BindingFlags.Instance);
        
        if (fieldInfo == null)
        {
            return;
        }
        
        var upgrades = fieldInfo.GetValue(mainMenuManager) as List<PermanentUpgradeData>;
        if (upgrades == null)
        {
            return;
        }
        
        foreach (var upgrade in upgrades)
        {
            // Null entries are skipped here because the first section already lists them by index.
            if (upgrade == null) continue;
            
            report.AppendLine($"--- Upgrade: '{upgrade.upgradeName}' ---");
            report.AppendLine($"   ID: '{upgrade.upgradeID}'");
            report.AppendLine($"   Has Levels: {upgrade.HasLevels}");
            
            // HasLevels picks which cost is checked: the first level's cost when true, and the
            // single cost field otherwise. A true HasLevels with null or empty levels is reported
            // here instead of reaching levels[0].
            if (upgrade.HasLevels)
            {
                if (upgrade.levels == null)
                {
                    report.AppendLine("   ❌ ERROR: HasLevels es true pero levels es null");
                }
                else if (upgrade.levels.Count == 0)
                {
                    report.AppendLine("   ❌ ERROR: HasLevels es true pero levels está vacío");
                }
                else
                {
                    report.AppendLine($"   ✅ {upgrade.levels.Count} niveles configurados");
                    
                    // Verificar primer nivel
                    var firstLevel = upgrade.levels[0];
                    // Only the first level is inspected, so a later level with a null cost is not
                    // reported.
                    if (firstLevel == null)
                    {
                        report.AppendLine("   ❌ ERROR: Primer nivel es null");
                    }
                    else if (firstLevel.cost == null)
                    {
                        report.AppendLine("   ❌ ERROR: Costo del primer nivel es null");
                    }
                    else
                    {
                        report.AppendLine($"   ✅ Primer nivel costo: {firstLevel.cost}");
                    }
                }
            }
            else
            {
                // Sistema antiguo
                report.AppendLine($"   Sistema antiguo - Costo: {upgrade.cost}");
            }
            
            report.AppendLine();
        }
    }
    
    private void DiagnosePrefabs(System.Text.StringBuilder report)
    {
        report.AppendLine("--- PREFAB VERIFICATION ---");
        
        if (mainMenuManager == null)
        {
            return;
        }
        
        // Verificar prefab de card controller
        var fieldInfo = typeof(MainMenuManager).GetField("permanentUpgradeCardPrefab", 
            BindingFlags.NonPublic | BindingFlags.Instance);
        
        // Unlike allPermanentUpgrades, a field that cannot be found here adds no error line, so
        // the section shows only its header.
        if (fieldInfo != null)
        {
            var prefab = fieldInfo.GetValue(mainMenuManager) as GameObject;
            if (prefab == null)
            {
                report.AppendLine("❌ ERROR: permanentUpgradeCardPrefab no está asignado");
            }
            else
            {
                report.AppendLine("✅ permanentUpgradeCardPrefab asignado");
                
                // Verificar si tiene el componente PermanentUpgradeCardController
                var cardController = prefab.GetComponent<PermanentUpgradeCardController>();
                if (cardController == null)
                {
                    report.AppendLine("❌ ERROR: prefab no tiene PermanentUpgradeCardController");
                }
                else
                {
                    report.AppendLine("✅ PermanentUpgradeCardController encontrado en prefab");
                }
            }
        }
        
        report.AppendLine();
    }
    
    [ContextMenu("Add Test Currencies")]
    public void AddTestCurrencies()
    {
        if (MetaProgressionManager.Instance != null)
        {
            // The amounts of MetaProgressionManager.AddTestCurrencies, added here because a call to
            // that [Conditional("UNITY_EDITOR")] method is dropped wherever UNITY_EDITOR is not defined.
            MetaProgressionManager.Instance.AddCurrency(CurrencyType.Gold, 1000);
            MetaProgressionManager.Instance.AddCurrency(CurrencyType.Crystals, 50);
            MetaProgressionManager.Instance.AddCurrency(CurrencyType.Essence, 10);
            Debug.Log("✅ Monedas de prueba añadidas");
        }
        else
        {
            Debug.LogError("❌ No se pudo encontrar MetaProgressionManager");
        }
    }
    
    [ContextMenu("RESET ALL PROGRESS")]
    public void ResetAllProgress()
    {
        // This context menu entry has no confirmation step: choosing it calls the manager's reset
        // straight away.
        if (MetaProgressionManager.Instance != null)
        {
            MetaProgressionManager.Instance.ResetAllProgress();
            Debug.Log("⚠️ Todo el progreso ha sido reseteado");
        }
        else
        {
            Debug.LogError("❌ No se pudo encontrar MetaProgressionManager");
        }
    }
    
    /// <summary>
    /// Because of the Conditional attribute, calls to this method are compiled only where
    /// UNITY_EDITOR is defined. Elsewhere callers skip it, while the method itself still exists.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void DiagnoseUpgradeConfiguration()
    {
        Debug.Log("=== DIAGNÓSTICO DE CONFIGURACIÓN DE UPGRADES ===");
        
        // This local variable shadows the serialized field, so this method neither uses an
        // Inspector-assigned manager nor stores the one it finds.
        var mainMenuManager = FindObjectOfType<MainMenuManager>();
        if (mainMenuManager == null)
        {
            Debug.LogError("No se encontró MainMenuManager en la escena");
            return;
        }
        
        var fieldInfo = typeof(MainMenuManager).GetField("allPermanentUpgrades", 
            BindingFlags.NonPublic | BindingFlags.Instance);
        
        if (fieldInfo == null)
        {
            Debug.LogError("No se pudo acceder al campo allPermanentUpgrades");
            return;
        }
        
        var upgrades = fieldInfo.GetValue(mainMenuManager) as List<PermanentUpgradeData>;
        // Null and empty lists are treated alike here, and either one ends the check with a single
        // error.
        if (upgrades == null || upgrades.Count == 0)
        {
            Debug.LogError("allPermanentUpgrades es null o vacío! Asegúrate de asignar los upgrades en el Inspector");
            return;
        }
        
        Debug.Log($"Se encontraron {upgrades.Count} upgrades configurados");
        
        for (int i = 0; i < upgrades.Count; i++)
        {
            var upgrade = upgrades[i];
            // Numbering here starts at 1, while RunFullDiagnostic lists indices from 0, so the
            // entry shown as [0] there is UPGRADE 1 here.
            Debug.Log($"\n--- UPGRADE {i + 1} ---");
            
            if (upgrade == null)
            {
                Debug.LogError($"Upgrade {i + 1} es NULL!");
                continue;
            }
            
            // Información básica
            if (string.IsNullOrEmpty(upgrade.upgradeID))
            {
                // Each check logs its own error, so an entry missing both its ID and its name logs
                // two errors.
                Debug.LogError($"Upgrade '{upgrade.upgradeName}' no tiene upgradeID!");
            }
            
            if (string.IsNullOrEmpty(upgrade.upgradeName))
            {
                Debug.LogError($"Upgrade no tiene upgradeName!");
            }
        }
    }
}
