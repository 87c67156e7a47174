using UnityEngine;

/// <summary>
/// Una cantidad de un tipo de moneda. Editable en el Inspector dentro de CurrencyCollection.
/// </summary>
[System.Serializable]
public class CurrencyAmount
{
    public CurrencyType type;
    public int amount;

    public CurrencyAmount(CurrencyType type, int amount)
    {
        this.type = type;
        this.amount = amount;
    }

    /// <summary>
    /// Color con el que se muestra cada moneda (el mismo que el brillo de su pickup).
    /// </summary>
    public static Color GetCurrencyColor(CurrencyType type)
    {
        switch (type)
        {
            case CurrencyType.Crystals: return Color.cyan;
            case CurrencyType.Essence: return Color.magenta;
            default: return Color.yellow;
        }
    }

    /// <summary>
    /// Icono de cada moneda en los textos: 💰 oro, 💎 cristales, 🌟 esencia.
    /// </summary>
    public static string GetCurrencyIcon(CurrencyType type)
    {
        switch (type)
        {
            case CurrencyType.Crystals: return "💎";
            case CurrencyType.Essence: return "🌟";
            default: return "💰";
        }
    }

    public override string ToString()
    {
        return GetCurrencyIcon(type) + amount;
    }
}
