using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class CurrencyTests : GameTest
    {
        [Fact]
        public void SpendingPaysACostItCanAffordAndRefusesOneItCannot()
        {
            MetaProgressionManager meta = null;
            EngineHost.Build(() => meta = new GameObject("Meta").AddComponent<MetaProgressionManager>());
            meta.AddCurrency(CurrencyType.Gold, 100);
            meta.AddCurrency(CurrencyType.Crystals, 5);

            Assert.True(meta.TrySpendCurrencies(new CurrencyCollection(new CurrencyAmount(CurrencyType.Gold, 60), new CurrencyAmount(CurrencyType.Crystals, 5))));
            Assert.False(meta.TrySpendCurrencies(new CurrencyCollection(new CurrencyAmount(CurrencyType.Gold, 30), new CurrencyAmount(CurrencyType.Crystals, 1))));

            Assert.Equal(40, PlayerPrefs.GetInt("Currency_Gold", -1));
            Assert.Equal(0, PlayerPrefs.GetInt("Currency_Crystals", -1));
        }
    }
}
