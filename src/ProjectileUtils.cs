using UnityEngine;

/// <summary>
/// Clase utilitaria estática para manejar la destrucción de proyectiles con sistemas de partículas
/// </summary>
public static class ProjectileUtils
{
    /// <summary>
    /// Destruye un proyectil asegurando que todos los sistemas de partículas hijos completen su ciclo
    /// </summary>
    /// <param name="projectileTransform">Transform del proyectil principal a destruir</param>
    public static void DestroyProjectileWithParticles(Transform projectileTransform)
    {
        // A null transform is ignored, so repeated calls are harmless.
        if (projectileTransform == null) 
            return;
        
        // Encontrar y detener todos los sistemas de partículas hijos
        // (recorrido inverso: al separar un hijo no se salta el siguiente)
        for (int i = projectileTransform.childCount - 1; i >= 0; i--)
        {
            // Only direct children are checked; particle systems nested deeper are destroyed with
            // the projectile.
            Transform child = projectileTransform.GetChild(i);
            ParticleSystem childPS = child.GetComponent<ParticleSystem>();
            if (childPS != null)
            {
                // Separar el sistema de partículas del proyectil
                child.SetParent(null);
                
                // Detener el emisor para que no genere nuevas partículas,
                // pero permitir que las partículas existentes terminen su ciclo de vida
                childPS.Stop(false, ParticleSystemStopBehavior.StopEmitting);
                
                // Calcular tiempo necesario para que todas las partículas terminen su vida
                float lifetime = childPS.main.duration + childPS.main.startLifetime.constantMax;
                
                // Destruir el objeto del sistema de partículas después de que termine su ciclo
                GameObject.Destroy(child.gameObject, lifetime);
            }
        }
        
        // Destruir el proyectil principal
        GameObject.Destroy(projectileTransform.gameObject);
    }
    
    /// <summary>
    /// Destruye un proyectil de forma diferida para que pueda ser llamado desde coroutines
    /// </summary>
    /// <param name="projectileTransform">Transform del proyectil a destruir</param>
    /// <param name="delay">Retraso antes de la destrucción (en segundos)</param>
    public static void DestroyProjectileWithParticlesDelayed(Transform projectileTransform, float delay)
    {
        // The helper is added on every call, so calling twice schedules two destructions; the
        // second finds the object already gone.
        if (projectileTransform == null)
            return;
            
        // No podemos usar Invoke en una clase estática, así que añadimos un helper al propio proyectil
        ProjectileDestroyHelper helper = projectileTransform.gameObject.AddComponent<ProjectileDestroyHelper>();
        helper.InitializeDestroy(delay);
    }
}

/// <summary>
/// Componente auxiliar temporal para manejar la destrucción diferida
/// </summary>
public class ProjectileDestroyHelper : MonoBehaviour
{
    /// <summary>
    /// Inicializa el proceso de destrucción diferida
    /// </summary>
    public void InitializeDestroy(float delay)
    {
        // The method is looked up by name string, so renaming DestroyWithParticles silently breaks
        // the delay.
        Invoke("DestroyWithParticles", delay);
    }
    
    /// <summary>
    /// Destruye el proyectil y sus sistemas de partículas
    /// </summary>
    private void DestroyWithParticles()
    {
        // Destroying this object also destroys the helper, so the Invoke runs only once.
        ProjectileUtils.DestroyProjectileWithParticles(transform);
    }
}
