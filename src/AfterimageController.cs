/*
 * Shows a sprite tinted with a given color that fades from a starting alpha to zero over a set
 * lifetime, then destroys itself and raises OnAfterimageDestroyed with its GameObject.
 */
using UnityEngine;
using System;
using System.Collections;

[RequireComponent(typeof(SpriteRenderer))]
public class AfterimageController : MonoBehaviour
{
    public event Action<GameObject> OnAfterimageDestroyed;

    private SpriteRenderer spriteRenderer;
    private Color currentColor;
    private float lifetime;
    private float startTime;

    void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    public void Initialize(Sprite sprite, float life, Color targetColor, float startAlpha)
    {
        // Fetches the renderer if Initialize is called before Awake has run.
        if (spriteRenderer == null) Awake();

        this.spriteRenderer.sprite = sprite;
        this.lifetime = life;
        this.startTime = Time.time;

        this.currentColor = targetColor;
        this.currentColor.a = startAlpha;

        this.spriteRenderer.color = this.currentColor;
        this.transform.rotation = Quaternion.identity;

        StartCoroutine(FadeOut());
    }

    private IEnumerator FadeOut()
    {
        float initialAlpha = currentColor.a;
        while (Time.time < startTime + lifetime)
        {
            float elapsed = Time.time - startTime;
            // Example: startAlpha 0.8 and lifetime 0.5 give alpha 0.4 at 0.25 seconds.
            float newAlpha = Mathf.Lerp(initialAlpha, 0f, elapsed / lifetime);
            currentColor.a = newAlpha;
            spriteRenderer.color = currentColor;
            yield return null;
        }
        // With a lifetime of zero or less the loop never runs, so the object is destroyed right
        // away.
        Destroy(gameObject);
    }

    void OnDestroy()
    {
        // Fires on any destruction of this object, not only the one at the end of the fade.
        OnAfterimageDestroyed?.Invoke(gameObject);
    }
}
