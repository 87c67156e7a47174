/*
 * Builds the hangar screen. It shows the saved total currency, creates one upgrade card per entry
 * in the upgrade list, and wires explicit gamepad navigation. The purchase buttons and three
 * external buttons form a vertical chain, with the start button between the cards and the reset
 * button. InitializeHangar runs on Start and again after a progress reset, so the currency text
 * and all cards are rebuilt from scratch each time. Each card receives this manager in its
 * Initialize call.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class HangarUIManager : MonoBehaviour
{
    [Header("Referencias de UI")]
    [SerializeField] private TextMeshProUGUI totalCurrencyText;
    [SerializeField] private Transform upgradesContainer;
    [SerializeField] private GameObject permanentUpgradeCardPrefab;

    [Header("Botones Externos para Navegación")]
    [SerializeField] private Button startRunButton;
    [SerializeField] private Button returnToMenuButton;
    [SerializeField] private Button resetProgressButton;

    [Header("Datos de Mejoras")]
    [Tooltip("La lista de TODAS las mejoras permanentes que se pueden comprar en el juego.")]
    [SerializeField] private List<PermanentUpgradeData> allPermanentUpgrades;

    void Start()
    {
        InitializeHangar();
    }

    public void InitializeHangar()
    {
        UpdateCurrencyDisplay();
        PopulateUpgradeCards();
    }

    public void UpdateCurrencyDisplay()
    {
        if (totalCurrencyText != null && MetaProgressionManager.Instance != null)
        {
            // The total is read through LoadTotalCurrency on every call, not cached here.
            totalCurrencyText.text = MetaProgressionManager.Instance.LoadTotalCurrency().ToString();
        }
    }

    private void PopulateUpgradeCards()
    {
        // Returning here also skips the navigation rebuild and the initial focus.
        if (upgradesContainer == null || permanentUpgradeCardPrefab == null) return;

        // The old cards go at once, from the last one back, so the navigation and focus set below
        // see only the new ones; Destroy would leave them in the container until the frame ends.
        for (int i = upgradesContainer.childCount - 1; i >= 0; i--)
        {
            DestroyImmediate(upgradesContainer.GetChild(i).gameObject);
        }

        foreach (PermanentUpgradeData upgrade in allPermanentUpgrades)
        {
            GameObject cardGameObject = Instantiate(permanentUpgradeCardPrefab, upgradesContainer);
            PermanentUpgradeCardController card = cardGameObject.GetComponent<PermanentUpgradeCardController>();
            if (card != null)
            {
                card.Initialize(upgrade, this);
            }
        }

        UpdateGamepadNavigation();
    }

    public void UpdateGamepadNavigation()
    {
        List<Button> upgradeButtons = new List<Button>();
        // Only interactable purchase buttons join the chain, so unaffordable cards are skipped.
        // Example: cards A, B, C with B not buyable give [A, C], so A moves down to C and C moves
        // down to the start button.
        foreach (Transform child in upgradesContainer)
        {
            PermanentUpgradeCardController card = child.GetComponent<PermanentUpgradeCardController>();
            if (card != null && card.PurchaseButton.interactable)
            {
                upgradeButtons.Add(card.PurchaseButton);
            }
        }

        for (int i = 0; i < upgradeButtons.Count; i++)
        {
            Navigation nav = upgradeButtons[i].navigation;
            nav.mode = Navigation.Mode.Explicit;
            // Both ends of the chain lead to the start button: up from the first button and down
            // from the last.
            nav.selectOnUp = i > 0 ? upgradeButtons[i - 1] : startRunButton;
            nav.selectOnDown = i < upgradeButtons.Count - 1 ? upgradeButtons[i + 1] : startRunButton;
            upgradeButtons[i].navigation = nav;
        }

        if (startRunButton != null)
        {
            Navigation nav = startRunButton.navigation;
            nav.mode = Navigation.Mode.Explicit;
            nav.selectOnUp = resetProgressButton;
            // With no buyable cards, moving down from start goes to the return-to-menu button
            // instead.
            nav.selectOnDown = upgradeButtons.Count > 0 ? upgradeButtons[0] : returnToMenuButton;
            startRunButton.navigation = nav;
        }

        if (returnToMenuButton != null)
        {
            Navigation nav = returnToMenuButton.navigation;
            nav.mode = Navigation.Mode.Explicit;
            // Only the up link is set here, so this button's other directions keep their Inspector
            // values.
            nav.selectOnUp = startRunButton;
            returnToMenuButton.navigation = nav;
        }

        if (resetProgressButton != null)
        {
            Navigation nav = resetProgressButton.navigation;
            nav.mode = Navigation.Mode.Explicit;
            nav.selectOnDown = startRunButton;
            resetProgressButton.navigation = nav;
        }

        // Focus goes to the first buyable card if there is one, otherwise to the start button. If
        // neither exists, the current selection is left unchanged.
        GameObject selectGO = null;
        if (upgradeButtons.Count > 0) {
            selectGO = upgradeButtons[0].gameObject;
        } else if (startRunButton != null) {
            selectGO = startRunButton.gameObject;
        }

        if (selectGO != null) {
            EventSystem.current.SetSelectedGameObject(selectGO);
            Debug.Log("Navegación RECONSTRUIDA. Foco puesto en: " + selectGO.name);
        }
    }

    public void StartRun()
    {
        Debug.Log("Cargando escena de juego 'SampleScene'...");
        // The scene is loaded by its literal name, so it must be listed in the build settings
        // under exactly this name.
        SceneManager.LoadScene("SampleScene");
    }

    public void ReturnToMainMenu()
    {
        Debug.Log("Volviendo al menú principal 'MainMenu'...");
        SceneManager.LoadScene("MainMenu");
    }

    public void ResetPlayerProgress()
    {
        if (MetaProgressionManager.Instance != null)
        {
            MetaProgressionManager.Instance.ResetAllProgress();
        }
        Debug.Log("Refrescando la UI del Hangar después del reseteo.");
        // The hangar is rebuilt even when no MetaProgressionManager exists, in which case the
        // currency text keeps its previous value.
        InitializeHangar();
    }
}
