/// <summary>
/// Rango de daño: cada golpe hace un valor entre min y max.
/// </summary>
[System.Serializable]
public struct DamageRange
{
    public float min;
    public float max;

    public DamageRange(float min, float max)
    {
        this.min = min;
        this.max = max;
    }
}
