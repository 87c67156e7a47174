/*
 * Fills one parallax layer with a set number of randomized cloud sprites scattered across the
 * visible screen area. Start resolves the main camera and converts the viewport edges to world
 * coordinates at the layer's depth before spawning anything, because every cloud placement and
 * every ParallaxCloud initialization reads those four edge values. InstantiateCloud picks a
 * prefab, parents it, and randomizes its look through ConfigureCloud. It then passes the
 * ParallaxCloud component its speed, this manager, the camera and the screen edges. ConfigureCloud
 * is public and re-rolls scale, flip, alpha, sorting order and speed on each call.
 */
using UnityEngine;
using System.Collections.Generic;

public class CloudLayerManager : MonoBehaviour
{
    [Tooltip("Número de nubes a instanciar y mantener en esta capa.")]
    [SerializeField] private int numberOfClouds = 10;
    [Header("Cloud Settings")]
    [Tooltip("Lista de prefabs de nubes que se usarán en esta capa.")]
    [SerializeField] private List<GameObject> cloudPrefabs;
    [Tooltip("Transform padre opcional para las nubes instanciadas.")]
    [SerializeField] private Transform cloudsParent;

    [Header("Layer Spacing & Speed")]
    [Tooltip("Velocidad mínima de scroll para las nubes en esta capa.")]
    [SerializeField] private float minScrollSpeed = 0.5f;
    [Tooltip("Velocidad máxima de scroll para las nubes en esta capa.")]
    [SerializeField] private float maxScrollSpeed = 2.0f;
    [Tooltip("Posición Z a la que se instanciarán las nubes de esta capa (controla profundidad visual).")]
    [SerializeField] private float layerZPosition = 10.0f;
    [Tooltip("Orden de renderizado base para las nubes de esta capa.")]
    [SerializeField] private int baseSortingOrder = -5;

    [Header("Appearance Randomization")]
    [Tooltip("Escala mínima para las nubes.")]
    [SerializeField] private float minScale = 0.8f;
    [Tooltip("Escala máxima para las nubes.")]
    [SerializeField] private float maxScale = 1.5f;
    [Tooltip("Si es true, el sprite de la nube se invertirá horizontalmente de forma aleatoria.")]
    [SerializeField] private bool allowRandomFlipX = true;
    [Tooltip("Rango de opacidad (alfa) para las nubes (0 = transparente, 1 = opaco).")]
    [SerializeField] [Range(0.1f, 1.0f)] private float minAlpha = 0.5f;
    [SerializeField] [Range(0.1f, 1.0f)] private float maxAlpha = 1.0f;

    /// <summary>
    /// Screen edges in world units, measured at layerZPosition; they are set once in Start and are
    /// not refreshed if the camera later moves or resizes.
    /// </summary>
    private Camera mainCamera;
    private float screenBottomY_World;
    private float screenTopY_World;
    private float screenLeftX_World;
    private float screenRightX_World;

    void Start()
    {
        mainCamera = Camera.main;
        if (mainCamera == null)
        {
            Debug.LogError("CloudLayerManager: Main Camera not found! Layer will not work.");
            enabled = false;
            return;
        }
        if (cloudPrefabs == null || cloudPrefabs.Count == 0)
        {
            Debug.LogError("CloudLayerManager: No cloud prefabs assigned! Layer will not work.");
            enabled = false;
            return;
        }

        // The z of a viewport point is the distance from the camera, so the edges are measured at
        // the layer's own depth; a perspective camera gives a wider rectangle for a larger
        // layerZPosition.
        screenBottomY_World = mainCamera.ViewportToWorldPoint(new Vector3(0.5f, 0f, layerZPosition)).y;
        screenTopY_World = mainCamera.ViewportToWorldPoint(new Vector3(0.5f, 1f, layerZPosition)).y;
        screenLeftX_World = mainCamera.ViewportToWorldPoint(new Vector3(0f, 0.5f, layerZPosition)).x;
        screenRightX_World = mainCamera.ViewportToWorldPoint(new Vector3(1f, 0.5f, layerZPosition)).x;
        
        // When no parent is assigned, a new empty object named after this one plus "_Clouds" is
        // created at the scene root to hold the clouds.
        if (cloudsParent == null)
        {
            GameObject parentObj = new GameObject(gameObject.name + "_Clouds");
            cloudsParent = parentObj.transform;
        }

        SpawnInitialClouds();
    }

