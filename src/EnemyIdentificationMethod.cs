/// <summary>
/// Cómo EnemyIdentifier decide qué tipo de enemigo es un objeto.
/// </summary>
public enum EnemyIdentificationMethod
{
    Component,
    ScriptableObject,
    Tag,
    Name,
    Hybrid
}
