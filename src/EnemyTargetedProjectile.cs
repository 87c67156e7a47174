using UnityEngine;

/// <summary>
/// Disparo enemigo dirigido: al aparecer apunta a donde está el jugador (tag "Player") y vuela recto
/// hacia ese punto, sin perseguirlo; sin jugador sale como un EnemyProjectile, hacia su
/// transform.up.
/// </summary>
public class EnemyTargetedProjectile : EnemyProjectile
{
    protected override Vector2 LaunchDirection()
    {
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        return player != null ? (Vector2)(player.transform.position - transform.position) : (Vector2)transform.up;
    }
}
