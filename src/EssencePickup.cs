using UnityEngine;
using TMPro; // Para mostrar el texto de recompensa

// Asegura que el objeto tenga un Collider2D para la recogida
[RequireComponent(typeof(Collider2D))]
public class EssencePickup : MonoBehaviour
{
    [Header("Configuración")]
    [SerializeField] private int essenceAmount = 1; // Cantidad de Essence que otorga
    [SerializeField] private float attractionRadius = 5f;
    [SerializeField] private float moveSpeed = 25f; // Velocidad máxima de atracción
    [SerializeField, Tooltip("El tiempo (en segundos) que tarda en alcanzar al jugador. Un valor más bajo es más rápido.")]
    private float smoothTime = 0.15f; // Valor para SmoothDamp

    [Header("Efectos Visuales")]
    [SerializeField, Tooltip("Efecto visual que se reproduce cuando el jugador recoge el essence.")]
    private GameObject impactVfxPrefab;
    [SerializeField, Tooltip("Fuente TextMeshPro para el texto de recompensa." )]
    private TMP_FontAsset fontAsset;

    [SerializeField] private System.Collections.Generic.List<AudioClip> pickupSounds = new System.Collections.Generic.List<AudioClip>();
    [SerializeField, Range(0f, 1f)] private float pickupSoundVolume = 0.7f;

    private Transform player;
    private bool isSeeking = false;
    private Vector2 currentVelocity = Vector2.zero; // Para usar con SmoothDamp

    void Start()
    {
        // Solo necesitamos la referencia al jugador
        GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
        if (playerObject != null)
        {
            player = playerObject.transform;
        }
    }

    void Update()
    {
        // Without a tagged Player found in Start, the pickup never moves; it can still be
        // collected by contact.
        if (player == null) return;

        // La lógica de distancia solo se evalúa hasta que el objetivo ha sido adquirido.
        if (!isSeeking)
        {
            if (Vector2.Distance(transform.position, player.position) < attractionRadius)
            {
                isSeeking = true;
            }
        }
        // Si el objetivo ha sido adquirido, el movimiento se vuelve INCONDICIONAL.
        // No se vuelve a comprobar la distancia.
        else
        {
            // El uso de SmoothDamp crea un movimiento impulsado por un critically damped spring,
            // el cual acelera rápidamente y desacelera suavemente cerca del objetivo. 
            transform.position = Vector2.SmoothDamp(transform.position, player.position, ref currentVelocity, smoothTime, moveSpeed);
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // La recogida sigue basándose en el contacto físico.
        if (other.CompareTag("Player"))
        {
            // Llama al manager para que aumente el Essence del jugador
            if (MetaProgressionManager.Instance != null)
            {
                // Progression is credited before effects and destruction, so the currency is
                // granted even if a later step fails.
                MetaProgressionManager.Instance.AddCurrency(CurrencyType.Essence, essenceAmount);
            }
            else
            {
                Debug.LogError("EssencePickup: No se pudo encontrar una instancia de MetaProgressionManager para añadir el essence.");
            }

            // Crear texto flotante usando el componente dedicado
            CreateFloatingTextEffect();

            // Instanciar efecto de impacto/recogida
            if (impactVfxPrefab != null)
            {
                Instantiate(impactVfxPrefab, transform.position, Quaternion.identity);
            }

            // Reproducir sonido de recogida
            if (pickupSounds.Count > 0 && AudioManager.Instance != null)
            {
                AudioManager.Instance.PlayRandomSFXAtPoint(pickupSounds, transform.position, pickupSoundVolume);
            }

            // Destruir el pickup
            Destroy(gameObject);
        }
    }

    // Método para crear el texto flotante con un efecto de componente separado
    private void CreateFloatingTextEffect()
    {
        // Text lives on its own object so it survives the pickup's destruction.
        GameObject textGO = new GameObject("PickupEffect_Essence");
        textGO.transform.position = transform.position;
        
        // Configuración del texto
        TextMeshPro textMesh = textGO.AddComponent<TextMeshPro>();
        // Shows the amount with a plus sign, e.g. essenceAmount 3 displays "+3".
        textMesh.text = string.Format("+{0}", essenceAmount);
        textMesh.fontSize = 3f;
        textMesh.color = CurrencyAmount.GetCurrencyColor(CurrencyType.Essence);
        textMesh.alignment = TextAlignmentOptions.Center;
        
        if (fontAsset != null)
        {
            textMesh.font = fontAsset;
        }
        
        // Negrita y contorno
        textMesh.fontStyle = FontStyles.Bold;
        textMesh.outlineWidth = 0.6f; // Contorno un poco más grueso
        textMesh.outlineColor = Color.white; // Color base para el contorno, el brillo será magenta

        // Material duplicado para el efecto de brillo
        if (textMesh.fontSharedMaterial != null)
        {
            // A copied material keeps the glow settings from changing the shared font material
            // used by every other text.
            Material glowMaterial = new Material(textMesh.fontSharedMaterial);
            
            glowMaterial.EnableKeyword("GLOW_ON"); 
            glowMaterial.SetFloat("_GlowPower", 0.8f); 
            glowMaterial.SetColor("_GlowColor", Color.magenta); 
            glowMaterial.SetFloat("_GlowOuter", 0.3f); // Un brillo exterior sutil pero vibrante

            textMesh.fontSharedMaterial = glowMaterial;
        }
        
        // Estilo y tamaño final
        textMesh.fontStyle = FontStyles.Bold; 
        // These later assignments override the earlier size of 3, so the text ends up at 2.5.
        textMesh.fontSize = 2.5f;
        
        // Añadir el componente de efecto flotante
        FloatingTextEffect floatingEffect = textGO.AddComponent<FloatingTextEffect>();
        // Lifetime of the floating text is 2 seconds.
        floatingEffect.Initialize(2f); // 2 segundos de duración
    }

    /// <summary>
    /// Lets the spawner of the pickup set its value; it also changes the number shown in the
    /// floating text.
    /// </summary>
    public void SetAmount(int amount)
    {
        essenceAmount = amount;
    }
}
