/*
 * Checks that kills and coin pickups raise the saved currencies, and that the shield power-up
 * shows on the HUD and times out. A second test checks that the Drifter's regeneration heals the
 * player after a collision. The currency test compares the saved gold with the rewards parsed from
 * the log, so both the instant kill rewards and the collected coins are counted.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class PickupTests : RunTest
    {
        [Fact]
        public void PickupsRaiseTheSavedCurrenciesAndTheGunnersShieldShowsOnTheHud()
        {
            StartScene("SampleScene");
            ShootDownTheFirstWave();
            RunUntil(() => Enemies.Any(e => e.name.StartsWith("Gunner")), 20f, "the gunner");
            ShootDown(Enemies.First(e => e.name.StartsWith("Gunner")));
            Assert.True(Pref("Currency_Crystals") >= 1);
            // Steers under each remaining coin in 0.1 s steps until no coin is left.
            for (CurrencyPickup coin; (coin = Find<CurrencyPickup>()) != null; Run(0.1f)) SteerTo(coin.transform.position.x);
            // The kills' rewards are saved at once; the coins touched add theirs.
            int rewarded = EngineHost.Log.Where(l => l.message.Contains("Recompensa otorgada"))
                .Sum(l => int.Parse(System.Text.RegularExpressions.Regex.Match(l.message, "💰(\\d+)").Groups[1].Value));
            Assert.True(Pref("Currency_Gold") > rewarded);
            Assert.Contains(EngineHost.FindAll<FloatingTextEffect>(), text => text.GetComponent<TMPro.TMP_Text>().text.StartsWith("+"));
            RunUntil(() => TextOf("GoldText") == Pref("Currency_Gold").ToString(), 0.6f, "the HUD following the saved gold");

            PowerUpPickup shield = EngineHost.FindAll<PowerUpPickup>().First(p => p.powerUpData.powerUpType == PowerUpType.Shield);
            SteerTo(shield.transform.position.x, shield.transform.position.y);
            Assert.True(Find<PlayerPowerUpManager>().IsShieldActive);
            var hud = Find<ShieldStatusUI>();
            Assert.Equal("HUDCanvas", hud.transform.parent.name);
            Run(2f);
            // Two seconds in, the timer's fill is between 0.4 and 0.8; by ten seconds the shield
            // has expired and its HUD element is destroyed.
            Assert.InRange(hud.transform.Find("ShieldTimer").GetComponent<Image>().fillAmount, 0.4f, 0.8f);
            Run(8f);
            Assert.True(Logged("El tiempo del escudo ha expirado."));
            Assert.Null(Find<ShieldStatusUI>());
        }

        [Fact]
        public void TheRegenerationLeftByTheDrifterHealsTheHurtPlayer()
        {
            StartScene("SampleScene");
            SteerTo(-7f);
            FastForwardTo("Oleada Ondulante", "Drifter");
            GameObject drifter = Enemies[0];
            LeavePowerUps();
            WaitBeside(drifter);
            Ram(drifter);
            Assert.True(Logged("Player collided with Enemy: Drifter"));
            // The ram leaves about 10 to 12 health; the regeneration then raises it to about 50
            // within 6 s.
            Assert.InRange(Health.CurrentHealth, 10f, 12f);
            RunUntil(() => Logged("Regeneración de Salud TERMINADA."), 6f, "the regeneration");
            Assert.InRange(Health.CurrentHealth, 49.5f, 50.5f);
        }
    }
}
