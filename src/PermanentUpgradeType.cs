/// <summary>
/// Qué hace una mejora permanente: sube una estadística, desbloquea una habilidad, o ambas cosas.
/// </summary>
public enum PermanentUpgradeType
{
    StatBoost,
    AbilityUnlock,
    HybridUpgrade
}
