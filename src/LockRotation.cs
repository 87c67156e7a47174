using UnityEngine;

public class LockRotation : MonoBehaviour
{
    void LateUpdate()
    {
        // Mantener la rotación en cero independientemente de la rotación del padre
        transform.rotation = Quaternion.identity;
    }
}
