using UnityEngine;
using System; // Necesario para el uso de Events

public class PlayerProgression : MonoBehaviour
{
    [Header("Configuración de Niveles")]
    [SerializeField] private int currentLevel = 1;
    [SerializeField] private int currentXP = 0;
    [SerializeField] private int xpForFirstLevel = 100;
    [SerializeField] private float xpMultiplierPerLevel = 1.2f;
    
    [Header("Sistema de Skill Points")]
    [SerializeField] private int skillPointsPerLevel = 1; // Cada nivel da 1 skill point
    [SerializeField] private int availableSkillPoints = 0; // Skill points disponibles para gastar
    
    [Header("Datos de Habilidades (Para la UI)")]
    [SerializeField] private System.Collections.Generic.List<AbilityData> abilityUnlockData; // Para que la UI tenga acceso

    // Variables calculadas
    private int xpToNextLevel;
    private PlayerStats playerStats; // Referencia para aplicar las recompensas

    // Eventos estáticos para notificar a la UI
    public static event Action OnXPChanged;
    public static event Action OnSkillPointsChanged;
    public static event Action OnPlayerLeveledUp;
    public static event Action<AbilityData> OnAbilityUnlocked;

    // Propiedades públicas para acceder a los datos
    public int CurrentLevel => currentLevel;
    public int CurrentXP => currentXP;
    public int XpToNextLevel => xpToNextLevel;
    public int AvailableSkillPoints => availableSkillPoints;

    void Awake()
    {
        playerStats = GetComponent<PlayerStats>();
        if (playerStats == null)
        {
            Debug.LogError("PlayerProgression necesita un componente PlayerStats en el mismo GameObject.");
        }
    }

    void Start()
    {
        // Calcula el primer XP necesario y notifica a la UI del valor inicial
        CalculateXPForNextLevel();
        OnXPChanged?.Invoke();
        OnSkillPointsChanged?.Invoke();
    }

    /// <summary>
    /// Calcula la cantidad de XP necesaria para el próximo nivel.
    /// </summary>
    private void CalculateXPForNextLevel()
    {
        // Geometric growth from the first-level requirement, floored. With 100 and 1.2: level 1
        // needs 100, level 2 needs 120, level 3 needs 144.
        xpToNextLevel = Mathf.FloorToInt(xpForFirstLevel * Mathf.Pow(xpMultiplierPerLevel, currentLevel - 1));
    }

    /// <summary>
    /// Añade XP al jugador. Se llama al matar enemigos.
    /// </summary>
    public void AddXP(int xpAmount)
    {
        if (xpAmount <= 0) return;

        currentXP += xpAmount;
        OnXPChanged?.Invoke();
        Debug.Log($"Ganados {xpAmount} XP. Total: {currentXP}/{xpToNextLevel}");

        // Comprueba si ha subido de nivel (incluso varias veces con un solo kill)
        while (currentXP >= xpToNextLevel)
        {
            LevelUp();
        }
    }

    /// <summary>
    /// Lógica que se ejecuta cuando el jugador sube de nivel.
    /// </summary>
    private void LevelUp()
    {
        // The extra XP carries over. Having 130 of 100 XP leaves 30 toward the next level.
        currentXP -= xpToNextLevel;
        currentLevel++;
        
        // Añade skill points en lugar de level-up automático
        availableSkillPoints += skillPointsPerLevel;
        
        // This has to run before the loop checks again, otherwise the old threshold would be
        // reused.
        CalculateXPForNextLevel();

        // Notifica que el XP y skill points han cambiado
        OnXPChanged?.Invoke();
        OnSkillPointsChanged?.Invoke();

        Debug.Log($"<color=cyan>¡SUBISTE DE NIVEL! Nivel: {currentLevel} | Skill Points: {availableSkillPoints}</color>");
        
        // Raised last, so listeners already see the new level, XP and skill points.
        OnPlayerLeveledUp?.Invoke();
    }


    /// <summary>
    /// Gasta skill points para desbloquear habilidades.
    /// </summary>
    /// <param name="amount">Cantidad de skill points a gastar</param>
    /// <returns>True si se pudieron gastar los puntos</returns>
    public bool TrySpendSkillPoints(int amount)
    {
        // Zero and negative amounts are rejected, so this can never add points. The balance never
        // drops below zero.
        if (amount <= 0 || availableSkillPoints < amount)
        {
            Debug.LogWarning($"No se pueden gastar {amount} skill points. Disponibles: {availableSkillPoints}");
            return false;
        }

        availableSkillPoints -= amount;
        OnSkillPointsChanged?.Invoke();
        
        Debug.Log($"Gastados {amount} skill points. Restantes: {availableSkillPoints}");
        return true;
    }

    /// <summary>
    /// Añade skill points directamente (para debug o bonos especiales).
    /// </summary>
    /// <param name="amount">Skill points a añadir</param>
    public void AddSkillPoints(int amount)
    {
        if (amount <= 0) return;
        
        availableSkillPoints += amount;
        OnSkillPointsChanged?.Invoke();
        
        Debug.Log($"Añadidos {amount} skill points. Total: {availableSkillPoints}");
    }

    /// <summary>
    /// Resetea la progresión para nueva run.
    /// </summary>
    public void ResetProgression()
    {
        currentLevel = 1;
        currentXP = 0;
        availableSkillPoints = 0;
        // Recomputed because the requirement depends on currentLevel, which has just gone back to
        // 1.
        CalculateXPForNextLevel();
        
        OnXPChanged?.Invoke();
        OnSkillPointsChanged?.Invoke();
        
        Debug.Log("Progresión reseteada para nueva run");
    }
    
    /// <summary>
    /// Método obsoleto - ya no se usa el level-up automático.
    /// </summary>
    [System.Obsolete("Level up automático ya no existe. Usa skill tree en su lugar.")]
    public void TriggerLevelUpImprovementSelection()
    {
        Debug.LogWarning("TriggerLevelUpImprovementSelection está obsoleto. Usa el skill tree en su lugar.");
    }
    
    [ContextMenu("Add 100 XP")]
    private void Debug_Add100XP()
    {
        AddXP(100);
    }
    
    [ContextMenu("Add 1 Skill Point")]
    private void Debug_Add1SkillPoint()
    {
        AddSkillPoints(1);
    }
    
    [ContextMenu("Reset Progression")]
    private void Debug_ResetProgression()
    {
        ResetProgression();
    }
}
