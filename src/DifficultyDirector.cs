using UnityEngine;
using System.Collections.Generic;
using System.Linq; // Necesario para usar .Where, .ToList

/// <summary>
/// Singleton that plans each wave by spending a threat budget on enemies at random; the budget
/// grows with elapsed time, waves generated and player level.
/// </summary>
public class DifficultyDirector : MonoBehaviour
{
    // PATRÓN SINGLETON: Para que cualquier script pueda acceder a él fácilmente.
    public static DifficultyDirector Instance { get; private set; }

    [Header("Enemy Database")]
    [Tooltip("Lista de todas las 'fichas' de enemigos que el director puede elegir para spawnear.")]
    [SerializeField] private List<EnemyData> availableEnemies = new List<EnemyData>();

    [Header("Difficulty Calculation")]
    [Tooltip("Factor de cuánto aumenta la dificultad por cada segundo que pasa.")]
    [SerializeField] private float timeDifficultyFactor = 0.01f;
    [Tooltip("Factor de cuánto aumenta la dificultad por cada oleada completada.")]
    [SerializeField] private float waveDifficultyFactor = 1.0f;
    [Tooltip("Factor de cuánto aumenta la dificultad por cada nivel del jugador.")]
    [SerializeField] private float playerLevelDifficultyFactor = 0.5f;

    [Header("Threat Budget Calculation")]
    [Tooltip("Presupuesto de amenaza base para la primera oleada.")]
    [SerializeField] private int baseThreatBudget = 50;
    [Tooltip("Cuántos puntos de presupuesto se añaden por cada punto de dificultad.")]
    [SerializeField] private int budgetPerDifficultyPoint = 10;
    [Tooltip("Límite máximo de presupuesto para evitar oleadas infinitamente grandes.")]
    [SerializeField] private int maxThreatBudget = 1000;

    // --- Estado Interno (para balancear) ---
    private float elapsedTime = 0;
    private int currentWave = 0;
    private PlayerProgression playerProgression;

    // Propiedad pública para que otros scripts (como CombatManager) puedan leer el nivel de dificultad actual
    public int CurrentDifficultyLevel { get; private set; } = 0;

    void Awake()
    {
        // Lógica del Singleton
        if (Instance != null && Instance != this)
        {
            // Destroys the whole duplicate GameObject, including any other components on it, so
            // the first instance and its state survive scene loads.
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        // Necesitamos acceso a la progresión del jugador para el cálculo de dificultad.
        playerProgression = FindObjectOfType<PlayerProgression>();
        if (playerProgression == null)
        {
            Debug.LogWarning("DifficultyDirector: No se encontró PlayerProgression. La dificultad por nivel de jugador no funcionará.");
        }
        
        // Reseteamos el estado interno al iniciar
        ResetDirector();
    }
    
    public void ResetDirector()
    {
        elapsedTime = 0;
        currentWave = 0;
        // Re-encontrar la reference por si acaso se recarga la escena
        playerProgression = FindObjectOfType<PlayerProgression>();
        UpdateDifficultyLevel();
        Debug.Log("<color=green>Difficulty Director ha sido reseteado.</color>");
    }

    void Update()
    {
        // Time keeps adding up even at timeScale 0 only if deltaTime is unscaled; here it uses
        // scaled time, so paused time doesn't count.
        elapsedTime += Time.deltaTime;
        UpdateDifficultyLevel();
    }

    private void UpdateDifficultyLevel()
    {
        // Calculamos la dificultad basándonos en tus factores sugeridos.
        float timeDiff = elapsedTime * timeDifficultyFactor;
        float waveDiff = currentWave * waveDifficultyFactor;
        
        float playerLevelDiff = 0;
        if (playerProgression != null && playerProgression.CurrentLevel > 0)
        {
            playerLevelDiff = playerProgression.CurrentLevel * playerLevelDifficultyFactor;
        }

        // Sumamos todos los componentes para obtener la "Puntuación de Dificultad" total.
        CurrentDifficultyLevel = Mathf.FloorToInt(timeDiff + waveDiff + playerLevelDiff);
    }

    /// <summary>
    /// El cerebro del spawner. Planifica una oleada completa.
    /// </summary>
    /// <returns>Una lista de EnemyData de los enemigos a spawnear.</returns>
    public List<EnemyData> GenerateWave()
    {
        // The wave counter goes up before the budget is calculated, so the first wave already
        // counts as 1 toward difficulty.
        currentWave++;
        UpdateDifficultyLevel(); // Nos aseguramos de tener el valor más reciente

        // 1. Calcular el presupuesto de amenaza para esta oleada
        int threatBudget = baseThreatBudget + (CurrentDifficultyLevel * budgetPerDifficultyPoint);
        threatBudget = Mathf.Min(threatBudget, maxThreatBudget); // Aplicamos el límite

        var enemiesToSpawn = new List<EnemyData>();
        // Enemies with zero or negative cost are left out; otherwise the loop could pick them
        // forever without the budget going down. This line throws if any entry in the list is
        // null.
        var spawnable = availableEnemies.Where(e => e.threatCost > 0).ToList();

        Debug.Log($"<color=orange>--- Planeando Oleada {currentWave} ---</color>\nNivel Dificultad: {CurrentDifficultyLevel}, Presupuesto: {threatBudget}");

        // 2. Comprar enemigos hasta que nos quedemos sin presupuesto
        while (threatBudget > 0 && spawnable.Count > 0)
        {
            // Filtramos los enemigos que podemos permitirnos con el presupuesto restante
            var cheapEnemies = spawnable.Where(e => e.threatCost <= threatBudget).ToList();

            if (cheapEnemies.Count == 0)
            {
                // Stops when every remaining enemy costs more than the leftover budget, so some
                // budget can go unspent. An empty list gives an empty wave.
                break; // No tenemos suficiente dinero para comprar ni al más barato
            }

            // Elegimos un enemigo al azar de los que podemos permitirnos
            EnemyData chosenEnemy = cheapEnemies[Random.Range(0, cheapEnemies.Count)];

            // Añadimos el enemigo a la lista y restamos su coste del presupuesto
            enemiesToSpawn.Add(chosenEnemy);
            threatBudget -= chosenEnemy.threatCost;
        }

        Debug.Log($"<color=orange>Oleada {currentWave} planeada con {enemiesToSpawn.Count} enemigos.</color>");
        
        return enemiesToSpawn;
    }
}
