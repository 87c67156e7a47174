/*
 * Spawns a sample world-space TextMeshPro label, on a key press or from the Inspector context
 * menu, so font, size, color, style and outline settings can be previewed at testPosition. It can
 * also write testFont into FontManager's private mainFont field by reflection and then ask
 * FontManager to set up fonts on all pickups. ResetToDefaults restores only the style values, and
 * a gizmo marks the spawn point.
 */
using UnityEngine;
using TMPro;

public class FontTester : MonoBehaviour
{
    [Header("Testing Configuration")]
    [SerializeField] private TMP_FontAsset testFont;
    [SerializeField] private float testFontSize = 20f;
    [SerializeField] private Color testColor = Color.white;
    
    [Header("Style Testing")]
    [SerializeField] private FontStyles testStyle = FontStyles.Bold;
    [SerializeField] private float outlineWidth = 0.2f;
    [SerializeField] private Color outlineColor = Color.black;
    
    [Header("Test Controls")]
    [SerializeField] private KeyCode testKey = KeyCode.T;
    [SerializeField] private Vector3 testPosition = Vector3.zero;
    
    void Update()
    {
        // GetKeyDown is true only on the frame the key goes down, so holding testKey spawns one
        // label, not one per frame.
        if (Input.GetKeyDown(testKey))
        {
            CreateTestText();
        }
    }
    
    [ContextMenu("Crear Texto de Prueba")]
    public void CreateTestText()
    {
        // Each call makes a new GameObject named FontTest; earlier ones are not reused.
        GameObject testObj = new GameObject("FontTest");
        testObj.transform.position = testPosition;
        
        var tmp = testObj.AddComponent<TextMeshPro>();
        tmp.text = "+999";
        tmp.fontSize = testFontSize;
        tmp.color = testColor;
        tmp.alignment = TextAlignmentOptions.Center;
        
        // With no testFont assigned, the label keeps the font TextMeshPro gives it on creation,
        // which the log reports as the default.
        if (testFont != null)
        {
            tmp.font = testFont;
        }
        
        tmp.fontStyle = testStyle;
        tmp.outlineWidth = outlineWidth;
        tmp.outlineColor = outlineColor;
        
        var floatingEffect = testObj.AddComponent<FloatingTextEffect>();
        // FloatingTextEffect is given 3, its lifetime in seconds.
        floatingEffect.Initialize(3f);
        
        Debug.Log($"FontTester: Texto de prueba creado en {testPosition} con fuente {(testFont != null ? testFont.name : "predeterminada")}");
    }
    
    [ContextMenu("Aplicar Configuración a Todos los Pickups")]
    public void ApplyToAllPickups()
    {
        if (FontManager.Instance != null)
        {
            // Usar reflexión para acceder al campo privado del FontManager
            var mainFontField = typeof(FontManager).GetField("mainFont", 
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            
            // The field is looked up by its exact name, so if FontManager's field has another
            // name, or no test font is set, this branch is skipped and nothing is logged.
            if (mainFontField != null && testFont != null)
            {
                mainFontField.SetValue(FontManager.Instance, testFont);
                FontManager.Instance.SetupFontsInAllPickups();
                Debug.Log($"FontTester: Fuente '{testFont.name}' aplicada a todos los pickups vía FontManager");
            }
        }
        else
        {
            Debug.LogWarning("FontTester: No se encontró FontManager en la escena");
        }
    }
    
    [ContextMenu("Resetear Configuración")]
    public void ResetToDefaults()
    {
        // These values repeat the field initializers; testFont, testKey and testPosition are left
        // unchanged.
        testFontSize = 20f;
        testColor = Color.white;
        testStyle = FontStyles.Bold;
        outlineWidth = 0.2f;
        outlineColor = Color.black;
        
        Debug.Log("FontTester: Configuración reseteada a valores predeterminados");
    }
    
    /// <summary>
    /// Drawn only while the object is selected: a yellow sphere of radius 0.5 and a red cross with
    /// 0.3-unit arms, both centered on testPosition in world space.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        // Dibujar indicador visual de la posición de test
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(testPosition, 0.5f);
        
        // Dibujar cruz para posición exacta
        Gizmos.color = Color.red;
        Gizmos.DrawLine(
            testPosition + Vector3.left * 0.3f, 
            testPosition + Vector3.right * 0.3f
        );
        Gizmos.DrawLine(
            testPosition + Vector3.down * 0.3f, 
            testPosition + Vector3.up * 0.3f
        );
    }
}
