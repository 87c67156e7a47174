/// <summary>
/// Ramas del skill tree; SkillTreeUI crea una pestaña por cada valor, en este orden.
/// </summary>
public enum SkillBranch
{
    Core,
    Mobility,
    Survival,
    Assault,
    Plasma,
    Special
}
