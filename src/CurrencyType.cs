/// <summary>
/// Tipos de moneda. Los nombres forman las claves de PlayerPrefs ("Currency_Gold", ...), así que no
/// deben renombrarse.
/// </summary>
public enum CurrencyType
{
    Gold,
    Crystals,
    Essence
}
