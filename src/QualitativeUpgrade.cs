/// <summary>
/// Mejoras especiales que cambian una regla del juego en vez de una estadística. None: ninguna.
/// </summary>
public enum QualitativeUpgrade
{
    None,
    EnableBouncingBullets,
    CriticalHealing,
    CriticalStreak,
    AdrenalineMode,
    ReactiveShield,
    DoubleCurrencyDrop
}
