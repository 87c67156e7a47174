/// <summary>
/// Resumen del estado del skill tree (SkillTreeManager.GetSkillTreeInfo).
/// </summary>
public struct SkillTreeInfo
{
    public int totalNodes;
    public int purchasedNodes;
    public int availableSkillPoints;
    public int playerLevel;
}
