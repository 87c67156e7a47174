using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Collections;
using UnityEngine.UI;

public class InGameStoreUI : MonoBehaviour
{
    [Header("Referencias de UI")]
    [Tooltip("El prefab para un único item en la tienda. Debe tener un script StoreItemUI.")]
    [SerializeField] private GameObject storeItemPrefab;
    [Tooltip("El transform padre donde se instanciarán los items de la tienda (debe tener un GridLayoutGroup).")]
    [SerializeField] private Transform gridContainer;
    [Tooltip("El panel que mostrará la descripción del item seleccionado. Debe tener un TextMeshProUGUI como hijo.")]
    [SerializeField] private GameObject descriptionPanel;
    private TextMeshProUGUI descriptionText;

    [Header("Referencias de Sistema")]
    private PlayerStats playerStats;
    private MetaProgressionManager metaProgressionManager;
    private PauseManager pauseManager; // Referencia al PauseManager
    private bool shouldRefocusGamepad;

    /// <summary>
    /// Runs each time the store is opened, so references are looked up again and the items are
    /// rebuilt with current data.
    /// </summary>
    private void OnEnable()
    {
        playerStats = FindObjectOfType<PlayerStats>();
        metaProgressionManager = MetaProgressionManager.Instance;
        pauseManager = FindObjectOfType<PauseManager>(); // Encontramos el PauseManager

        if (playerStats == null || metaProgressionManager == null || storeItemPrefab == null || gridContainer == null || pauseManager == null)
        {
            Debug.LogError("InGameStoreUI: Faltan referencias cruciales (PlayerStats, MetaProgressionManager, PauseManager, Prefab o Contenedor). La tienda no se puede generar.");
            // With a reference missing, the store stays empty and no description text is resolved.
            return;
        }

        if (descriptionPanel != null)
        {
            descriptionText = descriptionPanel.GetComponentInChildren<TextMeshProUGUI>(true);
            if (descriptionText == null)
            {
                Debug.LogError("InGameStoreUI: El 'descriptionPanel' no tiene un componente TextMeshProUGUI en sus hijos.", descriptionPanel);
            }
            // The panel starts hidden on every opening until an item calls ShowDescription.
            descriptionPanel.SetActive(false); // Aseguramos que esté oculto al inicio
        }

        GenerateStoreItems();
    }

    public void GenerateStoreItems(bool restoreGamepadFocusAfter = false)
    {
        // Stored per call, so a rebuild without the flag never moves focus.
        shouldRefocusGamepad = restoreGamepadFocusAfter;
        // 1. Limpiar la tienda actual
        foreach (Transform child in gridContainer)
        {
            // Destroy is deferred until the end of the frame, so the old items stay children of
            // gridContainer for the rest of this frame.
            Destroy(child.gameObject);
        }

        // 2. Obtener todos los datos de mejoras
        List<PermanentUpgradeData> upgrades = playerStats.GetAllPermanentUpgrades();

        // An empty list leaves the grid cleared and skips the refocus.
        if (upgrades == null || upgrades.Count == 0)
        {
            Debug.LogWarning("InGameStoreUI: No se encontraron mejoras permanentes en PlayerStats.");
            return;
        }

        // 3. Crear un item en la UI por cada mejora encontrada
        foreach (PermanentUpgradeData upgrade in upgrades)
        {
            GameObject itemInstance = Instantiate(storeItemPrefab, gridContainer);
            StoreItemUI itemUI = itemInstance.GetComponent<StoreItemUI>();

            if (itemUI != null)
            {
                itemUI.Setup(upgrade, this);
            }
            else
            {
                Debug.LogError("El prefab 'storeItemPrefab' no tiene el componente 'StoreItemUI'.", storeItemPrefab);
            }
        }

        // 4. Si se nos indica específicamente, re-seleccionar el primer botón comprable automáticamente sin confiar en Unity asignar el foco solo
        if (shouldRefocusGamepad)
        {
            StartCoroutine(SelectFirstInteractableButton());
        }
    }

    private System.Collections.IEnumerator SelectFirstInteractableButton()
    {
        yield return null; // Esperar un frame a que Unity termine de instanciar y crear los botones

        // Reseteamos forzosamente el foco limpiando el estado previo para que Unity no lo mantenga congelado
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);

        // By the next frame the items destroyed during the rebuild are gone, so this search only
        // sees the new ones.
        Button firstInteractable = null;
        foreach (Transform child in gridContainer)
        {
            // Only a Button on the item's root object is found; buttons nested deeper inside an
            // item are skipped.
            Button btn = child.GetComponent<Button>();
            if (btn != null && btn.interactable)
            {
                firstInteractable = btn;
                break;
            }
        }

        // If nothing can be bought, the selection stays cleared and PauseManager is not updated.
        if (firstInteractable != null)
        {
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(firstInteractable.gameObject);
            pauseManager.LinkStoreNavigation(firstInteractable); // Vincula inmediatamente la botonera a la huella B
        }
    }

    // Métodos para controlar la descripción
    public void ShowDescription(string description)
    {
        // Shows nothing when the panel has no text component, while HideDescription needs only the
        // panel.
        if (descriptionPanel != null && descriptionText != null)
        {
            descriptionText.text = description;
            descriptionPanel.SetActive(true);
        }
    }

    public void HideDescription()
    {
        if (descriptionPanel != null)
        {
            descriptionPanel.SetActive(false);
        }
    }
}
