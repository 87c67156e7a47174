/*
 * Holds the player's tunable numbers (health, movement, weapon damage ranges, crits, economy,
 * defense, drone settings) and the flags for unlocked abilities and buffs, and changes them by
 * three routes. Permanent upgrades are applied one frame after Start from the serialized list, at
 * the levels MetaProgressionManager.Instance reports; run upgrades come through ApplyUpgrade;
 * level-up changes come through ModifyStatAdditive and ModifyStatMultiplier. Every route edits the
 * same fields in place, so each call stacks on what earlier calls left. Max-health changes go to
 * PlayerHealth as a delta and drone changes ask DroneManager to refresh, while Update counts down
 * the buff timers.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Finds PlayerHealth, PlayerVisualAttachments, DroneManager and PlayerPowerUpManager on its own
/// GameObject through GetComponent, and checks each one for null before every use, so any of them
/// may be absent.
/// </summary>
public class PlayerStats : MonoBehaviour
{
    [Header("Salud")]
    public float maxHealth = 100f;
    
    [Header("Movimiento")]
    public float movementSpeed = 10f;
    /// <summary>
    /// Level-up changes keep this at 0.1 seconds or more. Run upgrades and permanent upgrades
    /// change it with no lower limit.
    /// </summary>
    public float dashCooldown = 1.5f;
    public float dashDistance = 3f;

    [Header("Ataque Principal (Ametralladora)")]
    public DamageRange machineGunDamage = new DamageRange(4, 6);
    /// <summary>
    /// Level-up changes keep this at 0.05 or more. Run upgrades and permanent upgrades change it
    /// with no lower limit.
    /// </summary>
    public float machineGunFireRate = 0.1f;
    [Tooltip("¿Las balas de la ametralladora rebotan?")]
    public bool machineGunBulletsBounce = false;
    [Tooltip("Número máximo de veces que una bala de ametralladora puede rebotar.")]
    public int machineGunMaxBounces = 1;
    
    [Header("Sistema de Críticos")]
    [Tooltip("Probabilidad de golpe crítico (0.0 a 1.0)")]
    [Range(0f, 1f)]
    public float criticalChance = 0f;
    [Tooltip("Multiplicador de daño para golpes críticos")]
    public float criticalMultiplier = 2f;
    
    [Header("Económico y Progresión")]
    [Tooltip("Multiplicador de XP ganada")]
    public float xpMultiplier = 1f;
    [Tooltip("Multiplicador del radio de atracción de monedas")]
    public float currencyAttractionMultiplier = 1f;
    
    [Header("Defensivo")]
    [Tooltip("Reducción de daño recibido (0.0 a 1.0)")]
    [Range(0f, 1f)]
    public float damageReduction = 0f;

    [Header("Efectos Especiales - Configurables")]
    [Tooltip("Cantidad de HP que se cura al hacer crítico (Sediento de Sangre)")]
    public float criticalHealAmount = 5f;
    [Tooltip("Porcentaje de crit chance que se gana por cada crítico (Racha Crítica)")]
    public float criticalStreakBonus = 0.05f; // 5% por crítico
    [Tooltip("Duración del buff de Racha Crítica en segundos")]
    public float criticalStreakDuration = 10f;
    [Tooltip("Porcentaje de velocidad y daño extra con Adrenalina")]
    public float adrenalineBonus = 0.5f; // 50%
    [Tooltip("Duración del buff de Adrenalina en segundos")]
    public float adrenalineDuration = 5f;
    [Tooltip("Probabilidad de activar Escudo Reactivo al recibir daño")]
    [Range(0f, 1f)]
    public float reactiveShieldChance = 0.3f; // 30%
    [Tooltip("Duración del Escudo Reactivo en segundos")]
    public float reactiveShieldDuration = 3f;
    [Tooltip("Probabilidad de doble drop de monedas")]
    [Range(0f, 1f)]
    public float doubleCurrencyChance = 0.2f; // 20%

    [Header("Ataque de Misiles Teledirigidos")]
    public float homingMissileFireRate = 5f;

    [Header("Ataque de Plasma")]
    public DamageRange plasmaGunDamage = new DamageRange(18, 22);
    public float plasmaGunCooldown = 2f;

    [Header("Ataque Especial (Alas Shuriken)")]
    public DamageRange wingDamage = new DamageRange(23, 27);
    public DamageRange specialAttackDamage = new DamageRange(8, 12);

    [Tooltip("Daño base por segundo del láser de los drones.")]
    public float droneDamage = 8f;
    [Tooltip("Cooldown entre activaciones del láser (en segundos).")]
    public float droneLaserCooldown = 3f;
    [Tooltip("Velocidad de disparo de los drones (tiempo entre disparos).")]
    public float droneFireRate = 1.5f;
    [Tooltip("Velocidad de órbita de los drones alrededor del jugador.")]
    public float droneOrbitSpeed = 60f;
    [Tooltip("Radio de órbita de los drones alrededor del jugador.")]
    public float droneOrbitRadius = 2f;
    
    [Header("Estadísticas de Meta-Juego")]
    [Tooltip("El número de opciones de mejora que se presentan al subir de nivel.")]
    public int upgradeChoices = 2;
    
    /// <summary>
    /// Has a private setter, so only this class adds entries. The Contains check keeps one entry
    /// per upgrade, but the upgrade's effect is applied again on every call.
    /// </summary>
    public List<UpgradeData> AcquiredInRunUpgrades { get; private set; } = new List<UpgradeData>();
    
    // Habilidades desbloqueables
    [Header("Habilidades Desbloqueables")]
    [HideInInspector] public bool dashUnlocked = false;
    [HideInInspector] public bool plasmaGunUnlocked = false;
    [HideInInspector] public bool counterAttackUnlocked = false;
    [HideInInspector] public bool specialAttackUnlocked = false;
    [HideInInspector] public bool homingMissilesUnlocked = false;
    
    [Header("Sistema de Drones")]
    [HideInInspector] public bool droneSystemUnlocked = false;
    /// <summary>
    /// SetDroneLevel sets this from the permanent level. UnlockAbility(DroneCompanion) raises it to
    /// at least 1.
    /// </summary>
    [HideInInspector] public int droneLevel = 0;

    // Estados de buffs temporales
    [Header("Estado de Buffs Temporales")]
    [HideInInspector] public bool hasAdrenalineMode = false;
    [HideInInspector] public bool hasReactiveShield = false;
    [HideInInspector] public bool hasCriticalHealing = false;
    [HideInInspector] public bool hasCriticalStreak = false;
    [HideInInspector] public bool hasDoubleCurrencyDrop = false;
    
    // Timers para buffs temporales
    [HideInInspector] public float currentCriticalStreakBonus = 0f;
    [HideInInspector] public float criticalStreakTimer = 0f;
    /// <summary>
    /// adrenalineActive and its timer are switched on and counted down only in
    /// HandleTemporaryBuffs, by the low-health check and the expiry.
    /// </summary>
    [HideInInspector] public bool adrenalineActive = false;
    [HideInInspector] public float adrenalineTimer = 0f;

    // Referencias a componentes
    private PlayerHealth playerHealth;
    private PlayerVisualAttachments visualAttachments;

    [Header("Meta-Progresión")]
    [Tooltip("Arrastra aquí TODOS los ScriptableObjects de Mejoras Permanentes que existen en el juego.")]
    [SerializeField] private List<PermanentUpgradeData> allPermanentUpgrades;
    
    // Método público para acceder a las mejoras permanentes
    public List<PermanentUpgradeData> GetAllPermanentUpgrades()
    {
        // Returns the serialized list itself, not a copy, so a caller that edits it changes what
        // the next ApplyPermanentUpgrades applies.
        return allPermanentUpgrades;
    }

    // ===== INICIALIZACIÓN Y SETUP =====

    private void Awake()
    {
        // Obtener referencias a componentes
        playerHealth = GetComponent<PlayerHealth>();
        // Uses Awake so these references exist before any upgrade path runs, including calls other
        // components make during their own Start.
        visualAttachments = GetComponent<PlayerVisualAttachments>();
    }

    /// <summary>
    /// Defers the work through a coroutine so it does not run inside this component's own Start.
    /// </summary>
    private void Start()
    {
        // Aplicar mejoras permanentes después de que todos los sistemas estén listos
        StartCoroutine(ApplyUpgradesAfterInitialization());
    }

    /// <summary>
    /// Runs every frame whether or not any buff flag is set. HandleTemporaryBuffs checks the flags
    /// itself.
    /// </summary>
    private void Update()
    {
        // Manejar timers de buffs temporales
        HandleTemporaryBuffs();
    }

    // ===== SISTEMA DE MEJORAS PERMANENTES =====

    private IEnumerator ApplyUpgradesAfterInitialization()
    {
        // Esperar un frame para que todos los componentes se inicialicen
        yield return null;
        
        // Resumes on the next frame, after the Start calls of that first frame, so PlayerHealth
        // and the drone and visual components have finished setting up before stats change.
        ApplyPermanentUpgrades();
    }

    /// <summary>
    /// Applies on top of the current field values, so a second call stacks every effect again. For
    /// example, +20 max health becomes +40. Returns early without the manager, because each
    /// per-upgrade call reads it.
    /// </summary>
    public void ApplyPermanentUpgrades()
    {
        // ApplyPermanentUpgrade reads MetaProgressionManager.Instance without its own null check,
        // so this guard protects every call below.
        if (MetaProgressionManager.Instance == null) return;
        
        foreach (var upgradeData in allPermanentUpgrades)
        {
            ApplyPermanentUpgrade(upgradeData);
        }
    }

    /// <summary>
    /// Applies one permanent upgrade on top of the current field values: its purchase, or every
    /// level reached.
    /// </summary>
    public void ApplyPermanentUpgrade(PermanentUpgradeData upgradeData)
    {
        // Read for both kinds of upgrade, but only the levelled branch uses it.
        int currentLevel = MetaProgressionManager.Instance.GetUpgradeLevel(upgradeData.upgradeID);
        
        // Single-purchase upgrades take their effect from the asset's own fields. Levelled
        // upgrades ask the asset for the effect of each level.
        if (!upgradeData.HasLevels)
        {
            // Sistema tradicional de una sola compra
            if (MetaProgressionManager.Instance.IsUpgradePurchased(upgradeData.upgradeID))
            {
                // Applied once, only if the manager reports the upgrade as purchased.
                ApplyUpgradeEffect(upgradeData, upgradeData.upgradeType, upgradeData.value,
                                   upgradeData.statToAffect, upgradeData.isMultiplier,
                                   upgradeData.abilityToUnlock);
                AttachVisualIfExists(upgradeData);
            }
        }
        else
        {
            // Sistema por niveles - aplicar TODOS los niveles alcanzados
            for (int i = 1; i <= currentLevel; i++)
            {
                PermanentUpgradeType effectType = upgradeData.GetEffectTypeForLevel(i);
                float effectValue = upgradeData.GetEffectValueForLevel(i);
                StatType statType = upgradeData.GetStatTypeForLevel(i);
                bool isMultiplier = upgradeData.GetIsMultiplierForLevel(i);
                AbilityType abilityType = upgradeData.GetAbilityTypeForLevel(i);
                
                // For the drone upgrade this runs once per level. SetDroneLevel receives the same
                // stored level each time, and only the first call actually changes anything.
                ApplyUpgradeEffect(upgradeData, effectType, effectValue, statType, isMultiplier, abilityType);
            }
            
            // Adjuntar visual si tiene al menos el nivel 1
            if (currentLevel > 0)
            {
                // Attached once, after all levels, so the visual does not stack per level.
                AttachVisualIfExists(upgradeData);
            }
        }
    }

    /// <summary>
    /// Applies one effect of a permanent upgrade, or one level of it. The values come in as
    /// arguments so single-purchase and per-level data share this path.
    /// </summary>
    private void ApplyUpgradeEffect(PermanentUpgradeData upgrade, PermanentUpgradeType effectType, 
                                  float effectValue, StatType statType, bool isMultiplier, 
                                  AbilityType abilityType)
    {
        // CASO ESPECIAL: Sistema de Drones - manejo directo ANTES del switch
        if (upgrade.upgradeID == "drone_companion_system")
        {
            ApplyDroneSystemUpgrade(upgrade, effectValue);
            return; // ← IMPORTANTE: return aquí para NO pasar por el switch
        }
        
        // PROCESAMIENTO NORMAL para otros upgrades
        switch (effectType)
        {
            case PermanentUpgradeType.StatBoost:
                // Captured so the health delta can be sent to PlayerHealth after the change.
                float maxHealthBefore = maxHealth;
                // Writes through the reference GetStatReference returns. For a damage stat that
                // reference is the range's min, and a stat with no case there throws.
                ApplyStatChange(ref GetStatReference(statType), effectValue, isMultiplier);
                // For a damage range that was its minimum; the maximum gets the same change.
                if (statType == StatType.MachineGunDamage) ApplyStatChange(ref machineGunDamage.max, effectValue, isMultiplier);
                if (statType == StatType.PlasmaGunDamage) ApplyStatChange(ref plasmaGunDamage.max, effectValue, isMultiplier);
                if (statType == StatType.WingDamage) ApplyStatChange(ref wingDamage.max, effectValue, isMultiplier);
                if (statType == StatType.SpecialAttackDamage) ApplyStatChange(ref specialAttackDamage.max, effectValue, isMultiplier);
                // Sincronizar con PlayerHealth
                if (playerHealth != null && maxHealth != maxHealthBefore) playerHealth.OnMaxHealthChanged(maxHealth - maxHealthBefore);
                break;
                
            case PermanentUpgradeType.AbilityUnlock:
                // Uses the ability type of the current level, so one levelled upgrade can unlock a
                // different ability at each level.
                UnlockAbility(abilityType);
                break;
                
            case PermanentUpgradeType.HybridUpgrade:
                // Logs only, and changes no state. Enum values with no case are ignored without a
                // log.
                Debug.LogWarning($"Upgrade híbrido {upgrade.upgradeName} intentó aplicar efecto HybridUpgrade directamente");
                break;
        }
    }

    /// <summary>
    /// Sets the drone level to the level the manager has stored for this upgrade's ID.
    /// </summary>
    private void ApplyDroneSystemUpgrade(PermanentUpgradeData upgrade, float effectValue)
    {
        // Guarded separately because this method reads the manager on its own.
        if (MetaProgressionManager.Instance == null) return;
        
        int currentLevel = MetaProgressionManager.Instance.GetUpgradeLevel(upgrade.upgradeID);
        
        // Aplicar el nivel de drones
        SetDroneLevel(currentLevel);
        
        Debug.Log($"<color=cyan>Sistema de Drones: Aplicando nivel {currentLevel} - DroneID: {upgrade.upgradeID}</color>");
    }

    private void AttachVisualIfExists(PermanentUpgradeData upgrade)
    {
        // Needs the component, a prefab and a non-empty anchor name. If any is missing, the visual
        // is skipped without a log.
        if (visualAttachments != null && upgrade.visualAttachmentPrefab != null && 
            !string.IsNullOrEmpty(upgrade.anchorPointName))
        {
            visualAttachments.AttachVisual(upgrade.visualAttachmentPrefab, upgrade.anchorPointName);
        }
    }

	/// <summary>
	/// Turns on the flag for the given ability. Calling it again for the same ability repeats the
	/// log and, for drones, the refresh. Types with no case do nothing.
	/// </summary>
	public void UnlockAbility(AbilityType type)
	{
	    switch (type)
	    {
	        case AbilityType.Dash:
	            dashUnlocked = true;
	            Debug.Log("<color=lime>HABILIDAD DESBLOQUEADA: Dash</color>");
	            break;
	            
	        case AbilityType.PlasmaGun:
	            plasmaGunUnlocked = true;
	            Debug.Log("<color=lime>HABILIDAD DESBLOQUEADA: Cañón de Plasma</color>");
	            break;
	            
	        case AbilityType.CounterAttack:
	            counterAttackUnlocked = true;
	            Debug.Log("<color=lime>HABILIDAD DESBLOQUEADA: Contraataque de Alas</color>");
	            break;
	            
	        case AbilityType.SpecialAttack:
	            specialAttackUnlocked = true;
	            Debug.Log("<color=lime>HABILIDAD DESBLOQUEADA: Ataque Especial</color>");
	            break;
	            
	        case AbilityType.HomingMissiles:
	            homingMissilesUnlocked = true;
	            Debug.Log("<color=lime>HABILIDAD DESBLOQUEADA: Misiles Teledirigidos</color>");
	            break;
	            
	        case AbilityType.DroneCompanion:
	            droneSystemUnlocked = true;
	            // Keeps a higher level that was already set. For example, level 3 stays 3.
	            droneLevel = Mathf.Max(droneLevel, 1); // Asegura al menos nivel 1 si se desbloquea
	            Debug.Log("<color=lime>HABILIDAD DESBLOQUEADA: Sistema de Drones Compañeros</color>");
	            var droneManager = GetComponent<DroneManager>();
	            // Refreshes here because this path does not go through SetDroneLevel.
	            if (droneManager != null) droneManager.RefreshDrones();
	            break;
	    }
	}
	
	/// <summary>
	/// Ignores negative levels. Level 0 is stored, but droneSystemUnlocked is not turned off.
	/// </summary>
	public void SetDroneLevel(int newLevel)
	{
	    if (newLevel < 0) return; // Nivel 0 = no drones
	    
	    int oldLevel = droneLevel;
	    droneLevel = newLevel;
	    
	    // Si pasamos de 0 a un nivel mayor, asegurar que droneSystemUnlocked esté activo
	    if (newLevel > 0)
	    {
	        droneSystemUnlocked = true;
	    }
	    
	    // Logs and refreshes drones only when the level actually changes, so repeated calls with
	    // the same level do nothing visible.
	    if (newLevel != oldLevel)
	    {
	        Debug.Log($"<color=cyan>Sistema de Drones actualizado a Nivel {droneLevel}</color>");
	        
	        // Forzar actualización del DroneManager
	        var droneManager = GetComponent<DroneManager>();
	        if (droneManager != null) 
	        {
	            droneManager.RefreshDrones();
	        }
	    }
	}

    // ===== SISTEMA DE MEJORAS RUN-TIME =====

    public void ApplyUpgrade(UpgradeData upgrade)
    {
        // Rastrear la mejora adquirida durante esta run
        if (!AcquiredInRunUpgrades.Contains(upgrade))
        {
            // Tracks each upgrade taken in the run, with one list entry per upgrade object.
            AcquiredInRunUpgrades.Add(upgrade);
        }

        // Qualitative upgrades switch on a behaviour flag. The others change a number according to
        // statToAffect.
        if (upgrade.isQualitativeUpgrade)
        {
            ApplyQualitativeUpgrade(upgrade);
        }
        else
        {
            ApplyQuantitativeUpgrade(upgrade);
        }
    }

    /// <summary>
    /// Each case only sets a flag to true, so taking the same qualitative upgrade twice gives no
    /// extra effect.
    /// </summary>
    private void ApplyQualitativeUpgrade(UpgradeData upgrade)
    {
        switch (upgrade.qualitativeUpgradeType)
        {
            case QualitativeUpgrade.EnableBouncingBullets:
                machineGunBulletsBounce = true;
                break;
                
            case QualitativeUpgrade.CriticalHealing:
                hasCriticalHealing = true;
                Debug.Log("<color=red>SEDIENTO DE SANGRE: Los críticos ahora curan HP</color>");
                break;
                
            case QualitativeUpgrade.CriticalStreak:
                hasCriticalStreak = true;
                Debug.Log("<color=orange>RACHA CRÍTICA: Los críticos aumentan la probabilidad de críticos</color>");
                break;
                
            case QualitativeUpgrade.AdrenalineMode:
                hasAdrenalineMode = true;
                Debug.Log("<color=yellow>ADRENALINA: Bonus de velocidad y daño al tener poca vida</color>");
                break;
                
            case QualitativeUpgrade.ReactiveShield:
                hasReactiveShield = true;
                Debug.Log("<color=cyan>ESCUDO REACTIVO: Chance de escudo temporal al recibir daño</color>");
                break;
                
            case QualitativeUpgrade.DoubleCurrencyDrop:
                hasDoubleCurrencyDrop = true;
                Debug.Log("<color=green>DOBLE COSECHA: Chance de doble drop de monedas</color>");
                break;
                
            case QualitativeUpgrade.None:
            // None and any value with no case only log a warning, and the final log still reports
            // the upgrade as applied.
            default:
                Debug.LogWarning($"Se intentó aplicar una mejora cualitativa de tipo 'None' o no reconocida: {upgrade.upgradeName}");
                break;
        }

        Debug.Log($"Mejora Cualitativa '{upgrade.upgradeName}' aplicada.");
    }

    private void ApplyQuantitativeUpgrade(UpgradeData upgrade)
    {
        // Read before the change, both for the health delta and for the log. For a damage range it
        // is the min.
        float originalValue = GetStatValue(upgrade.statToAffect);

        switch (upgrade.statToAffect)
        {
            case StatType.MaxHealth:
                ApplyStatChange(ref maxHealth, upgrade.value, upgrade.isMultiplier);
                // Sincronizar con PlayerHealth
                if (playerHealth != null)
                {
                    // Delta from the old value. For example, 100 with a multiplier value of 0.2
                    // gives 120, so +20 is sent.
                    float healthChange = maxHealth - originalValue;
                    playerHealth.OnMaxHealthChanged(healthChange);
                }
                break;
                
            case StatType.MovementSpeed:
                ApplyStatChange(ref movementSpeed, upgrade.value, upgrade.isMultiplier);
                break;
                
            case StatType.DashCooldown:
                ApplyStatChange(ref dashCooldown, upgrade.value, upgrade.isMultiplier);
                break;
                
            // Mejoras de Daño
            case StatType.MachineGunDamage:
                ApplyDamageRangeChange(ref machineGunDamage, upgrade.value, upgrade.isMultiplier);
                break;
                
            case StatType.MachineGunFireRate:
                ApplyStatChange(ref machineGunFireRate, upgrade.value, upgrade.isMultiplier);
                break;
                
            case StatType.PlasmaGunDamage:
                ApplyDamageRangeChange(ref plasmaGunDamage, upgrade.value, upgrade.isMultiplier);
                break;
                
            case StatType.PlasmaGunCooldown:
                ApplyStatChange(ref plasmaGunCooldown, upgrade.value, upgrade.isMultiplier);
                break;
                
            case StatType.WingDamage:
                ApplyDamageRangeChange(ref wingDamage, upgrade.value, upgrade.isMultiplier);
                break;
                
            case StatType.SpecialAttackDamage:
                ApplyDamageRangeChange(ref specialAttackDamage, upgrade.value, upgrade.isMultiplier);
                break;
                
            // Mejoras para Drones
            case StatType.DroneDamage:
                ApplyStatChange(ref droneDamage, upgrade.value, upgrade.isMultiplier);
                UpdateActiveDroneConfigurations();
                break;
                
            case StatType.DroneLaserCooldown:
                ApplyStatChange(ref droneLaserCooldown, upgrade.value, upgrade.isMultiplier);
                // Asegurar valores mínimos razonables
                droneLaserCooldown = Mathf.Max(0.5f, droneLaserCooldown);
                UpdateActiveDroneConfigurations();
                break;
                
            // Mejoras de movimiento
            case StatType.DashDistance:
                ApplyStatChange(ref dashDistance, upgrade.value, upgrade.isMultiplier);
                break;
                
            // Críticos
            case StatType.CriticalChance:
                ApplyStatChange(ref criticalChance, upgrade.value, upgrade.isMultiplier);
                // Clamped right after the change so that stacked upgrades cannot push the chance
                // past 1 or below 0.
                criticalChance = Mathf.Clamp01(criticalChance);
                break;
                
            case StatType.CriticalMultiplier:
                ApplyStatChange(ref criticalMultiplier, upgrade.value, upgrade.isMultiplier);
                break;
                
            // Defensivos
            case StatType.DamageReduction:
                ApplyStatChange(ref damageReduction, upgrade.value, upgrade.isMultiplier);
                damageReduction = Mathf.Clamp01(damageReduction);
                break;
                
            // Económicos
            case StatType.XPMultiplier:
                ApplyStatChange(ref xpMultiplier, upgrade.value, upgrade.isMultiplier);
                break;
                
            case StatType.CurrencyAttractionRadius:
                ApplyStatChange(ref currencyAttractionMultiplier, upgrade.value, upgrade.isMultiplier);
                break;
                
            // Sistema de level up
            case StatType.UpgradeChoices:
                // The cast truncates: a value of 1.9 adds 1, and −0.5 adds 0.
                upgradeChoices += (int)upgrade.value;
                break;
                
            // Stats with no case here, such as HomingMissileFireRate, stay unchanged.
            default:
                Debug.LogWarning($"Intento de aplicar una mejora para un StatType no manejado: {upgrade.statToAffect}");
                break;
        }

        // GetStatValue returns the min for damage ranges, so the log shows only the lower end.
        Debug.Log($"Mejora '{upgrade.upgradeName}' aplicada. Valor de {upgrade.statToAffect} cambió de {originalValue} a {GetStatValue(upgrade.statToAffect)}");
    }

    // ===== MÉTODOS AUXILIARES =====

    private void ApplyStatChange(ref float stat, float value, bool isMultiplier)
    {
        // A multiplier value is a fraction added to 1: 0.1 turns 10 into 11 and −0.2 turns 10 into
        // 8. A flat value is added directly: 0.1 turns 10 into 10.1.
        if (isMultiplier)
        {
            stat *= (1 + value);
        }
        else
        {
            stat += value;
        }
    }

    /// <summary>
    /// Applies the same change to both ends. For example, a range of 4–6 with multiplier value 0.5
    /// becomes 6–9, and with flat value 2 it becomes 6–8.
    /// </summary>
    private void ApplyDamageRangeChange(ref DamageRange range, float value, bool isMultiplier)
    {
        if (isMultiplier)
        {
            range.min *= (1 + value);
            range.max *= (1 + value);
        }
        else
        {
            range.min += value;
            range.max += value;
        }
    }

    /// <summary>
    /// Reads a stat as a float for logs and deltas, with the min standing in for a damage range.
    /// Stats with no case log a warning and return 0.
    /// </summary>
    private float GetStatValue(StatType stat)
    {
        switch (stat)
        {
            case StatType.MaxHealth: return maxHealth;
            case StatType.MovementSpeed: return movementSpeed;
            case StatType.DashCooldown: return dashCooldown;
            case StatType.MachineGunDamage: return machineGunDamage.min;
            case StatType.MachineGunFireRate: return machineGunFireRate;
            case StatType.HomingMissileFireRate: return homingMissileFireRate;
            case StatType.PlasmaGunDamage: return plasmaGunDamage.min;
            case StatType.PlasmaGunCooldown: return plasmaGunCooldown;
            case StatType.WingDamage: return wingDamage.min;
            case StatType.SpecialAttackDamage: return specialAttackDamage.min;
            case StatType.DroneDamage: return droneDamage;
            case StatType.DroneLaserCooldown: return droneLaserCooldown;
            case StatType.DashDistance: return dashDistance;
            case StatType.CriticalChance: return criticalChance;
            case StatType.CriticalMultiplier: return criticalMultiplier;
            case StatType.DamageReduction: return damageReduction;
            case StatType.XPMultiplier: return xpMultiplier;
            case StatType.CurrencyAttractionRadius: return currencyAttractionMultiplier;
            case StatType.UpgradeChoices: return upgradeChoices;
            default:
                Debug.LogWarning($"GetStatValue no reconoce el tipo: {stat}");
                return 0f;
        }
    }

    /// <summary>
    /// Returns a reference, so the caller writes straight into the field. A damage stat yields the
    /// range's min, and callers adjust the max themselves.
    /// </summary>
    private ref float GetStatReference(StatType stat)
    {
        switch (stat)
        {
            case StatType.MaxHealth: return ref maxHealth;
            case StatType.MovementSpeed: return ref movementSpeed;
            case StatType.DashCooldown: return ref dashCooldown;
            
            case StatType.MachineGunDamage: return ref machineGunDamage.min;
            case StatType.MachineGunFireRate: return ref machineGunFireRate;
            case StatType.HomingMissileFireRate: return ref homingMissileFireRate;
            case StatType.PlasmaGunDamage: return ref plasmaGunDamage.min;
            case StatType.PlasmaGunCooldown: return ref plasmaGunCooldown;
            case StatType.WingDamage: return ref wingDamage.min;
            case StatType.SpecialAttackDamage: return ref specialAttackDamage.min;
            
            // Mejoras adicionales
            case StatType.DroneDamage: return ref droneDamage;
            case StatType.DroneLaserCooldown: return ref droneLaserCooldown;
            case StatType.DashDistance: return ref dashDistance;
            case StatType.CriticalChance: return ref criticalChance;
            case StatType.CriticalMultiplier: return ref criticalMultiplier;
            case StatType.DamageReduction: return ref damageReduction;
            case StatType.XPMultiplier: return ref xpMultiplier;
            case StatType.CurrencyAttractionRadius: return ref currencyAttractionMultiplier;

            default:
                Debug.LogError($"No se encontró referencia para el StatType: {stat}");
                // Throws for any stat with no case, for example UpgradeChoices. That also stops
                // the permanent-upgrade loop that called it.
                throw new ArgumentOutOfRangeException(nameof(stat), $"No se encontró referencia para el StatType: {stat}");
        }
    }

    // ===== MÉTODOS PÚBLICOS PARA OBTENER STATS =====

    public float GetDamage(StatType statType)
    {
        // A stat that is not a damage range falls back to a 0–0 range, so the result is 0 and a
        // warning is logged.
        DamageRange damageRange = GetDamageRange(statType);
        return UnityEngine.Random.Range(damageRange.min, damageRange.max);
    }

    /// <summary>
    /// Maps the four damage stats to their ranges. GetDamage is its only caller here.
    /// </summary>
    private DamageRange GetDamageRange(StatType statType)
    {
        switch (statType)
        {
            case StatType.MachineGunDamage: return machineGunDamage;
            case StatType.PlasmaGunDamage: return plasmaGunDamage;
            case StatType.WingDamage: return wingDamage;
            case StatType.SpecialAttackDamage: return specialAttackDamage;
            default:
                Debug.LogWarning($"Se intentó obtener un rango de daño para una estadística no válida: {statType}. Devolviendo 0.");
                return new DamageRange(0f, 0f);
        }
    }

    // ===== SISTEMA DE MODIFICACIÓN DE STATS EN LEVEL UP =====
    public void ModifyStatAdditive(StatType statType, float value)
    {
        // Adds a flat amount during level-up, with a floor on each cooldown and rate. Stats with
        // no case, such as drone or crit stats, are left unchanged without a log.
        switch (statType)
        {
            case StatType.MaxHealth:
                float oldMaxHealth = maxHealth;
                maxHealth += value;
                // Sincronizar con PlayerHealth
                if (playerHealth != null)
                {
                    // Sends the added value itself as the delta, so a negative value lowers the
                    // health PlayerHealth tracks as well.
                    playerHealth.OnMaxHealthChanged(value);
                }
                Debug.Log($"Max Health: {oldMaxHealth} → {maxHealth} (+{value})");
                break;
                
            case StatType.MovementSpeed:
                movementSpeed += value;
                Debug.Log($"Movement Speed aumentada en {value} → {movementSpeed}");
                break;
                
            case StatType.DashCooldown:
                // Asegurar que no baje de un valor mínimo
                dashCooldown = Mathf.Max(0.1f, dashCooldown + value);
                Debug.Log($"Dash Cooldown modificado en {value} → {dashCooldown}");
                break;
                
            case StatType.MachineGunDamage:
                ApplyDamageRangeChange(ref machineGunDamage, value, false);
                Debug.Log($"Machine Gun Damage aumentado en {value} → {machineGunDamage}");
                break;
                
            case StatType.MachineGunFireRate:
                // Same floor rule as the dash, at 0.05.
                machineGunFireRate = Mathf.Max(0.05f, machineGunFireRate + value); // Valor mínimo razonable
                Debug.Log($"Machine Gun Fire Rate modificado en {value} → {machineGunFireRate}");
                break;
                
            case StatType.HomingMissileFireRate:
                // Same floor rule, at 0.5.
                homingMissileFireRate = Mathf.Max(0.5f, homingMissileFireRate + value); // Valor mínimo razonable
                Debug.Log($"Homing Missile Fire Rate modificado en {value} → {homingMissileFireRate}");
                break;
                
            case StatType.PlasmaGunDamage:
                ApplyDamageRangeChange(ref plasmaGunDamage, value, false);
                Debug.Log($"Plasma Gun Damage aumentado en {value} → {plasmaGunDamage}");
                break;
                
            case StatType.PlasmaGunCooldown:
                plasmaGunCooldown = Mathf.Max(0.1f, plasmaGunCooldown + value);
                Debug.Log($"Plasma Gun Cooldown modificado en {value} → {plasmaGunCooldown}");
                break;
                
            case StatType.WingDamage:
                ApplyDamageRangeChange(ref wingDamage, value, false);
                Debug.Log($"Wing Damage aumentado en {value} → {wingDamage}");
                break;
                
            case StatType.SpecialAttackDamage:
                ApplyDamageRangeChange(ref specialAttackDamage, value, false);
                Debug.Log($"Special Attack Damage aumentado en {value} → {specialAttackDamage}");
                break;
                
            case StatType.UpgradeChoices:
                // Mathf.RoundToInt rounds halves to the even integer: 1.4 adds 1, 0.5 adds 0 and
                // 1.5 adds 2. The result is then kept at 1 or more.
                upgradeChoices += Mathf.RoundToInt(value);
                upgradeChoices = Mathf.Max(1, upgradeChoices); // Mínimo 1 opción
                Debug.Log($"Upgrade Choices aumentado en {value} → {upgradeChoices}");
                break;
        }
    }

    /// <summary>
    /// Unlike ApplyStatChange, this takes the whole factor, where 1.2 means +20%. For ranges it
    /// passes multiplier − 1 to match the fraction rule of ApplyDamageRangeChange.
    /// </summary>
    public void ModifyStatMultiplier(StatType statType, float multiplier)
    {
        switch (statType)
        {
            case StatType.MaxHealth:
                float oldMaxHealth = maxHealth;
                // Computed before the multiply because it needs the old value. For example, 100 ×
                // 1.25 gives a delta of 25.
                float healthIncrease = maxHealth * (multiplier - 1f);
                maxHealth *= multiplier;
                // Sincronizar con PlayerHealth
                if (playerHealth != null)
                {
                    playerHealth.OnMaxHealthChanged(healthIncrease);
                }
                Debug.Log($"Max Health: {oldMaxHealth} → {maxHealth} (x{multiplier})");
                break;
                
            case StatType.MovementSpeed:
                movementSpeed *= multiplier;
                Debug.Log($"Movement Speed multiplicado por {multiplier} → {movementSpeed}");
                break;
                
            case StatType.DashCooldown:
                dashCooldown *= multiplier;
                dashCooldown = Mathf.Max(0.1f, dashCooldown); // Mínimo para evitar spam
                Debug.Log($"Dash Cooldown multiplicado por {multiplier} → {dashCooldown}");
                break;
                
            case StatType.MachineGunDamage:
                // A factor of 1.5 becomes a fraction of 0.5, so 4–6 turns into 6–9.
                ApplyDamageRangeChange(ref machineGunDamage, multiplier - 1f, true);
                Debug.Log($"Machine Gun Damage multiplicado por {multiplier} → {machineGunDamage}");
                break;
                
            case StatType.MachineGunFireRate:
                machineGunFireRate *= multiplier;
                machineGunFireRate = Mathf.Max(0.05f, machineGunFireRate); // Valor mínimo razonable
                Debug.Log($"Machine Gun Fire Rate multiplicado por {multiplier} → {machineGunFireRate}");
                break;
                
            case StatType.HomingMissileFireRate:
                homingMissileFireRate *= multiplier;
                homingMissileFireRate = Mathf.Max(0.5f, homingMissileFireRate); // Valor mínimo razonable
                Debug.Log($"Homing Missile Fire Rate multiplicado por {multiplier} → {homingMissileFireRate}");
                break;
                
            case StatType.PlasmaGunDamage:
                ApplyDamageRangeChange(ref plasmaGunDamage, multiplier - 1f, true);
                Debug.Log($"Plasma Gun Damage multiplicado por {multiplier} → {plasmaGunDamage}");
                break;
                
            case StatType.PlasmaGunCooldown:
                plasmaGunCooldown *= multiplier;
                plasmaGunCooldown = Mathf.Max(0.1f, plasmaGunCooldown); // Mínimo para evitar spam
                Debug.Log($"Plasma Gun Cooldown multiplicado por {multiplier} → {plasmaGunCooldown}");
                break;
                
            case StatType.WingDamage:
                ApplyDamageRangeChange(ref wingDamage, multiplier - 1f, true);
                Debug.Log($"Wing Damage multiplicado por {multiplier} → {wingDamage}");
                break;
                
            case StatType.SpecialAttackDamage:
                ApplyDamageRangeChange(ref specialAttackDamage, multiplier - 1f, true);
                Debug.Log($"Special Attack Damage multiplicado por {multiplier} → {specialAttackDamage}");
                break;

            // ===== MEJORAS PARA DRONES =====
                
            case StatType.DroneDamage:
                droneDamage *= multiplier;
                Debug.Log($"Drone Damage multiplicado por {multiplier} → {droneDamage}");
                // Notificar a los drones activos sobre el cambio
                UpdateActiveDroneConfigurations();
                break;
                
            case StatType.DroneLaserCooldown:
                droneLaserCooldown *= multiplier;
                // Asegurar que no se vuelva demasiado bajo (mínimo para balance)
                droneLaserCooldown = Mathf.Max(0.5f, droneLaserCooldown);
                Debug.Log($"Drone Laser Cooldown multiplicado por {multiplier} → {droneLaserCooldown}");
                UpdateActiveDroneConfigurations();
                break;

            // ===== MEJORAS ADICIONALES =====
                
            case StatType.DashDistance:
                dashDistance *= multiplier;
                Debug.Log($"Dash Distance multiplicado por {multiplier} → {dashDistance}");
                break;
                
            case StatType.CriticalChance:
                criticalChance *= multiplier;
                // Clamping after the multiply keeps the chance a probability. For example, 0.6 × 2
                // = 1.2 becomes 1.
                criticalChance = Mathf.Clamp01(criticalChance); // Asegurar que esté entre 0-1
                Debug.Log($"Critical Chance multiplicado por {multiplier} → {criticalChance * 100}%");
                break;
                
            case StatType.CriticalMultiplier:
                criticalMultiplier *= multiplier;
                Debug.Log($"Critical Multiplier multiplicado por {multiplier} → {criticalMultiplier}");
                break;
                
            case StatType.DamageReduction:
                damageReduction *= multiplier;
                damageReduction = Mathf.Clamp01(damageReduction); // Asegurar que esté entre 0-1
                Debug.Log($"Damage Reduction multiplicado por {multiplier} → {damageReduction * 100}%");
                break;
                
            case StatType.XPMultiplier:
                xpMultiplier *= multiplier;
                Debug.Log($"XP Multiplier multiplicado por {multiplier} → {xpMultiplier}");
                break;
                
            case StatType.CurrencyAttractionRadius:
                currencyAttractionMultiplier *= multiplier;
                Debug.Log($"Currency Attraction multiplicado por {multiplier} → {currencyAttractionMultiplier}");
                break;
                
            case StatType.UpgradeChoices:
                // Rounds after every multiply, so the results compound with rounding: 2 × 1.5 = 3,
                // then 3 × 1.5 = 4.5 rounds to 4.
                upgradeChoices = Mathf.RoundToInt(upgradeChoices * multiplier);
                upgradeChoices = Mathf.Max(1, upgradeChoices); // Mínimo 1 opción
                Debug.Log($"Upgrade Choices multiplicado por {multiplier} → {upgradeChoices}");
                break;
        }
    }

    /// <summary>
    /// Shared by every drone stat change. Without a DroneManager on the object, the new values wait
    /// for its next refresh.
    /// </summary>
    private void UpdateActiveDroneConfigurations()
    {
        // Buscar el DroneManager y actualizar la configuración de todos los drones activos
        DroneManager droneManager = GetComponent<DroneManager>();
        if (droneManager != null)
        {
            // Forzar actualización de todos los drones con las nuevas configuraciones
            droneManager.RefreshDrones();
        }
    }

    // ========== MÉTODOS PARA SISTEMA DE BUFFS TEMPORALES ==========

    private void HandleTemporaryBuffs()
    {
        // Manejar timer de racha crítica
        if (hasCriticalStreak && criticalStreakTimer > 0f)
        {
            // Counts down only while the timer is positive. Once it reaches 0 or less, the branch
            // stops until OnCriticalHit resets it.
            criticalStreakTimer -= Time.deltaTime;
            if (criticalStreakTimer <= 0f)
            {
                // Drops the whole accumulated bonus, not just the most recent step.
                currentCriticalStreakBonus = 0f;
                Debug.Log("<color=orange>Racha Crítica expiró</color>");
            }
        }

        // Manejar timer de adrenalina
        if (hasAdrenalineMode && adrenalineActive && adrenalineTimer > 0f)
        {
            // Counts down only while adrenaline is active. Expiry makes it available to trigger
            // again below.
            adrenalineTimer -= Time.deltaTime;
            if (adrenalineTimer <= 0f)
            {
                adrenalineActive = false;
                Debug.Log("<color=yellow>Adrenalina expiró</color>");
            }
        }

        // Verificar si debe activar adrenalina (vida baja)
        if (hasAdrenalineMode && !adrenalineActive && playerHealth != null)
        {
            // Triggers below 25% of max health. For example, 24/100 triggers and 25/100 does not.
            // If health is still low right after expiry, the next frame turns adrenaline on again
            // at once.
            if (playerHealth.CurrentHealth / maxHealth < 0.25f) // 25% HP
            {
                adrenalineActive = true;
                adrenalineTimer = adrenalineDuration;
                Debug.Log("<color=yellow>¡ADRENALINA ACTIVADA! +50% velocidad y daño</color>");
            }
        }
    }

    /// <summary>
    /// Called from CalculateFinalDamage on every crit, and can also be called from outside. Each
    /// effect runs only when its flag is set.
    /// </summary>
    public void OnCriticalHit()
    {
        // Sediento de Sangre - Curar HP en crítico
        if (hasCriticalHealing && playerHealth != null)
        {
            playerHealth.Heal(criticalHealAmount);
            Debug.Log($"<color=red>Crítico curó {criticalHealAmount} HP</color>");
        }

        // Racha Crítica - Aumentar chance de críticos
        if (hasCriticalStreak)
        {
            // Adds to the bonus without a cap. Only the timer is reset, not the bonus, so a streak
            // of crits keeps growing until ten seconds pass without one.
            currentCriticalStreakBonus += criticalStreakBonus;
            criticalStreakTimer = criticalStreakDuration;
            Debug.Log($"<color=orange>Racha Crítica: +{criticalStreakBonus*100}% crit chance por {criticalStreakDuration}s</color>");
        }
    }

    /// <summary>
    /// Only rolls for the shield. Any reduction of the damage itself happens in
    /// ApplyDamageReduction or elsewhere.
    /// </summary>
    public void OnTakeDamage()
    {
        // Escudo Reactivo - Chance de escudo temporal
        if (hasReactiveShield && UnityEngine.Random.value <= reactiveShieldChance)
        {
            // Activar escudo temporal con 75% reducción de daño
            PlayerPowerUpManager powerUpManager = GetComponent<PlayerPowerUpManager>();
            if (powerUpManager != null)
            {
                // Nothing happens when the roll succeeds but PlayerPowerUpManager is absent.
                powerUpManager.ActivateReactiveShield(reactiveShieldDuration, 75f);
                Debug.Log($"<color=cyan>¡Escudo Reactivo activado por {reactiveShieldDuration}s!</color>");
            }
        }
    }

    /// <summary>
    /// The clamp limits the total: 0.9 base plus a 0.2 streak gives 1, not 1.1.
    /// </summary>
    public float GetTotalCriticalChance()
    {
        return Mathf.Clamp01(criticalChance + currentCriticalStreakBonus);
    }

    /// <summary>
    /// Returns 1.5 at the default bonus while adrenaline is active, and 1 otherwise.
    /// </summary>
    public float GetTotalDamageMultiplier()
    {
        float multiplier = 1f;
        
        // Adrenalina
        if (hasAdrenalineMode && adrenalineActive)
        {
            multiplier += adrenalineBonus;
        }

        return multiplier;
    }

    /// <summary>
    /// Applies the damage multiplier first, then the crit. For example, base 10 with adrenaline
    /// (1.5) and a crit (×2) gives 30. The crit's heal and streak run before the result is
    /// returned, so the new streak bonus affects the next roll.
    /// </summary>
    public (float finalDamage, bool wasCritical) CalculateFinalDamage(float baseDamage, bool canCrit = true)
    {
        float finalDamage = baseDamage;
        bool isCritical = false;

        // Aplicar multiplicadores de daño
        finalDamage *= GetTotalDamageMultiplier();

        // Verificar crítico
        if (canCrit && UnityEngine.Random.value <= GetTotalCriticalChance())
        {
            isCritical = true;
            finalDamage *= criticalMultiplier;
            OnCriticalHit();
        }

        return (finalDamage, isCritical);
    }

    public float ApplyDamageReduction(float incomingDamage)
    {
        // With the default reduction of 0 the damage passes through unchanged and no log is
        // written.
        float reducedDamage = incomingDamage * (1f - damageReduction);
        
        if (damageReduction > 0f)
        {
            Debug.Log($"<color=blue>Reducción de daño aplicada: {incomingDamage} → {reducedDamage} (-{damageReduction * 100}%)</color>");
        }

        return reducedDamage;
    }

    /// <summary>
    /// Follows the same adrenaline state as the damage multiplier, so both rise and fall together.
    /// </summary>
    public float GetTotalSpeedMultiplier()
    {
        float multiplier = 1f;

        // Adrenalina
        if (hasAdrenalineMode && adrenalineActive)
        {
            multiplier += adrenalineBonus;
        }

        return multiplier;
    }

    public bool ShouldDoubleDropCurrency()
    {
        // The && stops early, so no random value is drawn until the upgrade is owned.
        return hasDoubleCurrencyDrop && UnityEngine.Random.value <= doubleCurrencyChance;
    }
}
