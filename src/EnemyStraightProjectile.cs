/// <summary>
/// Disparo enemigo recto: el EnemyProjectile tal cual, hacia donde apunta su firePoint (TracerMovement
/// le da además su velocidad). DeflectTrigger lo reconoce por su nombre.
/// </summary>
public class EnemyStraightProjectile : EnemyProjectile
{
}
