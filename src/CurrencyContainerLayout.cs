using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Configura automáticamente el layout del CurrencyContainer para que los elementos se alineen en una sola fila.
/// Este script se ejecuta desde el editor y en tiempo de ejecución.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class CurrencyContainerLayout : MonoBehaviour
{
    /// <summary>
    /// Only one of the two layout groups is kept at a time, so they never both position the same
    /// children.
    /// </summary>
    [Header("Configuración de Layout")]
    [SerializeField] private LayoutType layoutType = LayoutType.Horizontal;
    [SerializeField] private float spacing = 10f;
    [SerializeField] private TextAnchor alignment = TextAnchor.MiddleCenter;
    
    [Header("Configuración de Grid (solo si layoutType = Grid)")]
    [SerializeField] private Vector2 cellSize = new Vector2(80f, 25f);
    /// <summary>
    /// Read only by the grid layout, where it becomes the fixed column count.
    /// </summary>
    [SerializeField] private int maxColumns = 3;
    
    [Header("Debug")]
    [SerializeField] private bool enableLogging = false;
    
    public enum LayoutType
    {
        Horizontal,  // Todos en una sola fila
        Grid         // Organizados en filas de maxColumns columnas
    }
    
    /// <summary>
    /// Builds the layout group as soon as the object loads. Later changes go through the setters or
    /// OnValidate.
    /// </summary>
    void Awake()
    {
        SetupLayout();
    }
    
    /// <summary>
    /// Inspector edits made outside play mode change only the serialized fields. The layout
    /// components are rebuilt the next time SetupLayout runs.
    /// </summary>
    void OnValidate()
    {
        // Solo reconfigurar mientras el juego está en ejecución
        if (Application.isPlaying)
        {
            SetupLayout();
        }
    }
    
    /// <summary>
    /// Configura el layout según la configuración actual
    /// </summary>
    public void SetupLayout()
    {
        if (layoutType == LayoutType.Horizontal)
        {
            SetupHorizontalLayout();
        }
        else if (layoutType == LayoutType.Grid)
        {
            SetupGridLayout();
        }
        
        if (enableLogging)
        {
            Debug.Log($"[CurrencyContainerLayout] Layout '{layoutType}' configurado en '{gameObject.name}'");
        }
    }
    
    /// <summary>
    /// Configura layout horizontal: todos en una sola fila
    /// </summary>
    private void SetupHorizontalLayout()
    {
        // Remover GridLayoutGroup si existe
        GridLayoutGroup gridLayout = GetComponent<GridLayoutGroup>();
        if (gridLayout != null)
        {
            // Removed at once, in play mode too: Destroy is deferred to the end of the frame, and
            // no other layout group can be added while this one is still on the object.
            DestroyImmediate(gridLayout);
        }
        
        // Agregar o configurar HorizontalLayoutGroup
        HorizontalLayoutGroup horizontalLayout = GetComponent<HorizontalLayoutGroup>();
        bool addedHere = horizontalLayout == null;
        if (addedHere)
        {
            horizontalLayout = gameObject.AddComponent<HorizontalLayoutGroup>();
        }
        
        // Configurar propiedades del layout horizontal
        horizontalLayout.spacing = spacing;
        horizontalLayout.childAlignment = alignment;
        // Children get their preferred width and height instead of being stretched to fill the
        // row, so a short counter stays narrow and childAlignment places the leftover space.
        horizontalLayout.childForceExpandWidth = false;
        horizontalLayout.childForceExpandHeight = false;
        horizontalLayout.childControlWidth = true;
        horizontalLayout.childControlHeight = true;
        horizontalLayout.childScaleWidth = false;
        horizontalLayout.childScaleHeight = false;
        
        // Configurar padding
        if (addedHere)
        {
            // Padding is only assigned to a group added here, so a padding set in the Inspector is
            // kept. The default is 5 px on every side.
            horizontalLayout.padding = new RectOffset(5, 5, 5, 5);
        }
    }
    
    /// <summary>
    /// Configura layout de grid: organizados en múltiples filas
    /// </summary>
    private void SetupGridLayout()
    {
        // Remover HorizontalLayoutGroup si existe
        HorizontalLayoutGroup horizontalLayout = GetComponent<HorizontalLayoutGroup>();
        if (horizontalLayout != null)
        {
            DestroyImmediate(horizontalLayout);
        }
        
        // Agregar o configurar GridLayoutGroup
        GridLayoutGroup gridLayout = GetComponent<GridLayoutGroup>();
        bool addedHere = gridLayout == null;
        if (addedHere)
        {
            gridLayout = gameObject.AddComponent<GridLayoutGroup>();
        }
        
        // Configurar propiedades del grid layout
        gridLayout.cellSize = cellSize;
        // The grid uses half the row spacing on both axes, so a spacing of 10 gives 5 px between
        // columns and between rows.
        gridLayout.spacing = new Vector2(spacing * 0.5f, spacing * 0.5f);
        gridLayout.childAlignment = alignment;
        // Cells fill left to right from the top-left corner and wrap every maxColumns items, so
        // seven counters with maxColumns 3 give rows of 3, 3 and 1. Every cell takes cellSize
        // whatever its content.
        gridLayout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        gridLayout.constraintCount = maxColumns;
        gridLayout.startCorner = GridLayoutGroup.Corner.UpperLeft;
        gridLayout.startAxis = GridLayoutGroup.Axis.Horizontal;
        
        // Configurar padding
        if (addedHere)
        {
            gridLayout.padding = new RectOffset(5, 5, 5, 5);
        }
    }
    
    /// <summary>
    /// Método público para cambiar el tipo de layout en tiempo de ejecución
    /// </summary>
    public void SetLayoutType(LayoutType newType)
    {
        // Rebuilding is skipped when the type does not change. SetSpacing and SetAlignment always
        // rebuild.
        if (layoutType != newType)
        {
            layoutType = newType;
            SetupLayout();
        }
    }
    
    /// <summary>
    /// Método público para ajustar el spacing
    /// </summary>
    public void SetSpacing(float newSpacing)
    {
        spacing = newSpacing;
        SetupLayout();
    }
    
    /// <summary>
    /// Método público para ajustar el alignment
    /// </summary>
    public void SetAlignment(TextAnchor newAlignment)
    {
        alignment = newAlignment;
        SetupLayout();
    }
}
