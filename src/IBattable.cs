using UnityEngine;

/// <summary>
/// Lo que el jugador puede batear (minas, enemigos): sale despedido hacia el nuevo objetivo.
/// </summary>
public interface IBattable
{
    void Bat(Transform newTarget);
}
