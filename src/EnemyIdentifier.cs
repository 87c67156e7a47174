using UnityEngine;

/// <summary>
/// Script alternativo para identificar enemigos usando el componente EnemyHealth.
/// Este script se puede agregar junto al EnemyHealth para obtener la categoría de recompensa.
/// </summary>
[RequireComponent(typeof(EnemyHealth))]
public class EnemyIdentifier : MonoBehaviour
{
    [Header("Override Settings")]
    [Tooltip("Sobrescribir la categoría de recompensas del EnemyData")]
    public bool overrideRewardCategory = false;
    
    [Tooltip("Categoría de recompensas personalizada (solo si override está activado)")]
    public string customRewardCategory = "";
    
    [Tooltip("Sobrescribir el tipo de enemigo del EnemyData")]
    public bool overrideEnemyType = false;
    
    [Tooltip("Tipo de enemigo personalizado (solo si override está activado)")]
    public EnemyType customEnemyType = EnemyType.Basic;
    
    [Header("Special Properties")]
    [Tooltip("¿Es un enemigo especial? (para lógica especial)")]
    public bool isSpecialEnemy = false;
    
    [Tooltip("¿Es un enemigo de evento? (para eventos especiales)")]
    public bool isEventEnemy = false;

    [Tooltip("Tags personalizados para este enemigo")]
    public string[] customTags = new string[0];

    [Header("Advanced Identification")]
    [Tooltip("Método de identificación preferido")]
    public EnemyIdentificationMethod preferredMethod = EnemyIdentificationMethod.ScriptableObject;

    // Referencias
    private EnemyHealth enemyHealth;
    private EnemyData cachedEnemyData;
    
    void Awake()
    {
        // Obtener referencia al componente de vida
        enemyHealth = GetComponent<EnemyHealth>();
        if (enemyHealth == null)
        {
            Debug.LogError($"EnemyIdentifier en {gameObject.name} requiere un componente EnemyHealth!", this);
            enabled = false;
            return;
        }
        
        // Cachear referencia a los datos
        cachedEnemyData = enemyHealth.Data;
    }

    /// <summary>
    /// Obtiene la categoría de recompensas de este enemigo
    /// </summary>
    /// <returns>Categoría de recompensas para este enemigo</returns>
    public string GetRewardCategory()
    {
        // Unknown enum values fall back to the ScriptableObject route, the same as the default
        // setting.
        switch (preferredMethod)
        {
            case EnemyIdentificationMethod.Component:
                return GetRewardCategoryFromComponent();
            case EnemyIdentificationMethod.ScriptableObject:
                return GetRewardCategoryFromScriptableObject();
            case EnemyIdentificationMethod.Tag:
                return GetRewardCategoryFromTag();
            case EnemyIdentificationMethod.Name:
                return GetRewardCategoryFromName();
            case EnemyIdentificationMethod.Hybrid:
                return GetRewardCategoryHybrid();
            default:
                return GetRewardCategoryFromScriptableObject();
        }
    }
    
    /// <summary>
    /// Obtiene el tipo de enemigo final (con override si existe)
    /// </summary>
    public EnemyType GetEnemyType()
    {
        // The override wins even when EnemyData is present. Basic is the result when neither
        // override nor data is available.
        if (overrideEnemyType)
        {
            return customEnemyType;
        }
        
        if (cachedEnemyData != null)
        {
            return cachedEnemyData.enemyType;
        }
        
        return EnemyType.Basic;
    }

    /// <summary>
    /// Verifica si este enemigo tiene un tag específico
    /// </summary>
    public bool HasCustomTag(string tag)
    {
        // Exact, case-sensitive match. An empty array always gives false.
        foreach (string t in customTags)
        {
            if (t == tag)
                return true;
        }
        return false;
    }
    
    /// <summary>
    /// Obtiene toda la información de identificación de este enemigo
    /// </summary>
    public EnemyInfo GetEnemyInfo()
    {
        // The customTags array is shared with the returned struct, not copied, so edits to one
        // show in the other.
        return new EnemyInfo
        {
            name = gameObject.name,
            enemyType = GetEnemyType(),
            rewardCategory = GetRewardCategory(),
            isSpecial = isSpecialEnemy,
            isEvent = isEventEnemy,
            customTags = customTags,
            identificationMethod = preferredMethod
        };
    }

