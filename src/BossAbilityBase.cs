using UnityEngine;
using System.Collections;

/// <summary>
/// Base de las habilidades del jefe. Cada habilidad es un asset (ScriptableObject) que BossController
/// elige por fase y ejecuta como corrutina; todo lo que hace pasa por el jefe (su audio, su Animator,
/// su posición), porque el asset no vive en la escena.
/// </summary>
public abstract class BossAbilityBase : ScriptableObject
{
    [Header("General")]
    public string abilityName = "Boss Ability";
    [Tooltip("Segundos antes de que la habilidad pueda volver a elegirse, contados desde que termina.")]
    public float cooldownTime = 5f;
    [Tooltip("Dashes de aviso que hace el jefe antes de lanzar la habilidad (0 = ninguno).")]
    public int numberOfDashesTell = 0;
    [Tooltip("Tiempo de preparación antes de ejecutar la habilidad.")]
    public float castTime = 1f;

    [Header("Cast")]
    public GameObject castVFX;
    public AudioClip castSFX;
    public string castAnimationTrigger;

    [Header("Execution")]
    public GameObject executionVFX;
    public AudioClip executionSFX;
    public string executeAnimationTrigger;

    /// <summary>
    /// Corrutina de la habilidad; BossController espera a que termine para empezar el cooldown.
    /// </summary>
    public abstract IEnumerator UseAbility(BossController boss);

    /// <summary>
    /// Las listas de BossController ya separan las habilidades por fase, así que por defecto
    /// cualquier habilidad de la lista se puede elegir.
    /// </summary>
    public virtual bool CanSelect(BossController boss, int currentPhase)
    {
        return true;
    }

    protected void PlaySound(BossController boss, AudioClip clip)
    {
        if (clip != null && boss.BossAudioSource != null)
        {
            boss.BossAudioSource.PlayOneShot(clip);
        }
    }

    protected void TriggerAnimation(BossController boss, string trigger)
    {
        if (!string.IsNullOrEmpty(trigger) && boss.BossAnimator != null)
        {
            boss.BossAnimator.SetTrigger(trigger);
        }
    }

    /// <summary>
    /// Instancia el efecto; con delay mayor que 0 el efecto se destruye pasado ese tiempo (p. ej. el
    /// castTime que cubre), si no, se limpia solo (ChargeVFXAutoDestroy o su ParticleSystem).
    /// </summary>
    protected void SpawnVFX(BossController boss, GameObject vfxPrefab, Vector3 position, Quaternion rotation, float delay = 0f)
    {
        if (vfxPrefab == null) return;
        GameObject vfx = Instantiate(vfxPrefab, position, rotation);
        if (delay > 0f)
        {
            Destroy(vfx, delay);
        }
    }
}
