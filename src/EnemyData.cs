using UnityEngine;

/// <summary>
/// Este es un ScriptableObject que actúa como un "plano" o molde para crear nuevos enemigos.
/// Almacena todas las estadísticas base que no cambian durante el juego.
/// </summary>
[CreateAssetMenu(fileName = "NewEnemyData", menuName = "Roguelite/Enemy Data")]
public class EnemyData : ScriptableObject
{
    [Header("Identity")]
    public string enemyName = "New Enemy";
    public GameObject enemyPrefab; // El prefab del enemigo que se instanciará

    [Header("Classification")]
    [Tooltip("Tipo de enemigo para lógica de juego y balance")]
    public EnemyType enemyType = EnemyType.Basic;
    
    [Tooltip("Clase del enemigo (terrestre, volador, etc.)")]
    public EnemyClass enemyClass = EnemyClass.Ground;
    
    [Tooltip("Rareza del enemigo")]
    public EnemyRarity rarity = EnemyRarity.Common;

    [Header("Reward Configuration")]
    [Tooltip("Categoría de recompensas que usa este enemigo. Si está vacío, usa el enemyType")]
    public string rewardCategory = "";
    
    [Tooltip("Multiplicador de recompensas base (1.0 = normal, 2.0 = doble, etc.)")]
    [Range(0.1f, 10f)]
    public float rewardMultiplier = 1f;

    [Header("Difficulty Director Settings")]
    [Tooltip("El 'costo' que tiene este enemigo para el Director de Dificultad al generar una oleada.")]
    public int threatCost = 10;

    [Header("Base Stats")]
    [Tooltip("Vida base del enemigo en el nivel de dificultad 0.")]
    public float baseMaxHealth = 10f;
    
    [Tooltip("Daño base por contacto con el jugador.")]
    public float baseContactDamage = 1f;

    [Tooltip("Experiencia que otorga al ser derrotado.")]
    public int experienceValue = 5;

    /// <summary>
    /// Obtiene la categoría de recompensas que debe usar este enemigo
    /// Usa rewardCategory si está configurado, sino usa enemyType como fallback
    /// </summary>
    public string GetRewardCategory()
    {
        if (!string.IsNullOrEmpty(rewardCategory))
        {
            return rewardCategory;
        }
        
        // Fallback: usar el enemyType como categoría
        return enemyType.ToString().ToLower();
    }

    /// <summary>
    /// Calcula el nivel de amenaza base del enemigo
    /// </summary>
    public float GetThreatLevel()
    {
        // Enum values not listed fall back to 1, as do unlisted rarities below.
        float typeMultiplier = enemyType switch
        {
            EnemyType.Basic => 1f,
            EnemyType.Elite => 2f,
            EnemyType.Heavy => 2.5f,
            EnemyType.Flying => 1.5f,
            EnemyType.MiniBoss => 5f,
            EnemyType.Boss => 10f,
            _ => 1f
        };
        
        float rarityMultiplier = rarity switch
        {
            EnemyRarity.Common => 1f,
            EnemyRarity.Uncommon => 1.2f,
            EnemyRarity.Rare => 1.5f,
            EnemyRarity.Epic => 2f,
            EnemyRarity.Legendary => 3f,
            _ => 1f
        };
        
        // Product of the two factors, e.g. an Elite that is Rare gives 2 × 1.5 = 3; a Boss that is
        // Legendary gives 30.
        return typeMultiplier * rarityMultiplier;
    }
}
