/*
 * Runs a floating on-screen joystick that feeds movement input to PlayerMovement. A press shows
 * the background at the touch point, drags move the handle and send an input of length at most 1,
 * and a release or disabling sends zero and hides it. isDragging links the handlers: drag and
 * release do nothing unless a press came first.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class VirtualJoystick : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    [SerializeField] private RectTransform joystickBackground;
    [SerializeField] private RectTransform joystickHandle;
    [SerializeField] private PlayerMovement playerMovement;
    [SerializeField] private float maxHandleDistance = 50f;
    [SerializeField] private Canvas canvas;

    private Vector2 startPosition;
    private bool isDragging = false;

    private void Start()
    {
        // Without an assigned canvas, the nearest Canvas on this object or a parent is used; the
        // pointer conversions need it.
        if (!canvas)
        {
            canvas = GetComponentInParent<Canvas>();
        }

        // A missing PlayerMovement only logs here; the drag and release handlers check for null,
        // so the handle still moves.
        if (!playerMovement)
        {
            Debug.LogError("PlayerMovement no está asignado en el Joystick");
        }
            
        // Desactiva el joystick completamente al inicio
        joystickBackground.gameObject.SetActive(false);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Activa todo el joystick cuando el usuario toca la pantalla
        joystickBackground.gameObject.SetActive(true);
        
        // Posiciona el fondo del joystick justo donde el usuario tocó
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            canvas.transform as RectTransform,
            eventData.position,
            canvas.worldCamera,
            out startPosition
        );

        joystickBackground.localPosition = startPosition;
        joystickHandle.localPosition = Vector2.zero;
        isDragging = true;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!isDragging) return;

        Vector2 position;
        // Converting into joystickBackground's own local space makes the point relative to the
        // background's pivot, so it serves directly as the handle offset.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            joystickBackground,
            eventData.position,
            canvas.worldCamera,
            out position
        );

        Vector2 direction = position;
        // With maxHandleDistance 50, a point at (80, 60) has length 100, is clamped to (40, 30)
        // and gives input (0.8, 0.6); a point at (20, 0) gives (0.4, 0).
        if (direction.magnitude > maxHandleDistance)
        {
            direction = direction.normalized * maxHandleDistance;
        }

        joystickHandle.localPosition = direction;

        Vector2 input = direction / maxHandleDistance;
        
        if (playerMovement != null)
        {
            playerMovement.SetMoveInput(input);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (!isDragging) return;
        
        isDragging = false;
        joystickHandle.localPosition = Vector2.zero;
        
        if (playerMovement != null)
        {
            playerMovement.SetMoveInput(Vector2.zero);
        }
        
        // Desactiva todo el joystick al soltar el dedo
        joystickBackground.gameObject.SetActive(false);
    }
    
    private void OnDisable()
    {
        // Disabling mid-drag gets the same reset as a release, so the last drag input sent is
        // followed by zero.
        if (isDragging)
        {
            isDragging = false;
            joystickHandle.localPosition = Vector2.zero;
            
            if (playerMovement != null)
            {
                playerMovement.SetMoveInput(Vector2.zero);
            }
            
            joystickBackground.gameObject.SetActive(false);
        }
    }
}
