/// <summary>
/// Clase de un enemigo (EnemyData.enemyClass).
/// </summary>
public enum EnemyClass
{
    Ground
}
