/// <summary>
/// Fila de un nodo en el skill tree (SkillNodeData.tier).
/// </summary>
public enum NodeTier
{
}
