using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// Sistema que gestiona las recompensas otorgadas por la destruccion de enemigos
/// </summary>
public class EnemyRewardSystem : MonoBehaviour
{
    /// <summary>
    /// Unlike the other managers, this one persists across scene loads; the first instance wins.
    /// </summary>
    public static EnemyRewardSystem Instance { get; private set; }
    
    [Header("Configuración de Recompensas")]
    [Tooltip("Recompensas por defecto para enemigos básicos")]
    [SerializeField] private EnemyRewardData defaultReward;
    
    [Header("Recompensas Específicas")]
    [Tooltip("Lista de recompensas específicas por tipo de enemigo")]
    [SerializeField] private List<EnemyRewardMapping> enemyRewards;
    
    [Header("Prefabs de Monedas")]
    [Tooltip("Prefab para el pickup de Gold")]
    [SerializeField] private GameObject goldPickupPrefab;
    [Tooltip("Prefab para el pickup de Crystals")]
    [SerializeField] private GameObject crystalPickupPrefab;
    [Tooltip("Prefab para el pickup de Essence")]
    [SerializeField] private GameObject essencePickupPrefab;
    
    [Header("Configuración de Drops")]
    [Tooltip("Si está habilitado, crea prefabs físicos en lugar de solo efectos de texto")]
    [SerializeField] private bool createPhysicalPickups = true;
    [Tooltip("Probabilidad de crear un prefab físico vs solo efecto de texto")]
    [SerializeField, Range(0f, 1f)] private float physicalPickupChance = 0.8f;

    [Header("Spawn Position Variation")]
    [SerializeField, Tooltip("Radio de dispersión para los pickups spawneados (en unidades del mundo)")]
    private float pickupSpreadRadius = 1.5f;
    [SerializeField, Tooltip("Número máximo de intentos para encontrar una posición válida")]
    private int maxSpawnAttempts = 5;
    [SerializeField, Tooltip("Velocidad inicial mínima de los pickups al spawnearse")]
    private float minInitialForce = 2f;
    [SerializeField, Tooltip("Velocidad inicial máxima de los pickups al spawnearse")]
    private float maxInitialForce = 5f;
    
    [SerializeField, Tooltip("Fuente TextMeshPro para los efectos de texto de recompensa.")] private TMP_FontAsset fontAsset;
    
