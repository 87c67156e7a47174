using UnityEngine;

// Ruta del menú: Haz clic derecho en Project > Create > Mango/Meta/Permanent Upgrade Data
[CreateAssetMenu(fileName = "NewPermanentUpgrade", menuName = "Mango/Meta/Permanent Upgrade Data")]
public class PermanentUpgradeData : ScriptableObject
{
    /// <summary>
    /// Saved progress is presumably keyed by this ID, so renaming it would orphan purchases; the
    /// display name can change freely.
    /// </summary>
    [Header("Identificación")]
    [Tooltip("ID único para esta mejora. MUY IMPORTANTE: No cambiar una vez establecido.")]
    public string upgradeID;

    [Header("Información para la UI")]
    public string upgradeName;

    [TextArea(3, 5)]
    public string description; // Para mejoras simples o descripción base

    public Sprite icon;

    [Header("Tipo y Efecto de la Mejora")]
    [Tooltip("Define si esta mejora aumenta una estadística o desbloquea una habilidad.")]
    public PermanentUpgradeType upgradeType;

    [Header("Configuración para 'StatBoost'")]
    [Tooltip("La estadística base del jugador que esta mejora afecta (si es StatBoost).")]
    public StatType statToAffect;
    
    [Header("Configuración para 'AbilityUnlock'")]
    [Tooltip("La habilidad que esta mejora desbloquea (si es AbilityUnlock).")]
    public AbilityType abilityToUnlock;

    /// <summary>
    /// Levels are 1-based in every public method here: level N reads levels[N - 1]. An empty list
    /// switches every cost and value path to the simpleCost system.
    /// </summary>
    [Header("Sistema de Niveles")]
    [Tooltip("Todos los niveles disponibles para esta mejora")]
    public System.Collections.Generic.List<UpgradeLevel> levels = new System.Collections.Generic.List<UpgradeLevel>();

    [Header("Anclaje Visual (Opcional)")]
    [Tooltip("El prefab con el sprite de la pieza que se añadirá visualmente al jugador.")]
    public GameObject visualAttachmentPrefab;

    [Tooltip("El NOMBRE EXACTO del punto de anclaje (GameObject hijo del Player) donde se instanciará esta pieza.")]
    public string anchorPointName;

    /// <summary>
    /// Read only through GetIsMultiplierForLevel for non-hybrid upgrades; hybrid upgrades take the
    /// flag from each level instead.
    /// </summary>
    [Tooltip("Indica si los valores son multiplicadores (true) o sumas (false) (si es StatBoost).")]
    public bool isMultiplier = true; // Default a multiplicador

    /// <summary>
    /// Used only while levels is empty. A value of 0 with no levels gives a free upgrade that
    /// DebugUpgradeState reports as having no system.
    /// </summary>
    [Header("Compatibilidad Sistema Anterior")]
    [Tooltip("Costo simple para compatibilidad con mejoras del sistema anterior")]
    public int simpleCost = 0;

    // --- PROPIEDADES DE COMPATIBILIDAD CON EL SISTEMA VIEJO ---
    // Estas propiedades hacen que el código viejo siga funcionando
    
    /// <summary>
    /// Número total de niveles disponibles
    /// </summary>
    public int MaxLevel => levels.Count;

    /// <summary>
    /// Indica si esta mejora usa el sistema nuevo de niveles
    /// </summary>
    public bool HasLevels => levels.Count > 0;

    /// <summary>
    /// Obtiene el costo del primer nivel (costo base de compra)
    /// </summary>
    public CurrencyCollection GetBaseCost()
    {
        // HasLevels already implies levels is non-empty, so the inner check only adds value for a
        // null first entry.
        if (HasLevels)
        {
            // Sistema nuevo - retornar nivel 1
            if (levels != null && levels.Count > 0 && levels[0] != null)
            {
                // A missing cost comes back as an empty collection rather than null, so callers
                // can read it without a null check.
                return levels[0].cost ?? new CurrencyCollection();
            }
            else
            {
                Debug.LogError($"GetBaseCost: Upgrade '{upgradeName}' (ID: {upgradeID}) tiene HasLevels=true pero levels[0] es null o no existe", this);
                return new CurrencyCollection();
            }
        }
        else
        {
            // Sistema antiguo - convertir simpleCost a CurrencyCollection
            CurrencyCollection cost = new CurrencyCollection();
            // Zero or negative simpleCost leaves the collection empty instead of storing a
            // non-positive Gold amount.
            if (simpleCost > 0)
            {
                cost.SetAmount(CurrencyType.Gold, simpleCost);
            }
            return cost;
        }
    }

