// The start's SampleScene: the HUD canvas (score, level and XP, combo, saved currencies).
using UnityEngine;
using UnityEngine.UI;
using static Play.Build;

namespace Play
{
    public static partial class SampleScene
    {
        static void Hud(Parts parts)
        {
            // The canvas is stored in parts.Hud because later steps parent to it: the player's
            // health bar, the plasma charge bar, the joystick, the audio options, and the
            // tutorial's mainCanvas. Hud must therefore run before Player, PlayerAbilities and
            // Presentation.
            parts.Hud = Canvas("HUDCanvas");
            Transform hud = parts.Hud.transform;

            Text("ScoreText", hud).gameObject.AddComponent<ScoreUI>();

            var experience = Ui("ExperienceUI", hud).AddComponent<ExperienceUI>();
            var xpSlider = Obj("XPSlider", experience.transform).AddComponent<Slider>();
            // Set takes the component followed by pairs of a field name and a value. The LevelText
            // object is made under the experience object, next to its slider.
            Set(experience, "xpSlider", xpSlider, "levelText", Text("LevelText", experience.transform));

            // The currency manager is made without a parent; only its three text fields point into
            // the HUD canvas.
            var currencies = Obj("UIManager").AddComponent<UIManager>();
            Set(currencies,
                "goldText", Text("GoldText", hud),
                "crystalsText", Text("CrystalsText", hud),
                "essenceText", Text("EssenceText", hud));

            // The text is kept in a variable because the combo's Animator is added to the same
            // GameObject.
            var comboText = Text("ComboText", hud);
            var combo = Obj("ComboManager").AddComponent<ComboManager>();
            // The tiers are listed in ascending threshold (3, 10, 20), and the multiplier rises
            // with them (1.2, 1.5, 2).
            Set(combo,
                "comboText", comboText,
                "comboTextAnimator", comboText.gameObject.AddComponent<Animator>(),
                "comboTiers", new[]
                {
                    new ComboManager.ComboTier { tierName = "Bien", threshold = 3, color = Color.white, multiplier = 1.2f },
                    new ComboManager.ComboTier { tierName = "Genial", threshold = 10, color = Color.yellow, multiplier = 1.5f },
                    new ComboManager.ComboTier { tierName = "Brutal", threshold = 20, color = Color.red, multiplier = 2f },
                });
        }
    }
}
