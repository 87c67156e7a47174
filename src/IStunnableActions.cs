/// <summary>
/// Acciones al empezar y terminar un stun.
/// </summary>
public interface IStunnableActions
{
    void OnStunStart();
    void OnStunEnd();
}
