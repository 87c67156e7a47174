/// <summary>
/// Estadísticas del jugador que pueden modificar las mejoras (de run, permanentes y del skill tree).
/// None marca una mejora que no toca ninguna estadística.
/// </summary>
public enum StatType
{
    None,
    MaxHealth,
    MovementSpeed,
    DashCooldown,
    MachineGunDamage,
    MachineGunFireRate,
    HomingMissileFireRate,
    PlasmaGunDamage,
    PlasmaGunCooldown,
    WingDamage,
    SpecialAttackDamage,
    DroneDamage,
    DroneLaserCooldown,
    DashDistance,
    CriticalChance,
    CriticalMultiplier,
    DamageReduction,
    XPMultiplier,
    CurrencyAttractionRadius,
    UpgradeChoices
}
