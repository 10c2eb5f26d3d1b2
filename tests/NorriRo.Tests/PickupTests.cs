/*
 * Checks what pickup orbs and the parry gauge do to the player during a stopped run. Each test
 * starts from Play.Start, so the spawner is off and only the orbs a test puts out are in play. A
 * test advances game time with wait commands, then reads player fields and the text dump from
 * Screen(). Most tests end by checking that the engine host recorded no exceptions.
 */
using UnityEngine;
using Xunit;

namespace NorriRo.Tests
{
    public class PickupTests
    {
        /// <summary>A free orb of the pool scattered from a point ahead of the stopped ship.</summary>
        static ItemBase Drop(TestGame game, string poolTag)
        {
            // Play.Free returns the first inactive child of the pool's tagged object; SpawnItem
            // puts it out at the given point.
            ItemBase orb = Play.Free(poolTag).GetComponent<ItemBase>();
            // The 4 unit z offset starts the orb clear of the ship, which the distance check in
            // the first test depends on.
            orb.SpawnItem(game.Player.transform.position + new Vector3(0, 0, 4));
            return orb;
        }

        [Fact]
        public void AnOrbScattersThenSwirlsIntoTheShip()
        {
            using TestGame game = Play.Start();
            ItemBase orb = Drop(game, "ParryOrbPool");
            // At 0.4 s the orb must still be active and over a unit away.
            game.Run("wait 0.4");
            Assert.True(orb.gameObject.activeSelf);
            Assert.True((orb.transform.position - game.Player.transform.position).magnitude > 1);   // no pull for 0.5 s
            // By 1.4 s in total the orb has been drawn in and deactivated, and the parry gauge
            // reads at least 1.
            game.Run("wait 1");
            Assert.False(orb.gameObject.activeSelf);                   // arrived and paid out
            Assert.True(game.Player.parryPowerGuage >= 1);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void ExpOrbsRaiseTheLevelAndGiveALotteryTicket()
        {
            using TestGame game = Play.Start();
            // From 995, even the smallest orb of 5 reaches the 1000 needed for level 2, so the
            // result does not depend on the roll.
            game.Player.currentExp = 995;                               // orbs hold 5 to 24 exp
            Drop(game, "ExpOrbPool");
            game.Run("wait 1.5");
            Assert.Equal(2, game.Player.playerLvl);
            Assert.Equal(1, game.Player.lottoTicket);
            Assert.Contains("level 2  exp ", game.Screen());
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>
        /// Each row gives exp added in one call, then the expected level, current exp, max exp and
        /// tickets. 999 stays at level 1. Exactly 1000 reaches level 2 with 0 left and a max of
        /// 1200. 2500 reaches level 3 with 300 left and a max of 1500. Each level gained adds one
        /// ticket.
        /// </summary>
        [Theory]
        [InlineData(999, 1, 999, 1000, 0)]
        [InlineData(1000, 2, 0, 1200, 1)]
        [InlineData(2500, 3, 300, 1500, 2)]                             // 1000, then 1200 more, 300 over
        public void ExpCarriesOverThroughEveryLevelItReaches(int exp, int level, float current, float max, int tickets)
        {
            using TestGame game = Play.Start();
            PlayerBase p = game.Player;
            p.IncreaseExp(exp);
            // Comparing one tuple shows all four values together if the check fails.
            Assert.Equal((level, current, max, tickets), (p.playerLvl, p.currentExp, p.maxExp, p.lottoTicket));
        }

        [Fact]
        public void MoneyOrbsPayCurrencyAndFifteenPoints()
        {
            using TestGame game = Play.Start();
            Drop(game, "MoneyOrbPool");
            game.Run("wait 1.5");
            // Currency must land between 1 and 9.
            Assert.InRange(game.Player.currency, 1, 9);                 // money 1..9 + tier 0
            // The newline in the match stops a larger score such as 150 from passing.
            Assert.Contains("ScoreText: 15\n", game.Screen());
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>
        /// Rows give the starting gauge, energy, multiplier and expected gauge. 10 + 2 × 2 = 14.
        /// 998 + 2 × 1 would be 1000, but the gauge is held at 999.
        /// </summary>
        [Theory]
        [InlineData(10, 2, 2, 14)]
        [InlineData(998, 2, 1, 999)]                                     // parryCap
        public void ParryEnergyFillsTheGaugeUpToItsCap(float start, float energy, float multiplier, float gauge)
        {
            using TestGame game = Play.Start();
            game.Player.parryPowerGuage = start;
            // The multiplier is set on the persistent ImmortalGameManager before energy is added.
            ImmortalGameManager.GM.parryPowerMultipler = multiplier;
            game.Player.IncreaseParryPowerGauge(energy);
            Assert.Equal(gauge, game.Player.parryPowerGuage);
        }

        [Fact]
        public void CoinsKeepAppearingAroundTheShip()
        {
            using TestGame game = Play.Start();
            // Steps in 1/60 s frames until a money orb is active, for at most 400 frames (about
            // 6.7 s). If none appears, Find returns null and the next line throws.
            for (int i = 0; i < 400 && Play.Active("MoneyOrbPool") == 0; i++) game.Run("wait 0.0167");
            GameObject coin = System.Array.Find(Play.Children(TestGame.Tagged("MoneyOrbPool").transform), g => g.activeSelf);
            Vector3 off = coin.transform.position - game.Player.transform.position;
            // Only the x/z distance is checked, and it must be within 7 to 33 units.
            Assert.InRange(new Vector2(off.x, off.z).magnitude, 10 - 3, 30 + 3);   // 10..30 out, scattered up to 3
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TheParryGaugeCreepsUpDuringARun()
        {
            using TestGame game = Play.Start();
            float start = game.Player.parryPowerGuage;
            game.Run("wait 3");
            // At that rate 3 s adds 20 × 0.05 = 1.0, and the range allows for where the last step
            // falls.
            Assert.InRange(game.Player.parryPowerGuage - start, 0.9f, 1.05f);   // 0.05 every 0.15 s
            // The gauge label must read 1.
            Assert.Contains("ParryPowerGaugeText: 1\n", game.Screen());
            Assert.Empty(EngineHost.Exceptions);
        }
    }
}
