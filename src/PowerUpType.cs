/// <summary>
/// Power-ups que PlayerPowerUpManager sabe aplicar.
/// </summary>
public enum PowerUpType
{
    Shield,
    HealthRegen
}