    /// <summary>
    /// Obtiene el costo para un nivel específico
    /// </summary>
    public CurrencyCollection GetCostForLevel(int level)
    {
        // Out-of-range levels, including 0 and MaxLevel + 1, fall through to the base cost instead
        // of failing. With 3 levels, level 4 costs the same as level 1.
        if (HasLevels && level > 0 && level <= levels.Count)
        {
            // Sistema nuevo
            if (levels != null && levels.Count >= level)
            {
                // Convert the 1-based level to a list index: level 1 reads levels[0].
                var upgradeLevel = levels[level - 1];
                if (upgradeLevel != null)
                {
                    return upgradeLevel.cost ?? new CurrencyCollection();
                }
                else
                {
                    Debug.LogError($"GetCostForLevel: Upgrade '{upgradeName}' (ID: {upgradeID}) - nivel {level} es null", this);
                    return new CurrencyCollection();
                }
            }
            else
            {
                Debug.LogError($"GetCostForLevel: Upgrade '{upgradeName}' (ID: {upgradeID}) - lista de niveles es null o insuficiente", this);
                return new CurrencyCollection();
            }
        }
        
        // Sistema antiguo o nivel inválido
        return GetBaseCost();
    }
    
    /// <summary>
    /// Indica si esta mejora usa el sistema simple (viejo)
    /// </summary>
    public bool UsesSimpleSystem => !HasLevels && simpleCost > 0;
    
    /// <summary>
    /// Propiedades de compatibilidad simple
    /// </summary>
    public int cost => HasLevels ? levels[0].cost.GetAmount(CurrencyType.Gold) : simpleCost;
    /// <summary>
    /// Both compatibility properties read only the first level. With levels present, cost also
    /// assumes levels[0] and its cost are non-null, unlike GetBaseCost.
    /// </summary>
    public float value => HasLevels ? levels[0].effectValue : 0f;

    /// <summary>
    /// Obtiene los datos de un nivel específico (1-based)
    /// </summary>
    /// <param name="levelNumber">Número de nivel (1, 2, 3...)</param>
    /// <returns>UpgradeLevel del nivel solicitado o null si no existe</returns>
    public UpgradeLevel GetLevel(int levelNumber)
    {
        // Returns null for a non-positive number, a number past the end, or when there are no
        // levels. Callers must handle null.
        if (HasLevels && levelNumber > 0 && levelNumber <= levels.Count)
        {
            // Verificar si la lista levels está inicializada
            if (levels != null && levels.Count >= levelNumber)
            {
                var level = levels[levelNumber - 1]; // Convertir de 1-based a 0-based
                if (level != null)
                {
                    return level;
                }
                else
                {
                    Debug.LogError($"GetLevel: Upgrade '{upgradeName}' (ID: {upgradeID}) - nivel {levelNumber} es null", this);
                    return null;
                }
            }
            else
            {
                Debug.LogError($"GetLevel: Upgrade '{upgradeName}' (ID: {upgradeID}) - lista de niveles es null o insuficiente", this);
                return null;
            }
        }
        return null;
    }

    /// <summary>
    /// Obtiene el valor del efecto para un nivel específico
    /// </summary>
    /// <param name="levelNumber">Número de nivel (1, 2, 3...)</param>
    /// <returns>El valor del efecto o 0 si el nivel no existe</returns>
    public float GetEffectValueForLevel(int levelNumber)
    {
        var level = GetLevel(levelNumber);
        // A missing level yields 0, which for a multiplier upgrade means the stat drops to zero
        // rather than staying unchanged.
        return level?.effectValue ?? 0f;
    }

    /// <summary>
    /// Obtiene la descripción para un nivel específico
    /// </summary>
    /// <param name="levelNumber">Número de nivel (1, 2, 3...)</param>
    /// <returns>La descripción del nivel o descripción por defecto</returns>
    public string GetDescriptionForLevel(int levelNumber)
    {
        var level = GetLevel(levelNumber);
        // Without a level entry or a level description, the text falls back to "Nivel N", for
        // example "Nivel 4".
        return level?.levelDescription ?? $"Nivel {levelNumber}";
    }

    /// <summary>
    /// Verifica si un nivel es válido para esta mejora
    /// </summary>
    /// <param name="levelNumber">Número de nivel a verificar</param>
    /// <returns>True si el nivel existe</returns>
    public bool IsValidLevel(int levelNumber)
    {
        // Unlike GetLevel, this does not check that the entry is non-null, so a true result does
        // not guarantee GetLevel returns a value.
        return levelNumber > 0 && levelNumber <= MaxLevel;
    }
    
    /// <summary>
    /// Verifica si esta mejora es híbrida (puede generar cualquier tipo de estadística)
    /// </summary>
    public bool IsHybridUpgrade => upgradeType == PermanentUpgradeType.HybridUpgrade;
    
