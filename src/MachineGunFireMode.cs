/// <summary>
/// Modo de disparo de la ametralladora del jugador.
/// </summary>
public enum MachineGunFireMode
{
    Alternating
}
