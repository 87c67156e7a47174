/// <summary>
/// Habilidades que una mejora o un nodo del skill tree pueden desbloquear.
/// </summary>
public enum AbilityType
{
    None,
    Dash,
    PlasmaGun,
    CounterAttack,
    SpecialAttack,
    HomingMissiles,
    DroneCompanion
}