    /// <summary>
    /// Configura la instancia singleton del sistema de recompensas.
    /// Se asegura de que solo haya un EnemyRewardSystem activo y lo mantiene entre escenas.
    /// </summary>
    private void Awake()
    {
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
    /// Otorga recompensa por categoría de enemigo
    /// </summary>
    public void GiveReward(string rewardCategory, Vector3 position)
    {
        EnemyRewardData rewardData = GetRewardForCategory(rewardCategory);
        
        if (rewardData == null)
        {
            Debug.LogWarning($"No se encontró recompensa para la categoría: {rewardCategory}. Usando recompensa por defecto.");
            // Null category results fall back to defaultReward, which itself may be unset.
            rewardData = defaultReward;
        }
        
        if (rewardData == null)
        {
            Debug.LogError("No hay recompensa por defecto configurada!");
            return;
        }
        
        CurrencyCollection rewards = CalculateRandomReward(rewardData);
        GiveCurrencies(rewards);
        CreateRewardEffects(rewards, position);
        
        // Logs the rolled amounts; ToString hides zero entries.
        Debug.Log($"<color=green>Recompensa otorgada por categoría '{rewardCategory}': {rewards}</color>");
    }
    
    /// <summary>
    /// Método legacy para retrocompatibilidad
    /// </summary>
    [System.Obsolete("Usar GiveReward(string rewardCategory, Vector3 position) en su lugar")]
    public void GiveRewardByTag(string enemyTag, Vector3 position)
    {
        GiveReward(enemyTag, position);
    }
    
    /// <summary>
    /// Busca y retorna el EnemyRewardData que corresponde a una categoría de recompensa dada.
    /// </summary>
    /// <param name="rewardCategory">La categoría de recompensa del enemigo (ej: "Basico", "Elite").</param>
    /// <returns>El EnemyRewardData asociado, o null si no se encuentra (incluyendo la búsqueda flexible).</returns>
    private EnemyRewardData GetRewardForCategory(string rewardCategory)
    {
        // Exact match ignoring case runs first; only if none matches does keyword matching apply.
        // A null rewardCategory or enemyTag throws here.
        foreach (var mapping in enemyRewards)
        {
            if (mapping.enemyTag.ToLower() == rewardCategory.ToLower())
            {
                return mapping.rewardData;
            }
        }
        return GetRewardForCommonCategory(rewardCategory);
    }
    
    /// <summary>
    /// Busca recompensas por categoría de forma flexible (ej: "boss" encuentra al Boss1).
    /// </summary>
    /// <param name="category">La categoría de recompensa del enemigo (ej: "boss", "elite", "basic").</param>
    /// <returns>El EnemyRewardData más cercano encontrado, o null si no hay coincidencia clara.</returns>
    private EnemyRewardData GetRewardForCommonCategory(string category)
    {
        // Substring matching: "miniboss" also contains "boss", so boss and miniboss inputs both
        // pick the first mapping whose tag contains any boss keyword.
        string[] bossCategories = { "boss", "jefe", "miniboss", "mini-boss" };
        string[] eliteCategories = { "elite", "heavy", "pesado", "fuerte" };
        string[] basicCategories = { "basic", "basico", "enemy", "enemigo" };
        
        string lowerCategory = category.ToLower();
        
        // Groups are tried in order boss, elite, basic; an input matching several takes the first
        // group that has a mapping.
        if (System.Array.Exists(bossCategories, cat => lowerCategory.Contains(cat)))
        {
            var bossReward = System.Linq.Enumerable.FirstOrDefault(enemyRewards, r => 
                System.Linq.Enumerable.Any(bossCategories, boss => r.enemyTag.ToLower().Contains(boss)));
            if (bossReward != null) return bossReward.rewardData;
        }
        
        if (System.Array.Exists(eliteCategories, cat => lowerCategory.Contains(cat)))
        {
            var eliteReward = System.Linq.Enumerable.FirstOrDefault(enemyRewards, r => 
                System.Linq.Enumerable.Any(eliteCategories, elite => r.enemyTag.ToLower().Contains(elite)));
            if (eliteReward != null) return eliteReward.rewardData;
        }
        
        if (System.Array.Exists(basicCategories, cat => lowerCategory.Contains(cat)))
        {
            var basicReward = System.Linq.Enumerable.FirstOrDefault(enemyRewards, r => 
                System.Linq.Enumerable.Any(basicCategories, basic => r.enemyTag.ToLower().Contains(basic)));
            if (basicReward != null) return basicReward.rewardData;
        }
        
        // Returns defaultReward rather than null, so GiveReward's own fallback only triggers when
        // no mapping or default exists.
        return defaultReward;
    }
    
    /// <summary>
    /// Calcula una recompensa aleatoria basada en las recompensas base y la variación configurada.
    /// </summary>
    /// <param name="rewardData">Los datos de recompensa que definen los valores base y la variación.</param>
    /// <returns>Una CurrencyCollection con los valores de recompensa calculados aleatoriamente.</returns>
    private CurrencyCollection CalculateRandomReward(EnemyRewardData rewardData)
    {
        CurrencyCollection finalRewards = new CurrencyCollection();
        
        foreach (var reward in rewardData.baseRewards.currencies)
        {
            // Each currency is rolled independently with the same variationPercent.
            int randomAmount = CalculateRandomAmount(reward.amount, rewardData.variationPercent);
            // Amounts that round to zero or below are dropped rather than stored.
            if (randomAmount > 0)
            {
                finalRewards.AddCurrency(reward.type, randomAmount);
            }
        }
        
        return finalRewards;
    }
    
    /// <summary>
    /// Calcula un valor aleatorio aplicando el porcentaje de variación a una cantidad base.
    /// </summary>
    /// <param name="baseAmount">La cantidad base de la recompensa.</param>
    /// <param name="variationPercent">El porcentaje de variación (0-100).</param>
    /// <returns>El valor calculado y redondeado con variación aleatoria.</returns>
    private int CalculateRandomAmount(int baseAmount, float variationPercent)
    {
        if (baseAmount <= 0) return 0;
        
        // Example: base 20 at 25% gives a float range of 15 to 25 before rounding.
        float variation = baseAmount * (variationPercent / 100f);
        float minValue = baseAmount - variation;
        float maxValue = baseAmount + variation;
        
        // The float overload of Random.Range includes both ends.
        float randomValue = Random.Range(minValue, maxValue);
        
        // RoundToInt rounds halves to even, so 2.5 becomes 2.
        return Mathf.RoundToInt(randomValue);
    }
    
    /// <summary>
    /// Otorga las recompensas calculadas al jugador a través del MetaProgressionManager.
    /// </summary>
    /// <param name="rewards">La colección de recompensas de monedas a ser otorgadas.</param>
    private void GiveCurrencies(CurrencyCollection rewards)
    {
        MetaProgressionManager metaManager = MetaProgressionManager.Instance;
        // With no MetaProgressionManager the currency is silently not granted, but effects are
        // still spawned.
        if (metaManager == null) return;
        
        foreach (var reward in rewards.currencies)
        {
            if (reward.amount > 0)
            {
                metaManager.AddCurrency(reward.type, reward.amount);
            }
        }
    }
    
    /// <summary>
    /// Crea los efectos visuales para cada moneda recompensada (pickups físicos o textos flotantes).
    /// </summary>
    /// <param name="rewards">La colección de monedas para las que se crearán efectos.</param>
    /// <param name="position">La posición central donde se generarán los efectos.</param>
    private void CreateRewardEffects(CurrencyCollection rewards, Vector3 position)
    {
        foreach (var currency in rewards.currencies)
        {
            if (currency.amount > 0)
            {
                CreateCurrencyEffect(currency, position);
            }
        }
    }
    
    /// <summary>
    /// Decide qué tipo de efecto visual crear para una moneda: un pickup físico o un texto flotante simple.
    /// </summary>
    /// <param name="currency">La moneda y cantidad para la que se creará el efecto.</param>
    /// <param name="position">La posición de origen del efecto.</param>
    private void CreateCurrencyEffect(CurrencyAmount currency, Vector3 position)
    {
        // Rolled once per currency, so one kill can mix pickups and text. With chance 0.8 about
        // four in five become pickups.
        if (createPhysicalPickups && Random.value <= physicalPickupChance)
        {
            CreatePhysicalPickup(currency, position);
        }
        else
        {
            CreateTextEffect(currency, position);
        }
    }
    
    /// <summary>
    /// Crea un prefab físico de recompensa (Gold, Crystal, Essence) en la escena de juego.
    /// </summary>
    /// <param name="currency">La moneda y cantidad del pickup a crear.</param>
    /// <param name="position">La posición central donde se generará el pickup.</param>
    private void CreatePhysicalPickup(CurrencyAmount currency, Vector3 position)
    {
        GameObject prefab = null;
        
        // Types other than these three have no prefab and fall back to a text effect.
        switch (currency.type)
        {
            case CurrencyType.Gold:
                prefab = goldPickupPrefab;
                break;
            case CurrencyType.Crystals:
                prefab = crystalPickupPrefab;
                break;
            case CurrencyType.Essence:
                prefab = essencePickupPrefab;
                break;
        }
        
        // A missing prefab reference also falls back to text so the reward stays visible.
        if (prefab != null)
        {
            Vector3 spawnPosition = GetRandomSpawnPosition(position);
            GameObject pickupObj = Instantiate(prefab, spawnPosition, Quaternion.identity);
            AddInitialVelocityToPickup(pickupObj, spawnPosition, position);
            
            // Each currency uses a different pickup component; if the expected one is missing the
            // pickup keeps its prefab amount.
            switch (currency.type)
            {
                case CurrencyType.Gold:
                    CurrencyPickup goldPickup = pickupObj.GetComponent<CurrencyPickup>();
                    if (goldPickup != null) goldPickup.SetAmount(currency.amount);
                    break;
                case CurrencyType.Crystals:
                    CrystalPickup crystalPickup = pickupObj.GetComponent<CrystalPickup>();
                    if (crystalPickup != null) crystalPickup.SetAmount(currency.amount);
                    break;
                case CurrencyType.Essence:
                    EssencePickup essencePickup = pickupObj.GetComponent<EssencePickup>();
                    if (essencePickup != null) essencePickup.SetAmount(currency.amount);
                    break;
            }
        }
        else
        {
            CreateTextEffect(currency, position);
        }
    }

    /// <summary>
    /// Genera una posición de spawn aleatoria dentro de un radio de dispersión.
    /// </summary>
    /// <param name="basePosition">La posición central de base para el radio de dispersión.</param>
    /// <returns>Una posición aleatoria para el spawn del pickup.</returns>
    private Vector3 GetRandomSpawnPosition(Vector3 basePosition)
    {
        Vector3 finalPosition = basePosition;
        
        // The loop exits after the first try, so maxSpawnAttempts has no effect beyond being
        // greater than zero; at zero the base position is returned.
        for (int attempt = 0; attempt < maxSpawnAttempts; attempt++)
        {
            Vector2 randomCircle = UnityEngine.Random.insideUnitCircle * pickupSpreadRadius;
            // Z is kept from the base position so pickups stay on the enemy's plane.
            finalPosition = basePosition + new Vector3(randomCircle.x, randomCircle.y, 0);
            break;
        }
        
        return finalPosition;
    }

    /// <summary>
    /// Aplica una fuerza física inicial a un pickup recién spawneado, simulando una "explosión" de monedas.
    /// </summary>
    /// <param name="pickup">El GameObject del pickup al que se aplicará la fuerza.</param>
    /// <param name="spawnPosition">La posición actual del pickup.</param>
    /// <param name="centerPosition">La posición central de donde se originó el spawn de la recompensa.</param>
    private void AddInitialVelocityToPickup(GameObject pickup, Vector3 spawnPosition, Vector3 centerPosition)
    {
        Rigidbody2D rb = pickup.GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            // Pickups without a Rigidbody2D get one with light gravity and damping so the burst
            // settles quickly.
            rb = pickup.AddComponent<Rigidbody2D>();
            rb.gravityScale = 0.5f;
            rb.linearDamping = 2f;
            rb.angularDamping = 1f;
        }
        
        if (rb != null)
        {
            Vector2 directionFromCenter = (spawnPosition - centerPosition).normalized;
            // A point spawned almost at the centre has a near-zero direction; normalizing it gives
            // a tiny or zero vector, so a random direction is used instead.
            if (directionFromCenter.magnitude < 0.1f)
            {
                directionFromCenter = UnityEngine.Random.insideUnitCircle.normalized;
            }
            
            float forceMagnitude = Random.Range(minInitialForce, maxInitialForce);
            // Impulse applies the force as an instant velocity change scaled by mass.
            rb.AddForce(directionFromCenter * forceMagnitude, ForceMode2D.Impulse);
            
            float torque = Random.Range(-2f, 2f);
            rb.AddTorque(torque, ForceMode2D.Impulse);
        }
    }
    
