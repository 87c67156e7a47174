/*
 * Keeps a pool of inactive damage-number objects parented to a world-space canvas, so each hit
 * reuses an existing object instead of instantiating a new one. Awake claims the static Instance,
 * and any later duplicate destroys itself. Start checks the canvas and prefab, then fills the
 * queue. ShowDamageNumber dequeues one object, places it, activates it and initializes it. A
 * number stays out of the queue until ReturnToPool is called with it.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using System.Collections.Generic;

public class DamageNumberManager : MonoBehaviour
{
    public static DamageNumberManager Instance { get; private set; }

    [Header("Configuración")]
    [Tooltip("El prefab del NÚMERO DE DAÑO (solo el objeto TextMeshPro con el script DamageNumber).")]
    [SerializeField] private GameObject damageNumberPrefab; 
    [SerializeField] private int initialPoolSize = 50; 

    [Header("Canvas de World Space")]
    [Tooltip("El Canvas en World Space que contendrá los números de daño.")]
    [SerializeField] private Canvas worldSpaceCanvas;
    
    /// <summary>
    /// Holds only deactivated instances; as a FIFO queue, the object idle longest is reused first.
    /// </summary>
    private Queue<DamageNumber> damageNumberPool = new Queue<DamageNumber>();

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
        }
    }

    private void Start()
    {
        // On a failed check the component is disabled before InitializePool runs, so the queue
        // stays empty.
        if (worldSpaceCanvas == null || worldSpaceCanvas.renderMode != RenderMode.WorldSpace)
        {
            Debug.LogError("DamageNumberManager: ¡Falta el 'worldSpaceCanvas' o no está en modo World Space!", this);
            this.enabled = false;
            return;
        }

        if (damageNumberPrefab == null)
        {
            Debug.LogError("DamageNumberManager: ¡Falta el prefab 'damageNumberPrefab'!", this);
            this.enabled = false;
            return;
        }

        InitializePool();
    }

    private void InitializePool()
    {
        for (int i = 0; i < initialPoolSize; i++)
        {
            CreateNewDamageNumber();
        }
    }

    private DamageNumber CreateNewDamageNumber()
    {
        GameObject dmgObj = Instantiate(damageNumberPrefab, worldSpaceCanvas.transform);
        DamageNumber dmg = dmgObj.GetComponent<DamageNumber>();
        dmgObj.SetActive(false); 
        damageNumberPool.Enqueue(dmg);
        return dmg;
    }

    public void ShowDamageNumber(Vector3 position, int damageAmount, Color color)
    {
        // The short overload is always the non-critical path.
        ShowDamageNumber(position, damageAmount, color, false);
    }
    
    public void ShowDamageNumber(Vector3 position, int damageAmount, Color color, bool isCritical)
    {
        // The pool grows by one only on demand; with initialPoolSize 50, the 51st number shown
        // before any is returned logs this warning and creates one.
        if (damageNumberPool.Count == 0)
        {
            Debug.LogWarning("La piscina de números de daño se ha agotado. Creando uno nuevo. Considera aumentar el tamaño inicial del pool.");
            CreateNewDamageNumber();
        }

        if (damageNumberPool.Count > 0)
        {
            DamageNumber dmgNumber = damageNumberPool.Dequeue();
            
            // The position is set before activation so the number appears at the hit point on its
            // first active frame.
            dmgNumber.transform.position = position; 
            dmgNumber.gameObject.SetActive(true); 
            
            // Usar el método de inicialización crítica
            if (isCritical)
            {
                dmgNumber.InitializeCritical(damageAmount, color);
            }
            else
            {
                dmgNumber.Initialize(damageAmount, color);
            }
        }
        else
        {
            Debug.LogError("ShowDamageNumber: ¡Incluso después de intentar crear uno nuevo, no hay números de daño en el pool!", this);
        }
    }

    public void ReturnToPool(DamageNumber damageNumber)
    {
        // Deactivating before enqueueing keeps every queued object invisible.
        damageNumber.gameObject.SetActive(false);
        damageNumberPool.Enqueue(damageNumber);
    }
}
