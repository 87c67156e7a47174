using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

/// <summary>
/// Singleton de la partida: lleva la puntuación, da acceso a la moneda de la run (el oro guardado
/// por MetaProgressionManager), pasa al ataque especial del jugador el objetivo que toca su fantasma
/// y termina la partida cuando el jugador muere.
/// </summary>
public class GameManager : MonoBehaviour
{
    public static GameManager Instance { get; private set; }

    [Header("Fin de partida")]
    [Tooltip("Escena a la que se vuelve cuando muere el jugador.")]
    [SerializeField] private string mainMenuSceneName = "MainMenu";
    [Tooltip("Segundos (en tiempo real) entre la muerte del jugador y la vuelta al menú.")]
    [SerializeField] private float returnToMenuDelay = 2f;

    /// <summary>
    /// ScoreUI se suscribe para mostrar la puntuación cada vez que cambia.
    /// </summary>
    public UnityEvent<int> OnScoreChanged { get; } = new UnityEvent<int>();

    public int Score { get; private set; }

    /// <summary>
    /// La moneda que se gasta en la tienda de la partida: el oro guardado.
    /// </summary>
    public int CurrentCurrency => MetaProgressionManager.Instance.LoadTotalCurrency();

    private bool isGameOver;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void AddScore(int amount)
    {
        Score += amount;
        OnScoreChanged.Invoke(Score);
    }

    /// <summary>
    /// Gasta oro de la tienda de la partida; devuelve false sin gastar nada si no alcanza.
    /// </summary>
    public bool SpendCurrency(int amount)
    {
        return MetaProgressionManager.Instance.TrySpendCurrencies(new CurrencyCollection(new CurrencyAmount(CurrencyType.Gold, amount)));
    }

    /// <summary>
    /// El fantasma del dash tocó un objetivo del ataque especial automático: el ataque especial del
    /// jugador (PlayerShooting) se encarga de él.
    /// </summary>
    public void InitiateAutomaticSpecialAttack(GameObject target)
    {
        PlayerShooting playerShooting = FindObjectOfType<PlayerShooting>();
        if (playerShooting == null)
        {
            Debug.LogWarning("GameManager: no hay PlayerShooting para el ataque especial automático.");
            return;
        }
        playerShooting.ExecuteSpecialAttack(target);
    }

    /// <summary>
    /// PlayerHealth lo llama al final de la secuencia de muerte: la partida termina y se vuelve al
    /// menú principal.
    /// </summary>
    public void PlayerDied()
    {
        if (isGameOver) return;
        isGameOver = true;
        Debug.Log($"GameManager: el jugador ha muerto. Fin de la partida con {Score} puntos.");
        StartCoroutine(ReturnToMenu());
    }

    private System.Collections.IEnumerator ReturnToMenu()
    {
        yield return new WaitForSecondsRealtime(returnToMenuDelay);
        Time.timeScale = 1f;
        SceneManager.LoadScene(mainMenuSceneName);
    }
}
