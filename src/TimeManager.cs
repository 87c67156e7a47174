/*
 * Controls the global game clock for two effects: a timed slow motion and a short hit-stop freeze.
 * DoSlowmotion lowers Time.timeScale and the physics step, then a realtime coroutine calls
 * RestoreNormalTime, which resets both and makes the tagged player tangible again through
 * PlayerHealth. DoHitStop sets the scale to 0 for a realtime duration and then restores it to the
 * default slowdown factor or 1, depending on isSlowMotionActive, the flag both effects share.
 * Instance finds or creates the component on first use.
 */
using UnityEngine;
using System.Collections;

public class TimeManager : MonoBehaviour
{
    private static TimeManager _instance;
    /// <summary>
    /// Resolves lazily: an existing scene object first, otherwise a new GameObject carrying the
    /// component, so callers get an instance even before any Awake has run.
    /// </summary>
    public static TimeManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<TimeManager>();
                if (_instance == null)
                {
                    GameObject go = new GameObject("TimeManager_AutoCreated");
                    _instance = go.AddComponent<TimeManager>();
                }
            }
            return _instance;
        }
    }

    [Header("Slow Motion Settings")]
    [SerializeField] private float defaultSlowdownFactor = 0.1f;
    [SerializeField] private float defaultSlowdownDuration = 1.5f;
    [SerializeField] private string playerTag = "Player";
    
    private Coroutine slowmoCoroutine;
    private Coroutine hitStopCoroutine;
    private bool isSlowMotionActive = false;

    void Awake()
    {
        // The first instance to wake keeps the slot; a later duplicate destroys its whole
        // GameObject.
        if (_instance == null)
        {
            _instance = this;
        }
        else if (_instance != this)
        {
            Destroy(gameObject);
        }
    }

    public void DoSlowmotion(float duration = 0f, float slowdownFactor = 0f)
    {
        // A call during slow motion is ignored, so it neither extends the duration nor changes the
        // factor.
        if (isSlowMotionActive)
        {
            return;
        }

        float actualDuration = (duration > 0f) ? duration : defaultSlowdownDuration;
        // Zero or negative arguments fall back to the serialized defaults; a factor above 1 is
        // clamped, so 2.5 becomes 1.
        float actualSlowdownFactor = (slowdownFactor > 0f) ? Mathf.Clamp01(slowdownFactor) : defaultSlowdownFactor;

        Time.timeScale = actualSlowdownFactor;
        // Scales physics steps with time, so factor 0.1 gives a 0.002 s step.
        Time.fixedDeltaTime = Time.timeScale * 0.02f;
        isSlowMotionActive = true;
        
        Debug.Log($"Slow motion activated! Factor: {actualSlowdownFactor}, Duration: {actualDuration}");

        if (slowmoCoroutine != null)
        {
            StopCoroutine(slowmoCoroutine);
        }
        slowmoCoroutine = StartCoroutine(RestoreTimeAfterDelay(actualDuration));
    }

    private IEnumerator RestoreTimeAfterDelay(float delay)
    {
        // Counts real seconds, so the delay is not stretched by the reduced time scale.
        yield return new WaitForSecondsRealtime(delay);
        RestoreNormalTime();
    }

    public void RestoreNormalTime()
    {
        Debug.Log("[TimeManager] RestoreNormalTime() called. isSlowMotionActive: " + isSlowMotionActive);
        // Outside slow motion nothing is reset and the player is not looked up.
        if (!isSlowMotionActive)
        {
            return;
        }

        // Stopping the pending coroutine lets an early external call end slow motion without a
        // second restore later.
        if (slowmoCoroutine != null)
        {
            StopCoroutine(slowmoCoroutine);
            slowmoCoroutine = null;
        }
        
        Time.timeScale = 1f;
        Time.fixedDeltaTime = 0.02f;
        isSlowMotionActive = false;
        
        Debug.Log("Time restored to normal by TimeManager.");
        
        GameObject player = GameObject.FindGameObjectWithTag(playerTag);
        Debug.Log("[TimeManager] Searching for player with tag: '" + playerTag + "'. Found: " + (player != null));
        if (player != null)
        {
            PlayerHealth playerHealth = player.GetComponent<PlayerHealth>();
            if (playerHealth != null)
            {
                playerHealth.SetIntangible(false);
            }
            else
            {
                Debug.LogWarning("TimeManager: Player found, but PlayerHealth script missing when restoring time!");
            }
        }
        else
        {
            Debug.LogWarning($"TimeManager: Could not find GameObject with tag '{playerTag}' when restoring time!");
        }
    }

    public bool IsSlowMotionActive()
    {
        return isSlowMotionActive;
    }

    public void DoHitStop(float duration)
    {
        Debug.Log($"[TimeManager] DoHitStop llamado. Duración: {duration}.");

        // A new hit stop restarts the freeze instead of stacking; the restore target is read
        // from the slow motion state when the freeze ends.
        if (hitStopCoroutine != null)
        {
            StopCoroutine(hitStopCoroutine);
        }

        hitStopCoroutine = StartCoroutine(HitStopCoroutine(duration));
    }

    private IEnumerator HitStopCoroutine(float duration)
    {
        // During slow motion the target is always the default factor, even when DoSlowmotion used
        // a custom one.
        float targetTimeScale = isSlowMotionActive ? defaultSlowdownFactor : 1f;

        Debug.Log($"[TimeManager] HitStop INICIADO. Target: {targetTimeScale}, Setting to 0. SlowMo active: {isSlowMotionActive}");
        // Only timeScale is zeroed; fixedDeltaTime keeps its current value.
        Time.timeScale = 0f;

        yield return new WaitForSecondsRealtime(duration);
        // Read again, as slow motion may have started or ended during the wait.
        targetTimeScale = isSlowMotionActive ? defaultSlowdownFactor : 1f;

        Debug.Log($"[TimeManager] HitStop TERMINADO. Restaurando a: {targetTimeScale}");
        Time.timeScale = targetTimeScale;
        hitStopCoroutine = null; 
    }
}
