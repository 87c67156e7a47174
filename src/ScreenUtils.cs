using UnityEngine;

/// <summary>
/// Clase de utilidades relacionadas con coordenadas de pantalla
/// </summary>
public static class ScreenUtils
{
    /// <summary>
    /// Verifica si una posición está dentro de los límites de la pantalla visible
    /// </summary>
    /// <param name="position">Posición en coordenadas del mundo</param>
    /// <returns>True si la posición está dentro de la pantalla visible, false en caso contrario</returns>
    public static bool IsPositionOnScreen(Vector3 position)
    {
        // Obtener la cámara principal
        Camera mainCamera = Camera.main;
        // Without a camera everything counts as visible, so callers never cull anything.
        if (mainCamera == null)
            return true; // Si no hay cámara, asumir que está en pantalla
        
        // Convertir la posición del mundo a coordenadas de viewport (0-1)
        Vector3 viewportPosition = mainCamera.WorldToViewportPoint(position);
        
        // Verificar límites de la pantalla (1 es el tamaño completo del viewport)
        // Damos un pequeño margen de 0.05 para evitar bordes exactos
        float margin = 0.05f;
        
        // With margin 0.05, a point 2% past the right edge (x = 1.02) still counts as visible;
        // points behind the camera never do.
        bool isInViewport = 
            // Está delante de la cámara (z > 0)
            viewportPosition.z > 0 && 
            
            // Está dentro del rango horizontal
            viewportPosition.x > -margin && viewportPosition.x < 1 + margin &&
            
            // Está dentro del rango vertical
            viewportPosition.y > -margin && viewportPosition.y < 1 + margin;
        
        return isInViewport;
    }
}