    #region Métodos de Identificación

    private string GetRewardCategoryFromComponent()
    {
        // Every route checks this first. An override with an empty category is ignored, so the
        // route's own logic applies.
        if (overrideRewardCategory && !string.IsNullOrEmpty(customRewardCategory))
        {
            return customRewardCategory;
        }
        
        // Yields the enum name in lower case, for example "basic" for EnemyType.Basic.
        return GetEnemyType().ToString().ToLower();
    }
    
    private string GetRewardCategoryFromScriptableObject()
    {
        if (overrideRewardCategory && !string.IsNullOrEmpty(customRewardCategory))
        {
            return customRewardCategory;
        }
        
        // cachedEnemyData is read once in Awake, so data assigned to EnemyHealth later is not seen
        // here.
        if (cachedEnemyData != null)
        {
            return cachedEnemyData.GetRewardCategory();
        }
        
        return "basic";
    }
    
    private string GetRewardCategoryFromTag()
    {
        if (overrideRewardCategory && !string.IsNullOrEmpty(customRewardCategory))
        {
            return customRewardCategory;
        }
        
        // Lower-cased Unity tag as is, so an object tagged "Enemy" reports "enemy".
        return gameObject.tag.ToLower();
    }
    
    private string GetRewardCategoryFromName()
    {
        if (overrideRewardCategory && !string.IsNullOrEmpty(customRewardCategory))
        {
            return customRewardCategory;
        }
        
        // Substring tests run in this order and the first hit wins. A name like "EliteBoss_01"
        // becomes "boss".
        string name = gameObject.name.ToLower();
        
        // "miniboss" goes before "boss", which every miniboss name also contains.
        if (name.Contains("miniboss")) return "miniboss";
        if (name.Contains("boss")) return "boss";
        if (name.Contains("elite")) return "elite";
        if (name.Contains("heavy")) return "heavy";
        if (name.Contains("flying")) return "flying";
        
        return "basic";
    }
    
    /// <summary>
    /// Each step is tried only when the one before gives nothing specific. "basic" from the type
    /// and "enemy" or "untagged" from the tag are treated as no information and passed on.
    /// </summary>
    private string GetRewardCategoryHybrid()
    {
        if (overrideRewardCategory && !string.IsNullOrEmpty(customRewardCategory))
        {
            return customRewardCategory;
        }
        
        // 1. Intentar obtener del ScriptableObject
        if (cachedEnemyData != null && !string.IsNullOrEmpty(cachedEnemyData.GetRewardCategory()))
        {
            // GetRewardCategory is called a second time here rather than reusing the value checked
            // above.
            return cachedEnemyData.GetRewardCategory();
        }
        
        // 2. Intentar obtener del tipo de enemigo
        string typeCategory = GetEnemyType().ToString().ToLower();
        if (typeCategory != "basic")
        {
            return typeCategory;
        }
        
        // 3. Intentar obtener del tag
        string tagCategory = gameObject.tag.ToLower();
        // Compared after lower-casing, so "Enemy", "enemy" and Unity's default "Untagged" skip to
        // the name check.
        if (tagCategory != "enemy" && tagCategory != "untagged")
        {
            return tagCategory;
        }
        
        // 4. Intentar obtener del nombre
        return GetRewardCategoryFromName();
    }

    #endregion
}

/// <summary>
/// A snapshot of values at call time. Later changes to the component are not reflected.
/// </summary>
[System.Serializable]
public struct EnemyInfo
{
    public string name;
    public EnemyType enemyType;
    public string rewardCategory;
    public bool isSpecial;
    public bool isEvent;
    public string[] customTags;
    public EnemyIdentificationMethod identificationMethod;
    
    /// <summary>
    /// Leaves out the flags and tags to keep log lines short.
    /// </summary>
    public override string ToString()
    {
        return $"Enemy: {name} | Type: {enemyType} | Reward: {rewardCategory} | Method: {identificationMethod}";
    }
}
