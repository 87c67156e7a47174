using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Piezas visuales de las mejoras permanentes montadas sobre el jugador. Cada pieza se instancia
/// en el punto de anclaje (hijo del jugador) cuyo nombre da la mejora, una pieza por punto de
/// anclaje; al morir el jugador se quitan todas.
/// </summary>
public class PlayerVisualAttachments : MonoBehaviour
{
    // Pieza instanciada por nombre de punto de anclaje.
    private readonly Dictionary<string, GameObject> attachments = new Dictionary<string, GameObject>();

    /// <summary>
    /// Instancia la pieza como hija del punto de anclaje. PlayerStats.ApplyPermanentUpgrades
    /// vuelve a correr tras cada compra en la tienda, así que una pieza en el mismo punto de
    /// anclaje sustituye a la anterior en lugar de apilarse.
    /// </summary>
    /// <param name="prefab">El prefab con el sprite de la pieza.</param>
    /// <param name="anchorPointName">El nombre exacto del hijo del jugador donde se monta.</param>
    public void AttachVisual(GameObject prefab, string anchorPointName)
    {
        Transform anchor = FindAnchor(anchorPointName);
        if (anchor == null)
        {
            // Sin el punto de anclaje la pieza quedaría mal colocada, así que no se añade.
            Debug.LogWarning($"PlayerVisualAttachments: no se encontró el punto de anclaje '{anchorPointName}' en {gameObject.name}. No se añade '{prefab.name}'.");
            return;
        }

        if (attachments.TryGetValue(anchorPointName, out GameObject previous) && previous != null)
        {
            Destroy(previous);
        }

        attachments[anchorPointName] = Instantiate(prefab, anchor);
        Debug.Log($"Pieza visual '{prefab.name}' añadida en '{anchorPointName}'");
    }

    /// <summary>
    /// Destruye todas las piezas montadas. Lo llama la secuencia de muerte de PlayerHealth.
    /// </summary>
    public void ClearAllAttachments()
    {
        foreach (GameObject attachment in attachments.Values)
        {
            if (attachment != null)
            {
                Destroy(attachment);
            }
        }
        attachments.Clear();
    }

    // Busca entre los hijos directos del jugador, como indica anchorPointName en PermanentUpgradeData.
    private Transform FindAnchor(string anchorPointName)
    {
        foreach (Transform child in transform)
        {
            if (child.name == anchorPointName)
            {
                return child;
            }
        }
        return null;
    }
}
