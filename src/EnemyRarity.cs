/// <summary>
/// Rareza de un enemigo, de la más común a la más rara.
/// </summary>
public enum EnemyRarity
{
    Common,
    Uncommon,
    Rare,
    Epic,
    Legendary
}
