using UnityEngine;

/// <summary>
/// Todo lo que puede recibir daño. Los argumentos opcionales son los que declaran sus
/// implementaciones, porque quien llama pasa a veces solo el daño.
/// </summary>
public interface IDamageable
{
    void TakeDamage(float damageAmount, Vector3 hitPoint = default, Vector3 knockbackDirection = default, float knockbackForce = 0f, bool projectileHaltsMomentum = false, GameObject damageSource = null);
}
