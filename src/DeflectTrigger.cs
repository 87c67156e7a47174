using UnityEngine;

// Este script debe estar en un hijo del jugador,
// y tener un trigger 2D circular para activar el "bateo" de minas.
public class DeflectTrigger : MonoBehaviour
{
    private PlayerMineBatter mineBatter;

    void Awake()
    {
        mineBatter = GetComponentInParent<PlayerMineBatter>();
        if (mineBatter == null)
        {
            Debug.LogError("DeflectTrigger no pudo encontrar el script PlayerMineBatter en sus padres.");
            enabled = false;
        }
    }

    /// <summary>
    /// Only objects that implement IBattable are handled; projectiles are checked before enemies,
    /// so an object that is both follows the projectile rules.
    /// </summary>
    void OnTriggerEnter2D(Collider2D other)
    {
        var battableObject = other.GetComponent<IBattable>();
        if (battableObject != null)
        {
            bool isProjectile = other.GetComponent<EnemyProjectile>() != null ||
                                other.GetComponent<EnemyStraightProjectile>() != null ||
                                other.GetComponent<EnemyTargetedProjectile>() != null ||
                                other.GetComponent<BossLaserProjectile>() != null ||
                                other.GetComponent<HomingMine>() != null;

            bool isEnemy = other.GetComponent<EnemyHealth>() != null;


            if (isProjectile)
            {
                HandleProjectileBatting(other, battableObject);
            }
            else if (isEnemy)
            {
                HandleEnemyBatting(other, battableObject);
            }
        }
    }

    private void HandleProjectileBatting(Collider2D other, IBattable battableObject)
    {
        // El Boss Láser es de un solo uso. Una vez golpeado, no se vuelve a batear.
        var laserProjectile = other.GetComponent<BossLaserProjectile>();
        // A laser that has already been batted is ignored, so it is struck once only.
        if (laserProjectile != null && laserProjectile.hasBeenBatted)
        {
            return; // El láser ya fue golpeado. No hacemos nada.
        }
        
        // Los proyectiles de enemigos normales también pueden ser golpeados de forma única.
        MonoBehaviour monoBehaviour = battableObject as MonoBehaviour;
        if (monoBehaviour != null)
        {
            EnemyProjectile enemyProjectile = monoBehaviour.GetComponent<EnemyProjectile>();
            if (enemyProjectile != null && enemyProjectile.hasBeenBatted)
                return; // Proyectil de enemigo normal ya golpeado.

            EnemyStraightProjectile straightProjectile = monoBehaviour.GetComponent<EnemyStraightProjectile>();
            if (straightProjectile != null && straightProjectile.hasBeenBatted)
                return; // Proyectil recto de enemigo ya golpeado.

            EnemyTargetedProjectile targetedProjectile = monoBehaviour.GetComponent<EnemyTargetedProjectile>();
            if (targetedProjectile != null && targetedProjectile.hasBeenBatted)
                return; // Proyectil dirigido de enemigo ya golpeado.
        }

        // Las minas teledirigidas pueden ser golpeadas múltiples veces
        var mine = other.GetComponent<HomingMine>();
        if (mine != null)
        {
            // Solo permitimos cambiar la dirección si la mina está buscando o cargando
            if (mine.currentState != HomingMine.MineState.Seeking && mine.currentState != HomingMine.MineState.Charging)
                return; 
        }

        mineBatter.BateMine(battableObject);
    }

    private void HandleEnemyBatting(Collider2D other, IBattable battableObject)
    {
        // Los enemigos siempre pueden ser golpeados (sin límite de tiempo)
        if (other.GetComponent<EnemyHealth>() == null)
            return; 
            
        mineBatter.BateMine(battableObject);
    }

    private bool IsProjectile(Collider2D other)
    {
        return other.GetComponent<EnemyProjectile>() != null ||
               other.GetComponent<EnemyStraightProjectile>() != null ||
               other.GetComponent<EnemyTargetedProjectile>() != null ||
               other.GetComponent<BossLaserProjectile>() != null ||
               other.GetComponent<HomingMine>() != null;
    }

}
