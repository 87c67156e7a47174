/*
 * Turns a quick press, drag and release of the current pointer, touch or mouse, into a dash. The
 * press stores where and when it began. The release checks that the drag covered at least the
 * minimum pixel distance within the time limit, 50 pixels and half a second by default, before
 * passing its unit direction to the player's movement.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class SwipeDetector : MonoBehaviour
{
    [Header("Swipe Settings")]
    [SerializeField] private float minSwipeDistancePixels = 50f;
    [SerializeField] private float maxSwipeTime = 0.5f;

    [Header("References")]
    [SerializeField] private PlayerMovement playerMovement;

    private Vector2 swipeStartPosition;
    private float swipeStartTime;
    private bool isSwiping;

    void Start()
    {
        if (playerMovement == null)
        {
            Debug.LogError("SwipeDetector: PlayerMovement reference not set!");
            enabled = false;
        }
    }

    void Update()
    {
        Pointer pointerDevice = Pointer.current;
        if (pointerDevice == null)
            return;

        if (pointerDevice.press.wasPressedThisFrame)
        {
            // Comienzo del toque (o clic de mouse)
            swipeStartPosition = pointerDevice.position.ReadValue(); 
            swipeStartTime = Time.time;
            isSwiping = true;
        }

        // The isSwiping check ignores a release whose press was never recorded here.
        if (pointerDevice.press.wasReleasedThisFrame && isSwiping) 
        {
            // Fin del toque (o liberación del clic de mouse)
            isSwiping = false;
            Vector2 swipeEndPosition = pointerDevice.position.ReadValue();
            float swipeEndTime = Time.time;

            Vector2 swipeVector = swipeEndPosition - swipeStartPosition;
            float swipeDuration = swipeEndTime - swipeStartTime;

            // With the defaults, a 120-pixel drag in 0.3 s passes, while a 30-pixel flick or a 0.8
            // s drag is dropped.
            if (swipeVector.magnitude >= minSwipeDistancePixels && swipeDuration <= maxSwipeTime)
            {
                Vector2 normalizedDirection = swipeVector.normalized;
                Debug.Log($"Valid Swipe Detected! Direction: {normalizedDirection}");

                if (playerMovement != null)
                {
                    playerMovement.PerformDash(normalizedDirection);
                }
            }
        }
    }
}
