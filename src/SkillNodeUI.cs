using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

/// <summary>
/// Componente UI para representar nodos individuales en el SkillTree
/// Maneja la visualización de estados y interacciones del jugador
/// </summary>
public class SkillNodeUI : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    [Header("Elementos Visuales")]
    [SerializeField] private Button nodeButton;
    [SerializeField] private Image nodeIcon;
    [SerializeField] private Image nodeBackground;
    [SerializeField] private TextMeshProUGUI nodeName;
    [SerializeField] private TextMeshProUGUI skillPointCost;
    [SerializeField] private GameObject purchasedIndicator;
    [SerializeField] private GameObject lockedIndicator;

    [Header("Estados Visuales")]
    [SerializeField] private Color availableColor = Color.white;
    [SerializeField] private Color unavailableColor = Color.gray;
    [SerializeField] private Color purchasedColor = Color.green;
    [SerializeField] private Color hoveredColor = Color.yellow;
    [SerializeField] private Color keystoneColor = new Color(1f, 0.84f, 0f, 1f); // Dorado

    [Header("Efectos")]
    [SerializeField] private GameObject hoverEffect;
    [SerializeField] private AudioClip hoverSFX;
    [SerializeField] private AudioClip clickSFX;

    // Referencias
    private SkillNodeData nodeData;
    private SkillTreeUI skillTreeUI;
    private SkillTreeManager skillTreeManager;
    private bool isInitialized = false;
    private bool isHovered = false;
    private Color originalColor;

    /// <summary>
    /// Inicializa el nodo con los datos y referencias
    /// </summary>
    public void Initialize(SkillNodeData data, SkillTreeUI treeUI, SkillTreeManager manager)
    {
        nodeData = data;
        skillTreeUI = treeUI;
        skillTreeManager = manager;
        isInitialized = true;

        SetupVisuals();
        RefreshState();
    }

    /// <summary>
    /// Configura los elementos visuales del nodo
    /// </summary>
    private void SetupVisuals()
    {
        if (nodeData == null) return;

        // Configurar texto
        if (nodeName != null)
            nodeName.text = nodeData.nodeName;

        // Configurar icono
        if (nodeIcon != null)
        {
            nodeIcon.sprite = nodeData.nodeIcon;
            nodeIcon.enabled = nodeData.nodeIcon != null;
        }

        // Configurar costo en puntos de habilidad
        if (skillPointCost != null)
        {
            // A cost of 1 or less hides the label instead of showing it, and it is never shown
            // again on a later Initialize.
            if (nodeData.skillPointCost > 1)
            {
                skillPointCost.text = nodeData.skillPointCost.ToString();
            }
            else
            {
                skillPointCost.gameObject.SetActive(false);
            }
        }

        // Configurar color base
        if (nodeBackground != null)
        {
            originalColor = nodeData.isKeystone ? keystoneColor : nodeData.nodeColor;
            nodeBackground.color = originalColor;
        }

        // Configurar botón
        if (nodeButton != null)
        {
            // Clearing first keeps repeated Initialize calls from stacking duplicate click
            // handlers.
            nodeButton.onClick.RemoveAllListeners();
            nodeButton.onClick.AddListener(OnNodeClicked);
        }

        // Agrandar los nodos clave
        if (nodeData.isKeystone)
        {
            // Scale is set before any hover animation; OnPointerExit returns a keystone to this
            // enlarged scale.
            transform.localScale = Vector3.one * 1.2f; // Hacer más grande
        }
    }

    /// <summary>
    /// Actualiza el estado visual del nodo
    /// </summary>
    public void RefreshState()
    {
        // The node stays blank until Initialize supplies data and a manager.
        if (!isInitialized || nodeData == null || skillTreeManager == null) return;

        bool isPurchased = skillTreeManager.IsNodePurchased(nodeData.nodeID);
        bool canPurchase = skillTreeManager.CanPurchaseNode(nodeData);

        // Actualizar indicadores
        if (purchasedIndicator != null)
            purchasedIndicator.SetActive(isPurchased);

        if (lockedIndicator != null)
            lockedIndicator.SetActive(!canPurchase && !isPurchased);

        // Actualizar botón
        if (nodeButton != null)
            nodeButton.interactable = !isPurchased;

        // Actualizar color de fondo
        if (nodeBackground != null)
        {
            Color targetColor;

            if (isPurchased)
            {
                targetColor = purchasedColor;
            }
            else if (canPurchase)
            {
                targetColor = availableColor;
            }
            else
            {
                targetColor = unavailableColor;
            }

            // Mezclar con color de keystone si es necesario
            if (nodeData.isKeystone && !isPurchased)
            {
                targetColor = Color.Lerp(targetColor, keystoneColor, 0.5f);
            }

            // While hovered the hover color stays; OnPointerExit calls this method again to apply
            // the state color.
            if (!isHovered)
            {
                nodeBackground.color = targetColor;
            }
        }

        // Actualizar transparencia e icono
        if (nodeIcon != null)
        {
            Color iconColor = nodeIcon.color;
            // Unavailable icons are shown at half opacity; only alpha changes, keeping any tint
            // set in the editor.
            iconColor.a = (canPurchase || isPurchased) ? 1f : 0.5f;
            nodeIcon.color = iconColor;
        }

        // Actualizar indicador de costo
        if (skillPointCost != null)
        {
            var costColor = skillPointCost.color;
            costColor.a = isPurchased ? 0.3f : 1f;
            skillPointCost.color = costColor;
        }
    }

    /// <summary>
    /// Maneja el clic en el nodo
    /// </summary>
    private void OnNodeClicked()
    {
        // Clicks can arrive twice, from the Button's onClick and from OnPointerClick, so
        // SelectNode may run twice per click.
        if (skillTreeUI == null || nodeData == null) return;

        // Reproducir sonido de click
        if (clickSFX != null && AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySFX(clickSFX);
        }

        // Notificar al SkillTreeUI
        skillTreeUI.SelectNode(nodeData);
    }

    /// <summary>
    /// Se ejecuta cuando el mouse entra en el nodo
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!isInitialized) return;

        isHovered = true;

        // Efecto visual de hover
        if (nodeBackground != null)
        {
            nodeBackground.color = hoveredColor;
        }

        if (hoverEffect != null)
            hoverEffect.SetActive(true);

        // Reproducir sonido de hover
        if (hoverSFX != null && AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySFX(hoverSFX);
        }

        // Animación de escala
        StartCoroutine(AnimateScale(Vector3.one * 1.1f, 0.1f));
    }

    /// <summary>
    /// Se ejecuta cuando el mouse sale del nodo
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        if (!isInitialized) return;

        isHovered = false;

        if (hoverEffect != null)
            hoverEffect.SetActive(false);

        // Volver a escala normal (la de un nodo clave es 1.2)
        StartCoroutine(AnimateScale(Vector3.one * (nodeData != null && nodeData.isKeystone ? 1.2f : 1f), 0.1f));

        // Volver al color normal
        RefreshState();
    }

    /// <summary>
    /// Se ejecuta en eventos de input UI
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        OnNodeClicked();
    }

    /// <summary>
    /// Animación para nodos disponibles (efecto de "llamado")
    /// </summary>
    public void PlayAvailableAnimation()
    {
        if (!isInitialized) return;

        StartCoroutine(AnimateAvailable());
    }

    /// <summary>
    /// Animación cuando se compra el nodo
    /// </summary>
    public void PlayPurchaseAnimation()
    {
        if (!isInitialized) return;

        StartCoroutine(AnimatePurchase());
    }

    /// <summary>
    /// Obtiene información del nodo para debugging
    /// </summary>
    public string GetNodeInfo()
    {
        if (nodeData == null) return "No data";

        // The null-conditional chain reports false for both states when there is no manager, so
        // this is usable before Initialize.
        bool isPurchased = skillTreeManager?.IsNodePurchased(nodeData.nodeID) ?? false;
        bool canPurchase = skillTreeManager?.CanPurchaseNode(nodeData) ?? false;

        return $"{nodeData.nodeName} - Purchased: {isPurchased}, Available: {canPurchase}";
    }

    void OnDestroy()
    {
        // Limpieza de coroutines
        StopAllCoroutines();
    }

    #region Context Menu para Testing

    [ContextMenu("Log Node Info")]
    private void Debug_LogNodeInfo()
    {
        Debug.Log(GetNodeInfo());
    }

    [ContextMenu("Play Available Animation")]
    private void Debug_PlayAvailableAnimation()
    {
        PlayAvailableAnimation();
    }

    [ContextMenu("Play Purchase Animation")]
    private void Debug_PlayPurchaseAnimation()
    {
        PlayPurchaseAnimation();
    }

    #endregion

    #region Coroutines

    /// <summary>
    /// Uses unscaled time so the tween still plays while the game is paused with timeScale zero.
    /// </summary>
    private IEnumerator AnimateScale(Vector3 targetScale, float duration)
    {
        Vector3 originalScale = transform.localScale;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            // t can pass 1 on the last frame; Lerp clamps it and the final assignment snaps to the
            // exact target.
            float t = elapsed / duration;
            transform.localScale = Vector3.Lerp(originalScale, targetScale, t);
            yield return null;
        }

        transform.localScale = targetScale;
    }

    private IEnumerator AnimateAvailable()
    {
        // Pulses relative to Vector3.one, not the current scale, so keystone nodes return to
        // normal size afterwards.
        Vector3 normalScale = Vector3.one;

        // Pulsar un poco para indicar disponibilidad
        yield return StartCoroutine(AnimateScaleWithEase(normalScale * 1.2f, 0.3f, EaseType.EaseOutBack));
        yield return StartCoroutine(AnimateScaleWithEase(normalScale, 0.2f, EaseType.EaseOutElastic));
    }

    private IEnumerator AnimatePurchase()
    {
        Vector3 normalScale = Vector3.one;

        // Efecto de compra - más dramático
        yield return StartCoroutine(AnimateScaleWithEase(normalScale * 1.3f, 0.2f, EaseType.EaseOutBack));

        // Volver a la escala normal
        StartCoroutine(AnimateScaleWithEase(normalScale, 0.3f, EaseType.EaseOutBounce));

        // Cambiar a color de comprado
        if (nodeBackground != null)
        {
            // Fades from white, not from the current background color, so the fade starts with a
            // jump.
            yield return StartCoroutine(AnimateColor(Color.white, purchasedColor, 0.5f));
        }
    }

    private IEnumerator AnimateScaleWithEase(Vector3 targetScale, float duration, EaseType easeType)
    {
        Vector3 originalScale = transform.localScale;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            // Eased curves are unclamped here; t above 1 in the final frame is corrected by the
            // assignment after the loop.
            float t = elapsed / duration;

            float easedT = ApplyEase(t, easeType);
            transform.localScale = Vector3.Lerp(originalScale, targetScale, easedT);

            yield return null;
        }

        transform.localScale = targetScale;
    }

    private IEnumerator AnimateColor(Color fromColor, Color toColor, float duration)
    {
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = elapsed / duration;

            if (nodeBackground != null)
            {
                nodeBackground.color = Color.Lerp(fromColor, toColor, t);
            }

            yield return null;
        }

        if (nodeBackground != null)
        {
            nodeBackground.color = toColor;
        }
    }

    #endregion

    #region Easing Functions

    private enum EaseType
    {
        Linear,
        EaseOutBack,
        EaseOutBounce,
        EaseOutElastic
    }

    private float ApplyEase(float t, EaseType easeType)
    {
        switch (easeType)
        {
            case EaseType.EaseOutBack:
                float c1 = 1.70158f;
                float c3 = c1 + 1f;
                // Ease-out with overshoot: peaks about 10 percent past the target before settling
                // at 1 when t is 1.
                return 1 + c3 * Mathf.Pow(t - 1, 3) + c1 * Mathf.Pow(t - 1, 2);

            case EaseType.EaseOutBounce:
                const float n1 = 7.5625f;
                const float d1 = 2.75f;

                // Four parabolic arcs with shrinking peaks; each branch returns 1 at the end of
                // its segment, giving bounces at 0.75, 0.9375 and 0.984375.
                if (t < 1 / d1)
                {
                    return n1 * t * t;
                }
                else if (t < 2 / d1)
                {
                    return n1 * (t -= 1.5f / d1) * t + 0.75f;
                }
                else if (t < 2.5f / d1)
                {
                    return n1 * (t -= 2.25f / d1) * t + 0.9375f;
                }
                else
                {
                    return n1 * (t -= 2.625f / d1) * t + 0.984375f;
                }

            case EaseType.EaseOutElastic:
                float c4 = (2 * Mathf.PI) / 3;
                // Exact 0 and 1 are special-cased so the curve starts and ends precisely; between
                // them it oscillates around 1 with decaying amplitude.
                return t == 0 ? 0 : t == 1 ? 1 : Mathf.Pow(2, -10 * t) * Mathf.Sin((t * 10 - 0.75f) * c4) + 1;

            default:
                return t; // Linear
        }
    }

    #endregion
}
