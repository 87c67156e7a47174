using UnityEngine;
using TMPro;
using System.Collections.Generic; // Necesario para List<AudioClip>
using UnityEngine.Rendering;

/// <summary>
/// Gold counterpart of the crystal pickup: it drifts to the player when close, credits gold, and
/// shows a floating amount.
/// </summary>
public class CurrencyPickup : MonoBehaviour
{
    [Header("Configuración")]
    [SerializeField] private int currencyAmount = 1;
    [SerializeField] private float attractionRadius = 5f;
    [SerializeField] private float moveSpeed = 25f;
    [SerializeField, Tooltip("El tiempo (en segundos) que tarda en alcanzar al jugador. Un valor más bajo es más rápido.")]
    private float smoothTime = 0.15f;

    [Header("Efectos Visuales")]
    [SerializeField, Tooltip("Efecto visual que se reproduce cuando el jugador recoge la moneda.")]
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
    /// A single lookup at start; with no "Player"-tagged object the coin stays put but can still be
    /// collected by contact.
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
        // Also stops the movement if the player object is destroyed later.
        if (player == null) return;

        if (!isSeeking)
        {
            // Seeking latches on, so leaving the radius afterwards does not stop the coin.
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
    /// Repeated trigger contacts before destruction each credit currencyAmount.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            // When the manager is missing, gold is lost but the coin still vanishes with its
            // effects.
            if (MetaProgressionManager.Instance != null)
            {
                MetaProgressionManager.Instance.AddCurrency(CurrencyType.Gold, currencyAmount);
            }
            else
            {
                Debug.LogError("CurrencyPickup: No se pudo encontrar una instancia de MetaProgressionManager para añadir la moneda.");
            }

            // The text is a separate object so it survives the coin's Destroy.
            CreateFloatingTextEffect();

            if (impactVfxPrefab != null)
            {
                // Instanciamos el efecto en la posición de la moneda al ser recogida.
                Instantiate(impactVfxPrefab, transform.position, Quaternion.identity);
            }
            
            // Y también un sonido de recogida si hay alguno
            if (pickupSounds.Count > 0 && AudioManager.Instance != null)
            {
                AudioManager.Instance.PlayRandomSFXAtPoint(pickupSounds, transform.position, pickupSoundVolume);
            }

            // Kept last because the effect, VFX and sound all use this transform's position.
            Destroy(gameObject);
        }
    }
    
    private void CreateFloatingTextEffect()
    {
        GameObject effectObj = new GameObject("PickupEffect_Gold");
        effectObj.transform.position = transform.position;

        TextMeshPro tmp = effectObj.AddComponent<TextMeshPro>();
        tmp.text = $"+{currencyAmount}";
        // Overwritten below: the final size is 2.5.
        tmp.fontSize = 2f;
        tmp.color = CurrencyAmount.GetCurrencyColor(CurrencyType.Gold);
        tmp.alignment = TextAlignmentOptions.Center;

        if (fontAsset != null)
        {
            tmp.font = fontAsset;
        }

        tmp.fontStyle = FontStyles.Bold; // Sigue siendo Bold pero sin Italic
        
        // - Añadimos un poco de outline sutil para mejor legibilidad
        tmp.outlineWidth = 0.6f;
        tmp.outlineColor = Color.white;
        
        // Asegurarse de que existe un material de fuente
        if (tmp.fontSharedMaterial != null)
        {
            // Edita una copia del material para no afectar al recurso original
            Material mat = new Material(tmp.fontSharedMaterial);
            mat.EnableKeyword("GLOW_ON"); // Activa el shader para efectos de glow
            mat.SetFloat("_GlowPower", 0.8f); // Intensidad del glow
            // The gold glow is white, while the crystal glow is cyan.
            mat.SetColor("_GlowColor", Color.white); // Color del glow
            mat.SetFloat("_GlowOuter", 0.3f); // Controla el tamaño del glow
            // Each pickup allocates its own material copy, so the shared font asset stays
            // unchanged.
            tmp.fontSharedMaterial = mat;
        }
        
        // Ajustamos configuración de fuente y estilos
        tmp.fontStyle = FontStyles.Bold;
        // This later assignment is the size that takes effect.
        tmp.fontSize = 2.5f; // Un poco más grande para resaltar

        FloatingTextEffect effect = effectObj.AddComponent<FloatingTextEffect>();
        effect.Initialize(2f);
    }

    /// <summary>
    /// The amount is read when collected, so a change made after spawning still applies.
    /// </summary>
    public void SetAmount(int amount)
    {
        currencyAmount = amount;
    }
} 
