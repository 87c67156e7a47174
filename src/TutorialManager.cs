using UnityEngine;
using UnityEngine.UI; // Necesario para la interfaz de usuario
using System.Collections; // Necesario para las corrutinas

/// <summary>
/// Gestiona la lógica del tutorial: ralentiza el juego, muestra mensajes y espera una señal para continuar.
/// Diseñado para ser un Singleton para fácil acceso desde cualquier script.
/// </summary>
public class TutorialManager : MonoBehaviour
{
    public static TutorialManager Instance { get; private set; }

    [Header("Tutorial UI")]
    [Tooltip("El objeto de UI que contiene la imagen del globo y el texto.")]
    [SerializeField] private GameObject tutorialPopupPrefab;
    [Tooltip("Referencia al Canvas principal donde se instanciará el popup.")]
    [SerializeField] private Canvas mainCanvas;

    [Header("Slow Motion Settings")]
    [Tooltip("El factor de ralentización del tiempo durante el tutorial.")]
    [SerializeField] private float tutorialSlowdownFactor = 0.05f;
    [Tooltip("Duración del fade-in/out del popup.")]
    [SerializeField] private float popupFadeDuration = 0.3f;

    // Flags para asegurar que cada tutorial se muestre solo una vez.
    private bool _diveBombTutorialShown = false;
    private bool _laserCounterTutorialShown = false;

    // Referencia a la instancia del popup actual para poder destruirla.
    private GameObject _currentPopupInstance;

    private void Awake()
    {
        Debug.Log("TutorialManager.Awake() se está ejecutando! La instancia está a punto de ser creada.");
        // Lógica del Singleton.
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
    /// Punto de entrada para el tutorial de embestida.
    /// </summary>
    public void TryShowDiveBombTutorial(Transform enemyTransform)
    {
        // The shown flag is set before the coroutine starts, so a prefab that fails validation
        // still uses up this tutorial.
        if (_diveBombTutorialShown || tutorialPopupPrefab == null) return;

        _diveBombTutorialShown = true;
        string message = "¡Esquiva este ataque!";
        StartCoroutine(ShowTutorialPopupCoroutine(enemyTransform, message));
    }

    /// <summary>
    /// Punto de entrada para el tutorial del contraataque láser.
    /// </summary>
    public void TryShowLaserCounterTutorial(Transform projectileTransform)
    {
        if (_laserCounterTutorialShown || tutorialPopupPrefab == null) return;
        
        _laserCounterTutorialShown = true;
        string message = "¡Usa el DASH para contraatacar!";
        StartCoroutine(ShowTutorialPopupCoroutine(projectileTransform, message));
    }

    /// <summary>
    /// Slows time until any key is pressed, then restores timeScale to 1, overriding any slow
    /// motion running at that moment.
    /// </summary>
    private IEnumerator ShowTutorialPopupCoroutine(Transform target, string message)
    {
        // --- Inicio de la secuencia del tutorial ---

        // A popup still on screen keeps its place in _currentPopupInstance: this one waits until
        // that popup has been answered and removed.
        yield return new WaitWhile(() => _currentPopupInstance != null);
        
        // 1. Ralentizar el tiempo.
        Time.timeScale = tutorialSlowdownFactor;

        // 2. Instanciar y configurar el popup.
        _currentPopupInstance = Instantiate(tutorialPopupPrefab, mainCanvas.transform);
        
        // Asumimos que el texto es un hijo del popup. Ajusta esto si tu prefab es diferente.
        var messageText = _currentPopupInstance.GetComponentInChildren<Text>();
        var popupImage = _currentPopupInstance.GetComponent<Image>();
        var canvasGroup = _currentPopupInstance.GetComponent<CanvasGroup>();

        // On a misconfigured prefab, time is restored at once so the game does not stay slowed.
        if (messageText == null || popupImage == null || canvasGroup == null)
        {
            Debug.LogError("Tutorial Popup Prefab no está configurado correctamente. Necesita componentes Image, Text y CanvasGroup.");
            Time.timeScale = 1f;
            Destroy(_currentPopupInstance);
            yield break;
        }

        messageText.text = message;
        canvasGroup.alpha = 0f; // Empezar transparente

        // 3. Fade In: El pop-up aparece suavemente.
        float timer = 0f;
        while (timer < popupFadeDuration)
        {
            // Actualizar la posición en cada frame para que siga al objetivo.
            if (target != null)
            {
                // The popup follows the target only during the fade-in; after that it stays where
                // it last was.
                Vector2 screenPos = Camera.main.WorldToScreenPoint(target.position);
                _currentPopupInstance.transform.position = screenPos;
            }

            canvasGroup.alpha = Mathf.Lerp(0f, 1f, timer / popupFadeDuration);
            // At a factor of 0.05, scaled time would stretch a 0.3 s fade to 6 real seconds.
            timer += Time.unscaledDeltaTime; // Usar unscaledDeltaTime porque el tiempo está ralentizado
            yield return null;
        }
        canvasGroup.alpha = 1f;

        // 4. Esperar la entrada del jugador: Muestra el mensaje hasta que se presiona una tecla.
        // Usamos WaitUntil, que pausa la corrutina hasta que la condición se cumple.
        yield return new WaitUntil(() => Input.anyKeyDown);

        // 5. Fade Out: El pop-up desaparece suavemente.
        timer = 0f;
        while (timer < popupFadeDuration)
        {
            canvasGroup.alpha = Mathf.Lerp(1f, 0f, timer / popupFadeDuration);
            timer += Time.unscaledDeltaTime;
            yield return null;
        }
        
        // 6. Destruir el pop-up y restaurar el tiempo.
        Destroy(_currentPopupInstance);
        Time.timeScale = 1f;
    }
}
