using UnityEngine;
using TMPro;

/// <summary>
/// Sistema para gestionar fuentes en el juego y actualizar automáticamente
/// los objetos existentes en la escena.
/// </summary>
public class FontManager : MonoBehaviour
{
    [Header("Configuración de Fuentes")]
    [SerializeField] 
    [Tooltip("Fuente principal para efectos de recompensas")]
    private TMP_FontAsset mainFont;
    
    // Static reference to ensure there's only one FontManager
    public static FontManager Instance { get; private set; }
    
    void Awake()
    {
        // Singleton pattern
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    /// <summary>
    /// Obtiene la fuente principal para usar en el juego.
    /// </summary>
    public TMP_FontAsset GetMainFont()
    {
        return mainFont;
    }
    
    /// <summary>
    /// Actualiza todos los pickups y recompensas en la escena para usar la nueva fuente.
    /// </summary>
    [ContextMenu("Configurar Fuentes en Pickups")]
    public void SetupFontsInAllPickups()
    {
        if (mainFont == null)
        {
            Debug.LogWarning("FontManager: No hay fuente principal asignada.");
            return;
        }
        
        int count = 0;
        
        // Buscar y actualizar todos los CurrencyPickups en la escena
        CurrencyPickup[] currencyPickups = FindObjectsOfType<CurrencyPickup>();
        // The count also goes up when the reflection lookup fails, so the log can report more
        // objects than actually changed.
        foreach (var pickup in currencyPickups)
        {
            // Usar reflexión para acceder a los campos privados
            SetFontAssetUsingReflection(pickup, "fontAsset", mainFont);
            count++;
        }
        
        // Buscar y actualizar todos los CrystalPickups
        CrystalPickup[] crystalPickups = FindObjectsOfType<CrystalPickup>();
        foreach (var pickup in crystalPickups)
        {
            SetFontAssetUsingReflection(pickup, "fontAsset", mainFont);
            count++;
        }
        
        // Buscar y actualizar todos los EssencePickups
        EssencePickup[] essencePickups = FindObjectsOfType<EssencePickup>();
        foreach (var pickup in essencePickups)
        {
            SetFontAssetUsingReflection(pickup, "fontAsset", mainFont);
            count++;
        }
        
        // Buscar y actualizar EnemyRewardSystem
        EnemyRewardSystem rewardSystem = FindObjectOfType<EnemyRewardSystem>();
        if (rewardSystem != null)
        {
            SetFontAssetUsingReflection(rewardSystem, "fontAsset", mainFont);
            count++;
        }
        
        Debug.Log($"FontManager: Fuente '{mainFont.name}' asignada a {count} objetos.");
    }
    
    /// <summary>
    /// Asigna una fuente a un campo privado usando reflexión.
    /// </summary>
    private void SetFontAssetUsingReflection(object target, string fieldName, TMP_FontAsset font)
    {
        System.Type type = target.GetType();
        System.Reflection.FieldInfo field = type.GetField(fieldName, 
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            
        // The field must be a private instance field of type TMP_FontAsset declared on the runtime
        // type itself; a field in a base class is not found.
        if (field != null && field.FieldType == typeof(TMP_FontAsset))
        {
            field.SetValue(target, font);
            Debug.Log($"FontManager: Fuente asignada a {type.Name}.{fieldName}");
        }
        else
        {
            Debug.LogWarning($"FontManager: No se pudo encontrar el campo '{fieldName}' en {type.Name}");
        }
    }
}