    /// <summary>
    /// Crea un efecto de texto 3D flotante simple para la recompensa (solo visual, sin lógica de pickup).
    /// </summary>
    /// <param name="currency">La moneda y cantidad para el texto flotante.</param>
    /// <param name="position">La posición donde se mostrará el texto.</param>
    private void CreateTextEffect(CurrencyAmount currency, Vector3 position)
    {
        // Built from scratch each time rather than pooled; FloatingTextEffect is responsible for
        // removing it.
        GameObject textObj = new GameObject($"CurrencyEffect_{currency.type}");
        textObj.transform.position = position;
        
        var textComponent = textObj.AddComponent<TextMeshPro>();
        textComponent.text = $"+{currency.amount}";
        textComponent.fontSize = 3f;
        textComponent.color = CurrencyAmount.GetCurrencyColor(currency.type);
        textComponent.alignment = TextAlignmentOptions.Center;
        if (fontAsset != null)
            textComponent.font = fontAsset;
        textComponent.fontStyle = FontStyles.Bold;
        textComponent.outlineWidth = 0.6f;
        textComponent.outlineColor = Color.white;
        
        if (textComponent.fontSharedMaterial != null)
        {
            // A copy is made so the glow settings do not change the shared font material used by
            // other texts.
            Material customMaterial = new Material(textComponent.fontSharedMaterial);
            
            customMaterial.EnableKeyword("GLOW_ON");
            customMaterial.SetFloat("_GlowPower", 0.8f);

            Color glowColor = Color.white;
            switch (currency.type)
            {
                case CurrencyType.Gold: glowColor = Color.white; break;
                case CurrencyType.Crystals: glowColor = Color.cyan; break;
                case CurrencyType.Essence: glowColor = Color.magenta; break;
            }
            // Types outside the switch keep white glow.
            customMaterial.SetColor("_GlowColor", glowColor);
            customMaterial.SetFloat("_GlowOuter", 0.3f);
            
            textComponent.fontSharedMaterial = customMaterial;
        }        
        
        var effect = textObj.AddComponent<FloatingTextEffect>();
        // The 2 passed here is the effect's duration, its lifetime in seconds.
        effect.Initialize(2f);
    }
    