    void SpawnInitialClouds()
    {
        // A cloud that fails to instantiate is not retried, so the layer can end up with fewer
        // than numberOfClouds; a count of zero or less spawns none.
        for (int i = 0; i < numberOfClouds; i++)
        {
            GameObject cloudGO = InstantiateCloud();
            if (cloudGO != null)
            {
                // Posicionar la nube dentro de la vista inicial
                float randomXScreen = Random.Range(screenLeftX_World, screenRightX_World);
                float randomYScreen = Random.Range(screenBottomY_World, screenTopY_World);
                cloudGO.transform.position = new Vector3(randomXScreen, randomYScreen, layerZPosition);
            }
        }
    }

    private GameObject InstantiateCloud()
    {
        if (cloudPrefabs.Count == 0) return null;
        // The int overload of Random.Range excludes its upper bound, so with three prefabs the
        // index is 0, 1 or 2; a null entry makes this attempt return null.
        GameObject prefab = cloudPrefabs[Random.Range(0, cloudPrefabs.Count)];
        if (prefab == null) return null;

        GameObject cloudGO = Instantiate(prefab, Vector3.zero, Quaternion.identity); // Instanciar en el origen y luego mover
        if (cloudsParent != null) 
        {
            cloudGO.transform.SetParent(cloudsParent);
        }
        // La configuración detallada se hará en ConfigureCloud
        ConfigureCloud(cloudGO);
        
        // Asegurarse de que tiene el script ParallaxCloud e inicializarlo
        ParallaxCloud parallaxScript = cloudGO.GetComponent<ParallaxCloud>();
        // ConfigureCloud has already run at this point, so a prefab without ParallaxCloud is still
        // configured before it is destroyed and reported to the caller as null.
        if (parallaxScript != null)
        {
            parallaxScript.Initialize(
                Random.Range(minScrollSpeed, maxScrollSpeed), 
                this, // Pasa la referencia a este manager para reciclaje
                mainCamera, 
                screenBottomY_World, 
                screenTopY_World,
                screenLeftX_World,
                screenRightX_World
            );
        }
        else
        {
            Debug.LogError($"Cloud prefab {prefab.name} is missing ParallaxCloud script!");
            Destroy(cloudGO);
            return null;
        }
        return cloudGO;
    }

    // Método para configurar una nube
    public void ConfigureCloud(GameObject cloudGO)
    {
        if (cloudGO == null) return;

        // Escala
        float randomScale = Random.Range(minScale, maxScale);
        // Scale is uniform on x and y with z kept at 1, e.g. a roll of 1.2 gives (1.2, 1.2, 1).
        cloudGO.transform.localScale = new Vector3(randomScale, randomScale, 1f);

        // Sprite Renderer (para flip y alpha)
        SpriteRenderer sr = cloudGO.GetComponentInChildren<SpriteRenderer>();
        if (sr != null)
        {
            // When flipping is disabled, the prefab's existing flipX is left untouched; otherwise
            // each side has roughly equal odds.
            if (allowRandomFlipX) sr.flipX = Random.value > 0.5f;
            Color currentColor = sr.color;
            // Only the alpha channel is replaced, so the sprite's tint color is kept.
            currentColor.a = Random.Range(minAlpha, maxAlpha);
            sr.color = currentColor;
            // The int Random.Range yields -2 to 2, so with baseSortingOrder -5 the order falls
            // between -7 and -3.
            sr.sortingOrder = baseSortingOrder + Random.Range(-2, 3); // Pequeña variación en orden
        }

        // Velocidad
         ParallaxCloud parallaxScript = cloudGO.GetComponent<ParallaxCloud>();
         if (parallaxScript != null) 
         {
             parallaxScript.SetScrollSpeed(Random.Range(minScrollSpeed, maxScrollSpeed));
         }
    }
}
