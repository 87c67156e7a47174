using UnityEngine;
using System.Collections;

/// <summary>
/// Ala-shuriken del contraataque (PlayerCounterAttack.LaunchWing). Vuela girando hacia su objetivo;
/// al llegar le hace su daño de impacto, se queda encajada siguiéndolo y se registra en
/// PlayerCounterAttack.RegisterWingOnTarget, que con dos alas en el mismo objetivo lanza el
/// finisher (StartFinisherSpin). Por el camino destruye los disparos enemigos que toca. Las alas las
/// destruye PlayerCounterAttack; si su objetivo desaparece, el ala se destruye sola.
/// </summary>
public class WingProjectile : MonoBehaviour
{
    [Header("Vuelo")]
    [Tooltip("Velocidad del ala hacia su objetivo.")]
    [SerializeField] private float speed = 15f;
    [Tooltip("Giro del ala mientras vuela (grados por segundo).")]
    [SerializeField] private float flightSpinSpeed = 720f;
    [Tooltip("Distancia al objetivo a la que el ala se encaja.")]
    [SerializeField] private float arrivalDistance = 0.3f;

    [Header("Finisher")]
    [Tooltip("Giro del ala durante el finisher (grados por segundo).")]
    [SerializeField] private float finisherSpinSpeed = 1440f;

    [Header("Efectos")]
    [Tooltip("Efecto que se instancia al encajarse en el objetivo. Opcional.")]
    [SerializeField] private GameObject impactEffectPrefab;

    private Transform target;
    private float damage;
    private PlayerCounterAttack owner;
    /// <summary>
    /// Las alas giran en sentidos opuestos: la derecha en sentido horario.
    /// </summary>
    private float spinDirection = 1f;
    private bool isLodged = false;
    private Vector3 lodgedOffset;

    /// <summary>
    /// Lo llama PlayerCounterAttack justo después de instanciarla.
    /// </summary>
    public void Initialize(Transform newTarget, float impactDamage, bool isRightWing, PlayerCounterAttack counterAttack)
    {
        target = newTarget;
        damage = impactDamage;
        owner = counterAttack;
        spinDirection = isRightWing ? -1f : 1f;
    }

    void Update()
    {
        if (isLodged) return;

        // Sin objetivo (destruido) o sin el jugador que la lanzó, el ala sobra.
        if (target == null || owner == null)
        {
            Destroy(gameObject);
            return;
        }

        transform.position = Vector2.MoveTowards(transform.position, target.position, speed * Time.deltaTime);
        transform.Rotate(Vector3.forward, flightSpinSpeed * spinDirection * Time.deltaTime);

        if (Vector2.Distance(transform.position, target.position) <= arrivalDistance)
        {
            LodgeInTarget();
        }
    }

    void LateUpdate()
    {
        if (!isLodged) return;

        // Encajada sigue al objetivo sin ser su hija, para no formar parte de su cuerpo físico.
        if (target == null)
        {
            Destroy(gameObject);
            return;
        }
        transform.position = target.position + lodgedOffset;
    }

    private void LodgeInTarget()
    {
        isLodged = true;
        lodgedOffset = transform.position - target.position;

        IDamageable damageable = target.GetComponent<IDamageable>();
        if (damageable != null)
        {
            damageable.TakeDamage(damage, transform.position);
        }
        if (impactEffectPrefab != null)
        {
            Instantiate(impactEffectPrefab, transform.position, Quaternion.identity);
        }

        // El daño puede haber matado al objetivo; RegisterWingOnTarget ignora un objetivo nulo.
        owner.RegisterWingOnTarget(this, target);
    }

    /// <summary>
    /// El finisher: el ala encajada gira rápido durante duration segundos.
    /// </summary>
    public void StartFinisherSpin(float duration)
    {
        StartCoroutine(FinisherSpinCoroutine(duration));
    }

    private IEnumerator FinisherSpinCoroutine(float duration)
    {
        float elapsed = 0f;
        while (elapsed < duration)
        {
            transform.Rotate(Vector3.forward, finisherSpinSpeed * spinDirection * Time.deltaTime);
            elapsed += Time.deltaTime;
            yield return null;
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (isLodged || owner == null) return;

        // Un disparo enemigo en el camino del ala se destruye, con el flash de pantalla del jugador.
        // Los bateados por el jugador ya son suyos y se dejan pasar.
        if (other.GetComponent<IProjectile>() != null && other.gameObject.layer != LayerMask.NameToLayer("BattedProjectiles"))
        {
            Destroy(other.gameObject);
            owner.NotifyWingImpactAndTriggerFlash();
        }
    }

    void OnDestroy()
    {
        if (owner != null)
        {
            owner.OnWingDestroyed(gameObject);
        }
    }
}
