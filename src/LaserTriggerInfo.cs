/*
 * Lets a laser's trigger collider point back to the TracerMovement that owns it.
 */
using UnityEngine;

public class LaserTriggerInfo : MonoBehaviour
{
    public TracerMovement owner;
}
