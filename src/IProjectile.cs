/// <summary>
/// Un proyectil enemigo; el escudo del jugador absorbe su daño.
/// </summary>
public interface IProjectile
{
    float Damage { get; }
}
