using UnityEngine;
using TMPro;
using System.Collections.Generic; // Necesario para List<AudioClip>
using UnityEngine.Rendering;

/// <summary>
/// Collectible that drifts toward the player once within range, credits crystals on touch, then
/// destroys itself.
/// </summary>
public class CrystalPickup : MonoBehaviour
{
    [Header("Configuración")]
    [SerializeField] private int crystalAmount = 1;
    [SerializeField] private float attractionRadius = 5f;
    [SerializeField] private float moveSpeed = 25f;
    [SerializeField, Tooltip("El tiempo (en segundos) que tarda en alcanzar al jugador. Un valor más bajo es más rápido.")]
    private float smoothTime = 0.15f;

    [Header("Efectos Visuales")]
    [SerializeField, Tooltip("Efecto visual que se reproduce cuando el jugador recoge el crystal.")]
    private GameObject impactVfxPrefab;
    [SerializeField] private List<AudioClip> pickupSounds = new List<AudioClip>();
    [SerializeField, Range(0f, 1f)] private float pickupSoundVolume = 0.7f;

    [SerializeField, Tooltip("Fuente TextMeshPro para el texto de recompensa.")]
    private TMP_FontAsset fontAsset;

    private Transform player;
    private bool isSeeking = false;

    // Esta variable es internamente requerida por SmoothDamp.
    private Vector2 currentVelocity = Vector2.zero;

    /// <summary>
    /// The player is looked up once; if no object tagged "Player" exists at start, this pickup
    /// never moves, though touching it still credits.
    /// </summary>
    private void Start()
    {
        GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
        if (playerObj != null)
        {
            player = playerObj.transform;
        }
    }

    private void Update()
    {
        // Covers both a missing player at start and a player object destroyed later.
        if (player == null) return;

        if (!isSeeking)
        {
            // Once seeking starts it is never reset, so the crystal keeps chasing even if the
            // player moves back out of range.
            if (Vector2.Distance(transform.position, player.position) < attractionRadius)
            {
                isSeeking = true;
            }
        }
        else
        {
            // Usa una función de suavizado para un movimiento más natural.
            transform.position = Vector2.SmoothDamp(transform.position, player.position, ref currentVelocity, smoothTime, moveSpeed);
        }
    }

    /// <summary>
    /// Every trigger contact with a "Player"-tagged collider credits the amount; the object is
    /// destroyed at the end, but a second contact in the same physics step could credit twice.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            // The effect, sound and destroy still run when the manager is missing, so the pickup
            // disappears without crediting.
            if (MetaProgressionManager.Instance != null)
            {
                MetaProgressionManager.Instance.AddCurrency(CurrencyType.Crystals, crystalAmount);
            }
            else
            {
                Debug.LogError("CrystalPickup: No se pudo encontrar una instancia de MetaProgressionManager para añadir el crystal.");
            }

            // Created before Destroy so it can copy this object's position; the text lives on its
            // own object and outlives the pickup.
            CreateFloatingTextEffect();

            if (impactVfxPrefab != null)
            {
                // Instanciamos el efecto en la posición del crystal al ser recogido.
                Instantiate(impactVfxPrefab, transform.position, Quaternion.identity);
            }
            
            // Y también un sonido de recogida si hay alguno
            if (pickupSounds.Count > 0 && AudioManager.Instance != null)
            {
                AudioManager.Instance.PlayRandomSFXAtPoint(pickupSounds, transform.position, pickupSoundVolume);
            }
            // Must come last: the steps above read transform.position.
            Destroy(gameObject);
        }
    }

    private void CreateFloatingTextEffect()
    {
        GameObject effectObj = new GameObject("PickupEffect_Crystal");
        effectObj.transform.position = transform.position;

        TextMeshPro tmp = effectObj.AddComponent<TextMeshPro>();
        tmp.text = $"+{crystalAmount}";
        tmp.fontSize = 3f;
        tmp.color = CurrencyAmount.GetCurrencyColor(CurrencyType.Crystals);
        tmp.alignment = TextAlignmentOptions.Center;

        if (fontAsset != null)
        {
            tmp.font = fontAsset;
        }

        // fontStyle and fontSize are set again below; the later values (Bold, 2.5) are the ones
        // that stay.
        tmp.fontStyle = FontStyles.Bold; // Sigue siendo Bold pero sin Italic
        
        // - Añadimos un poco de outline sutil para mejor legibilidad
        tmp.outlineWidth = 0.6f;
        tmp.outlineColor = Color.white;
        
        // Asegurarse de que existe un material de fuente
        if (tmp.fontSharedMaterial != null)
        {
            // Edita una copia del material para no afectar al recurso original
            Material mat = new Material(tmp.fontSharedMaterial);
            // A new Material per pickup; nothing here destroys it when the text object goes away.
            mat.EnableKeyword("GLOW_ON"); // Activa el shader para efectos de glow
            mat.SetFloat("_GlowPower", 0.8f); // Intensidad del glow
            mat.SetColor("_GlowColor", Color.cyan); // Color del glow
            mat.SetFloat("_GlowOuter", 0.3f); // Controla el tamaño del glow
            tmp.fontSharedMaterial = mat;
        }
        
        // Ajustamos configuración de fuente y estilos
        tmp.fontStyle = FontStyles.Bold;
        tmp.fontSize = 2.5f;

        FloatingTextEffect effect = effectObj.AddComponent<FloatingTextEffect>();
        // Lifetime in seconds of the floating text.
        effect.Initialize(2f);
    }

    /// <summary>
    /// Lets a spawner change the credited amount; call it before pickup, because the value is read
    /// only at collection time.
    /// </summary>
    public void SetAmount(int amount)
    {
        crystalAmount = amount;
    }
}
