using UnityEngine;

/// <summary>
/// Componente de etiqueta para identificar los spawners de pickups de la parte superior
/// </summary>
public class TopSpawnerTag : MonoBehaviour
{
    // No necesita código, es solo una etiqueta para identificación
}