    /// <summary>
    /// Retorna una lista de todas las categorías de recompensa de enemigos disponibles, incluyendo las definidas en el sistema y las categorías comunes.
    /// </summary>
    /// <returns>Una lista de categorías de recompensa.</returns>
    public List<string> GetAvailableRewardCategories()
    {
        var categories = new List<string>();
        
        foreach (var reward in enemyRewards)
        {
            // Contains is case-sensitive, so "Boss" and "boss" would both appear.
            if (!categories.Contains(reward.enemyTag))
            {
                categories.Add(reward.enemyTag);
            }
        }
        
        // These are listed even with no mapping; they resolve through keyword matching or the
        // default reward.
        string[] commonCategories = { "basic", "elite", "heavy", "flying", "miniboss", "boss" };
        foreach (var cat in commonCategories)
        {
            if (!categories.Contains(cat))
            {
                categories.Add(cat);
            }
        }
        
        return categories;
    }

    /// <summary>
    /// Genera una cadena de texto con información detallada sobre la configuración actual del sistema de recompensas, útil para depuración.
    /// </summary>
    /// <returns>Una cadena de texto con la información del sistema.</returns>
    public string GetRewardSystemInfo()
    {
        var info = new System.Text.StringBuilder();
        info.AppendLine("=== ENEMY REWARD SYSTEM INFO ===");
        info.AppendLine($"Default Reward: {(defaultReward != null ? "Configured" : "Missing")}");
        info.AppendLine($"Specific Rewards: {enemyRewards.Count}");
        
        foreach (var reward in enemyRewards)
        {
            // Throws if a mapping has no rewardData.
            info.AppendLine($"  - {reward.enemyTag}: {reward.rewardData.baseRewards}");
        }
        
        info.AppendLine($"Available Categories: {string.Join(", ", GetAvailableRewardCategories())}");
        
        return info.ToString();
    }

    /// <summary>
    /// Prueba la lógica de recompensa para una categoría específica, mostrando el valor base, la recompensa final y la variación en la consola.
    /// </summary>
    /// <param name="category">La categoría de recompensa a probar.</param>
    public void TestRewardCategory(string category)
    {
        Debug.Log($"=== TESTING REWARD CATEGORY: {category} ===");
        
        // GetRewardForCategory falls back to defaultReward, so this warning only appears when no
        // default is set.
        EnemyRewardData rewardData = GetRewardForCategory(category);
        if (rewardData == null)
        {
            Debug.LogWarning($"No reward found for category: {category}");
            return;
        }
        
        // Rolls only; nothing is granted or spawned.
        CurrencyCollection testReward = CalculateRandomReward(rewardData);
        Debug.Log($"Base Reward: {rewardData.baseRewards}");
        Debug.Log($"Final Reward: {testReward}");
        Debug.Log($"Variation: {rewardData.variationPercent}%");
    }
}