    /// <summary>
    /// Obtiene el tipo de mejora para un nivel específico (útil para mejoras híbridas)
    /// </summary>
    public PermanentUpgradeType GetEffectTypeForLevel(int levelNumber)
    {
        // Non-hybrid upgrades still need a valid level here; an invalid level logs an error even
        // though the result falls back to upgradeType.
        var level = GetLevel(levelNumber);
        if (level != null)
        {
            // Si es una mejora híbrida, usar el tipo específico del nivel
            return IsHybridUpgrade ? level.levelUpgradeType : upgradeType;
        }
        
        Debug.LogError($"GetEffectTypeForLevel: No se pudo obtener el nivel {levelNumber} para upgrade '{upgradeName}' (ID: {upgradeID})", this);
        return upgradeType;
    }
    
    /// <summary>
    /// Obtiene el tipo de estadística para un nivel específico (útil para mejoras híbridas)
    /// </summary>
    public StatType GetStatTypeForLevel(int levelNumber)
    {
        // Hybrid upgrades take the stat from the level; everything else uses the asset-wide
        // statToAffect. An invalid level falls back to the asset value.
        var level = GetLevel(levelNumber);
        if (level != null)
        {
            // Si es una mejora híbrida, usar el stat del nivel
            return IsHybridUpgrade ? level.statToAffect : statToAffect;
        }
        
        Debug.LogError($"GetStatTypeForLevel: No se pudo obtener el nivel {levelNumber} para upgrade '{upgradeName}' (ID: {upgradeID})", this);
        return statToAffect;
    }

    /// <summary>
    /// Obtiene si es multiplicador para un nivel específico (útil para mejoras híbridas)
    /// </summary>
    public bool GetIsMultiplierForLevel(int levelNumber)
    {
        // Same rule as the stat lookup: per-level flag only for hybrid upgrades, and the asset
        // flag on failure.
        var level = GetLevel(levelNumber);
        if (level != null)
        {
            // Si es una mejora híbrida, usar el multiplicador del nivel
            return IsHybridUpgrade ? level.isMultiplier : isMultiplier;
        }
        
        Debug.LogError($"GetIsMultiplierForLevel: No se pudo obtener el nivel {levelNumber} para upgrade '{upgradeName}' (ID: {upgradeID})", this);
        return isMultiplier;
    }
    
    /// <summary>
    /// Obtiene el tipo de habilidad para un nivel específico (útil para mejoras híbridas)
    /// </summary>
    public AbilityType GetAbilityTypeForLevel(int levelNumber)
    {
        // An invalid level falls back to the asset-wide ability, which may not match what a hybrid
        // level would have unlocked.
        var level = GetLevel(levelNumber);
        if (level != null)
        {
            // Si es una mejora híbrida, usar la habilidad del nivel
            return IsHybridUpgrade ? level.abilityToUnlock : abilityToUnlock;
        }
        
        Debug.LogError($"GetAbilityTypeForLevel: No se pudo obtener el nivel {levelNumber} para upgrade '{upgradeName}' (ID: {upgradeID})", this);
        return abilityToUnlock;
    }

    /// <summary>
    /// Función de debug para verificar el estado de un PermanentUpgradeData
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void DebugUpgradeState()
    {
        Debug.Log($"=== DEBUG UPGRADE: {upgradeName} ===");
        Debug.Log($"upgradeID: {upgradeID}");
        Debug.Log($"levels.Count: {levels.Count}");
        Debug.Log($"simpleCost: {simpleCost}");
        Debug.Log($"HasLevels: {HasLevels}");
        Debug.Log($"UsesSimpleSystem: {UsesSimpleSystem}");
        Debug.Log($"cost (property): {cost}");
        Debug.Log($"value (property): {value}");
        
        // Assumes every level entry is non-null; a null entry throws while building the log line.
        if (HasLevels)
        {
            Debug.Log("--- SISTEMA NUEVO (Niveles) ---");
            Debug.Log($"IsHybridUpgrade: {IsHybridUpgrade}");
            for (int i = 0; i < levels.Count; i++)
            {
                var level = levels[i];
                Debug.Log($"Nivel {i+1}: cost={level.cost?.ToString() ?? "NULL"}, effect={level.effectValue}");
                if (IsHybridUpgrade)
                {
                    Debug.Log($"  - Tipo: {level.levelUpgradeType}");
                    Debug.Log($"  - Stat: {level.statToAffect}");
                    Debug.Log($"  - Multiplicador: {level.isMultiplier}");
                    Debug.Log($"  - Habilidad: {level.abilityToUnlock}");
                }
            }
        }
        else if (UsesSimpleSystem)
        {
            Debug.Log("--- SISTEMA VIEJO (Simple) ---");
            Debug.Log($"Costo simple: {simpleCost}");
        }
        else
        {
            Debug.Log("--- ERROR: NO SE DETECTÓ NINGÚN SISTEMA ---");
            Debug.Log($"Posible problema: No tiene niveles Y simpleCost = {simpleCost}");
        }
    }
}
