/// <summary>
/// Tipos de enemigo; EnemyData los usa para calcular el nivel de amenaza.
/// </summary>
public enum EnemyType
{
    Basic,
    Elite,
    Heavy,
    Flying,
    MiniBoss,
    Boss
}
