using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Serializable so it can be edited in the Inspector inside EnemyRewardData.
/// </summary>
[System.Serializable]
public class CurrencyCollection
{
    [Header("Costos de Monedas")]
    public List<CurrencyAmount> currencies = new List<CurrencyAmount>();
    
    public CurrencyCollection()
    {
        // Reassigns the field initializer's list; either way currencies is never null after
        // construction.
        currencies = new List<CurrencyAmount>();
    }
    
    public CurrencyCollection(params CurrencyAmount[] currencyAmounts)
    {
        // A null params array would throw here; an empty call gives an empty list.
        currencies = new List<CurrencyAmount>(currencyAmounts);
    }
    
    /// <summary>
    /// Añade o actualiza una moneda específica en la colección
    /// </summary>
    public void AddCurrency(CurrencyType type, int amount)
    {
        // Find returns only the first match, so entries with a repeated type after the first are
        // ignored by every lookup.
        CurrencyAmount existing = currencies.Find(c => c.type == type);
        if (existing != null)
        {
            existing.amount += amount;
        }
        else
        {
            currencies.Add(new CurrencyAmount(type, amount));
        }
    }
    
    /// <summary>
    /// Obtiene la cantidad de una moneda específica
    /// </summary>
    public int GetAmount(CurrencyType type)
    {
        CurrencyAmount currency = currencies.Find(c => c.type == type);
        // A missing type counts as 0.
        return currency?.amount ?? 0;
    }
    
    /// <summary>
    /// Establece la cantidad de una moneda específica
    /// </summary>
    public void SetAmount(CurrencyType type, int amount)
    {
        CurrencyAmount existing = currencies.Find(c => c.type == type);
        if (existing != null)
        {
            existing.amount = amount;
        }
        else
        {
            currencies.Add(new CurrencyAmount(type, amount));
        }
    }
    
    /// <summary>
    /// Verifica si tiene suficientes monedas del tipo requerido
    /// </summary>
    public bool HasEnough(CurrencyCollection required)
    {
        // Each required entry is checked on its own, so a cost listing the same type twice is not
        // summed.
        foreach (CurrencyAmount req in required.currencies)
        {
            if (GetAmount(req.type) < req.amount)
                return false;
        }
        return true;
    }
    
    /// <summary>
    /// Resta monedas de la colección
    /// </summary>
    public void Subtract(CurrencyCollection cost)
    {
        foreach (CurrencyAmount c in cost.currencies)
        {
            int current = GetAmount(c.type);
            // No clamping: subtracting without HasEnough first can store a negative amount.
            SetAmount(c.type, current - c.amount);
        }
    }
    
    /// <summary>
    /// Añade monedas a la colección
    /// </summary>
    public void Add(CurrencyCollection reward)
    {
        foreach (CurrencyAmount r in reward.currencies)
        {
            AddCurrency(r.type, r.amount);
        }
    }
    
    public override string ToString()
    {
        List<string> result = new List<string>();
        foreach (CurrencyAmount c in currencies)
        {
            // Zero and negative entries are omitted; an empty or all-zero collection prints an
            // empty string.
            if (c.amount > 0)
            {
                result.Add(c.ToString());
            }
        }
    return string.Join(" ", result);
  }
}
