/*
 * Drives a TestGame through scripted host commands (clicks on loadout methods, key presses,
 * steering axes and waits in game seconds), then checks the ship's three tier slots, its parry
 * gauge, health and ability state, and the ability HUD. Run empties all three slots and refills
 * them through the same buttons a player uses, so each test that uses it starts from a known
 * loadout. Named finds an ability by name under the AbilityPool object. Every test ends by
 * asserting that EngineHost.Exceptions is empty, so an exception thrown in any scripted frame
 * fails it.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace NorriRo.Tests
{
    /// <summary>The ability loadout, the six abilities and the ability HUD (AB1..AB8).</summary>
    public class AbilityTests
    {
        /// <summary>A run whose three slots were filled through the loadout buttons; with enemies false nothing spawns.</summary>
        static TestGame Run(string low, string mid = null, string high = null, bool enemies = false) =>
            Play.Run(enemies ? 6 : 0, "click UIManager.RemoveAbility2Player 0", "click UIManager.RemoveAbility2Player 1",
                "click UIManager.RemoveAbility2Player 2", "click UIManager.AddAbility2Player " + low,
                "click UIManager.AddAbility2Player " + (mid ?? low), "click UIManager.AddAbility2Player " + (high ?? low));

        /// <summary>
        /// GetComponentsInChildren(true) also finds inactive abilities, and Single throws unless
        /// exactly one of them has the name, so ability names in the pool must be unique.
        /// </summary>
        static Ability Named(string name) =>
            TestGame.Tagged("AbilityPool").GetComponentsInChildren<Ability>(true).Single(a => a.name == name);

        [Fact]
        public void AB1_LoadoutFillsTheFirstEmptySlotAndGatesStart()
        {
            using TestGame game = new TestGame();
            PlayerBase p = game.Player;
            AbilityUIManager hud = TestGame.Find<AbilityUIManager>();
            // Removing the mid slot clears it, puts the HUD's null sprite in that slot's image and
            // disables the start button.
            game.Run("click UIManager.RemoveAbility2Player 1", "wait 0.05");
            Assert.Null(p.midTeir);
            Assert.Equal(hud.nullSprite, hud.midTeirImage.sprite);
            Assert.False(Play.UI.startButton.interactable);

            // The next add fills the first empty slot, which is the middle one here, shows that
            // ability's own sprite and enables start again.
            game.Run("click UIManager.AddAbility2Player HyperBeam", "wait 0.05");
            Assert.Equal(Named("HyperBeam"), p.midTeir);
            Assert.Equal(Named("HyperBeam").mySprite, hud.midTeirImage.sprite);
            Assert.True(Play.UI.startButton.interactable);

            // With every slot full, the extra add changes nothing, and index 5, outside slots 0 to
            // 2, removes nothing, so the starting low and high abilities stay on either side of
            // HyperBeam.
            game.Run("click UIManager.AddAbility2Player MissleSwarm", "click UIManager.RemoveAbility2Player 5");
            Assert.Equal(new[] { "AutoClapBack", "HyperBeam", "MeteoricSlugs" }, new[] { p.lowTeir.name, p.midTeir.name, p.highTeir.name });
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void EmptyTierSlotWhenARunStarts()
        {
            using TestGame game = new TestGame();
            Ability before = game.Player.currentAbility;
            // The first click toggles the tutorial, then emptying the low slot turns the start
            // button off.
            game.Run("click UIManager.ToggleTutorial", "click UIManager.RemoveAbility2Player 0", "wait 0.05");
            Assert.False(Play.UI.startButton.interactable);
            game.Run("axis 0 1", "wait 0.5");                                 // steering still starts a run
            Assert.Equal(GameState.Game, game.GameManager.currentGameState);
            Assert.Null(game.Player.lowTeir);
            Assert.Equal(before, game.Player.currentAbility);                 // Init keeps the old ability
            // Once the run is on, the empty low slot still shows the null sprite.
            Assert.Equal(game.GameManager.GetComponent<AbilityUIManager>().nullSprite,
                game.GameManager.GetComponent<AbilityUIManager>().lowTeirImage.sprite);
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>
        /// Each row gives the ability, its tier key (Alpha1 low, Alpha2 mid, Alpha3 high), the
        /// gauge cost, the seconds before it turns active, how long it stays active and whether it
        /// shields the ship. Run puts the same ability in all three slots, so the key alone picks
        /// the tier, and the costs 3, 6 and 10 follow the tier. With the gauge at 20, HyperBeam on
        /// Alpha3 leaves 10.
        /// </summary>
        [Theory]
        [InlineData("SpiralAssault", "Alpha1", 3, 0, 3, true)]
        [InlineData("MeteoricSlugs", "Alpha2", 6, 0, 4, true)]
        [InlineData("HyperBeam", "Alpha3", 10, 0, 4, false)]
        [InlineData("MissleSwarm", "Alpha2", 6, 0, 3, false)]
        [InlineData("NuclearDischarge", "Alpha2", 6, 2, 2, false)]            // active 2 s after the trigger
        public void AbilityRunsForItsTiersTimeAndShieldsTheShipIfItsKindDoes(string name, string tierKey, int cost, float delay, float time, bool immune)
        {
            using TestGame game = Run(name);
            Ability a = Named(name);
            PlayerBase p = game.Player;
            p.parryPowerGuage = 20;
            game.Run("key " + tierKey, "key Fire2");
            Assert.Equal(20 - cost, p.parryPowerGuage, 0.2f);
            // Timed from the trigger, the ability must be active at delay + 0.1 s, still active at
            // delay + time - 0.2 s and over at delay + time + 0.1 s. For NuclearDischarge those
            // times are 2.1, 3.9 and 4.2 s.
            game.Run("wait " + (delay + 0.1f));
            Assert.True(a.thisAbilityIsActive);
            // The ship starts with 3 health, so one point of damage leaves 3 if the ability
            // shields it and 2 if it does not.
            p.TakeDamage(1);
            Assert.Equal(immune ? 3 : 2, p.health);
            game.Run("wait " + (time - 0.3f));
            Assert.True(a.thisAbilityIsActive);
            game.Run("wait 0.3");
            Assert.False(a.thisAbilityIsActive);
            // Once the ability is over, steering is back and neither kind of immunity is left, so
            // the second hit lands.
            Assert.True(p.GetComponent<PlayerMovement>().isControlOn);
            Assert.False(p.hasImmunity || p.hasAbilityImmunity);
            p.TakeDamage(1);
            Assert.Equal(immune ? 2 : 1, p.health);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void AB2_AutoClapBackRamsTheEnemiesNearby()
        {
            using TestGame game = Run("AutoClapBack", enemies: true);
            // With enemies on, the 8 s wait lets enemies spawn before the gauge gets 5, which
            // covers the low tier's cost of 3.
            game.Run("wait 8");
            int score = game.Player.score;
            game.Player.parryPowerGuage = 5;
            game.Run("key Fire2", "wait 0.3");
            // While ramming, the ship is immune and steering is off. A higher score 3 s later
            // shows that at least one enemy was hit.
            Assert.True(game.Player.hasImmunity);
            Assert.False(game.Player.GetComponent<PlayerMovement>().isControlOn);
            game.Run("wait 3");
            Assert.True(game.Player.score > score);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void AB3_SpiralAssaultSpinsAndFiresStreams()
        {
            using TestGame game = Run("SpiralAssault");
            game.Player.parryPowerGuage = 5;
            game.Run("key Fire2", "wait 0.05");
            // The facing is sampled 0.05 s after firing and compared 0.1 s later, so the spin
            // shows up as a changed rotation.
            Quaternion facing = game.Player.transform.rotation;
            game.Run("wait 0.1");
            Assert.NotEqual(facing, game.Player.transform.rotation);
            Assert.False(game.Player.GetComponent<PlayerMovement>().isControlOn);
            // GetComponentsInChildren without true counts only active bullets, which are the ones
            // in flight.
            PlayerBullet[] shot = TestGame.Tagged("PlayerBulletPool").GetComponentsInChildren<PlayerBullet>();
            Assert.Equal(4, shot.Length);                                    // low tier: 4 streams
            game.Run("wait 0.9");
            // After another 0.9 s the count is still a multiple of 4 and has reached 16 or more,
            // so at least four volleys of four streams were fired.
            Assert.Equal(0, TestGame.Tagged("PlayerBulletPool").GetComponentsInChildren<PlayerBullet>().Length % 4);
            Assert.True(TestGame.Tagged("PlayerBulletPool").GetComponentsInChildren<PlayerBullet>().Length >= 16);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void AB4_MeteoricSlugsBurstIntoBulletRings()
        {
            using TestGame game = Run("MeteoricSlugs");
            game.Player.parryPowerGuage = 5;
            game.Run("key Fire2", "wait 0.1");
            // The slug ability shields the ship with ability immunity. At 0.1 s exactly one slug
            // is out and no bullet has been fired yet.
            Assert.True(game.Player.hasAbilityImmunity);
            Assert.Single(TestGame.Tagged("MeteoricSlugPool").GetComponentsInChildren<MeteoricSlugScript>());
            Assert.Empty(TestGame.Tagged("PlayerBulletPool").GetComponentsInChildren<PlayerBullet>());
            game.Run("wait 1.5");                                            // slug life 1.5 s, then a ring of 8
            Assert.True(TestGame.Tagged("PlayerBulletPool").GetComponentsInChildren<PlayerBullet>().Length >= 8);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void AbilityFiredWhileAnotherIsActive()
        {
            using TestGame game = Run("SpiralAssault", "HyperBeam", "MeteoricSlugs");
            AbilityUIManager hud = TestGame.Find<AbilityUIManager>();
            game.Player.parryPowerGuage = 20;
            // The low tier fires first, and 0.5 s into its spin Alpha3 and Fire2 are pressed.
            game.Run("key Fire2", "wait 0.5", "key Alpha3", "key Fire2");
            Assert.Equal(Named("SpiralAssault"), game.Player.currentAbility); // control is off: only the highlight
            Assert.Equal(Color.red, hud.highTeirImageBackground.color);
            Assert.False(Named("MeteoricSlugs").thisAbilityIsActive);
            // Only the low tier's 3 was spent (20 - 3 = 17), so the high tier was not charged.
            Assert.Equal(17, game.Player.parryPowerGuage, 0.3f);

            game.Run("wait 3");                                              // spiral over: high tier loads
            Assert.Equal(Named("MeteoricSlugs"), game.Player.currentAbility);
            float gauge = game.Player.parryPowerGuage;
            game.Run("key Fire2", "wait 0.1");
            Assert.True(Named("MeteoricSlugs").thisAbilityIsActive);
            // Firing now charges the high tier's 10.
            Assert.Equal(gauge - 10, game.Player.parryPowerGuage, 0.1f);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void AB8_HudFillsFlashesAndSelectsTheTier()
        {
            using TestGame game = Run("SpiralAssault");
            AbilityUIManager hud = TestGame.Find<AbilityUIManager>();
            // Tier icons that are not ready are drawn in this dark grey.
            Color dark = new Color(40f / 255, 40f / 255, 40f / 255, 1);
            Assert.Equal(dark, hud.lowTeirImage.color);
            game.Player.parryPowerGuage = 3;                                 // the low tier's cost
            game.Run("wait 4");
            // After 4 s the low background is full. The mid background is compared with the
            // current gauge divided by the mid cost of 6, read at the same moment.
            Assert.Equal(1, hud.lowTeirImageBackground.fillAmount, 0.02f);
            Assert.Equal(game.Player.parryPowerGuage / 6, hud.midTeirImageBackground.fillAmount, 0.03f);
            Assert.Equal(dark, hud.midTeirImage.color);
            // Four red-channel samples taken 0.12 s apart must spread by more than 0.2 for the
            // icon to count as flashing.
            var shades = Enumerable.Range(0, 4).Select(i => { game.Run("wait 0.12"); return hud.lowTeirImage.color.r; }).ToList();
            Assert.True(shades.Max() - shades.Min() > 0.2f);                 // ready: flashing

            // Picking the mid tier turns its background red and the low tier's background black.
            game.Run("key Alpha2", "wait 0.1");
            Assert.Equal(Color.red, hud.midTeirImageBackground.color);
            Assert.Equal(new Color(0, 0, 0, 1), hud.lowTeirImageBackground.color);
            // Screen shows line breaks as a backslash followed by n, so the expected name is
            // escaped the same way.
            Assert.Contains("AbilityNameText: " + game.Player.midTeir.GetFullName().Replace("\n", "\\n"), game.Screen());   // the picked ability's name
            game.Run("wait 2.5");
            // The name text is gone 2.5 s later.
            Assert.DoesNotContain("AbilityNameText", game.Screen());
            Assert.Empty(EngineHost.Exceptions);
        }
    }
}
