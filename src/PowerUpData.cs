/*
 * Holds the tunable settings of one power-up as an asset made from the editor's create menu. The
 * type field picks the effect. The duration and value fields serve simple power-ups, and a
 * separate block sets the shield's health, break explosion and colour range. Pickup and explosion
 * sounds sit alongside, with their volumes.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewPowerUpData", menuName = "Mango/Power-up Data")]
public class PowerUpData : ScriptableObject
{
    [Header("Información Principal")]
    [Tooltip("El tipo de este power-up. Esto determina su efecto.")]
    public PowerUpType powerUpType;
    [Tooltip("El objeto que aparece en el juego para ser recogido (con su sprite, efectos, etc.).")]
    public GameObject pickupPrefab;

    [Header("Audio")]
    [Tooltip("Sonido que se reproduce cuando el jugador recoge este power-up.")]
    public AudioClip pickupSound;
    [Tooltip("Sonido que se reproduce cuando el escudo explota.")]
    public AudioClip explosionSound;

    [Header("Configuración del Efecto")]
    [Tooltip("Cuánto dura el efecto del power-up en segundos. Para el escudo, es un tiempo de vida máximo. 0 para efectos sin límite de tiempo o instantáneos.")]
    public float duration = 10f;
    
    [Header("Genérico (Power-ups Simples)")]
    [Tooltip("Valor numérico asociado al power-up (ej: cantidad de curación, multiplicador de velocidad). (Ignorado para el Escudo)")]
    public float value = 1f;
    
    [Header("Específico del Escudo")]
    [Tooltip("Salud máxima del escudo. Absorbe esta cantidad de daño antes de romperse.")]
    public float shieldMaxHealth = 100f;
    [Tooltip("Daño que causa la explosión del escudo al romperse.")]
    public float explosionDamage = 50f;
    [Tooltip("Radio de la explosión del escudo al romperse.")]
    public float explosionRadius = 5f;
    [Tooltip("Color inicial del efecto del escudo (cuando está al máximo de salud).")]
    public Color shieldStartColor = Color.cyan;
    [Tooltip("Color final del efecto del escudo (justo antes de romperse).")]
    public Color shieldEndColor = new Color(1.0f, 0.0f, 1.0f); // Magenta

    [Tooltip("Volumen del sonido al recogerlo.")]
    [SerializeField] [Range(0f, 1f)] public float pickupSoundVolume = 0.8f;
    [Tooltip("Volumen del sonido de la explosión.")]
    [SerializeField] [Range(0f, 1f)] public float explosionSoundVolume = 0.9f;
}
