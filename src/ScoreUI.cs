using UnityEngine;
using TMPro; // Required for TextMeshProUGUI

// This script manages the UI display for the player's score.
// It subscribes to score change events from the GameManager to update itself.

[RequireComponent(typeof(TextMeshProUGUI))]
public class ScoreUI : MonoBehaviour
{
    private TextMeshProUGUI scoreText;

    void Awake()
    {
        scoreText = GetComponent<TextMeshProUGUI>();
        // RequireComponent normally guarantees the text component, so this branch covers it being
        // removed at runtime; disabling also skips Start.
        if (scoreText == null)
        {
            Debug.LogError("ScoreUI: No TextMeshProUGUI component found!");
            enabled = false;
            return;
        }
    }

    void Start()
    {
        // Initial display with current score and subscribe to events
        if (GameManager.Instance != null)
        {
            UpdateScoreDisplay(GameManager.Instance.Score);
            // The listener is added only when the GameManager exists at Start, so a GameManager
            // created later never drives this label.
            GameManager.Instance.OnScoreChanged.AddListener(UpdateScoreDisplay);
        }
        else
        {
            Debug.LogWarning("ScoreUI: GameManager not found at Start. Score will not update.");
            scoreText.text = "Score: N/A";
        }
    }

    void OnDestroy()
    {
        // Unsubscribe from events to prevent memory leaks
        if (GameManager.Instance != null)
        {
            // RemoveListener is harmless when the listener was never added, so this runs even if
            // Start took the warning branch.
            GameManager.Instance.OnScoreChanged.RemoveListener(UpdateScoreDisplay);
        }
    }

    private void UpdateScoreDisplay(int newScore)
    {
        if (scoreText != null)
        {
            scoreText.text = "Score: " + newScore;
        }
    }
}
