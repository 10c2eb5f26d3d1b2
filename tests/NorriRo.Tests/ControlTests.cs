/*
 * Drives a TestGame through scripted input commands (clicks, axis values, touches, drags, keys and
 * waits) and checks the heading, movement, parry and ability state that results. Each test builds
 * its own game in a using block and feeds it commands through Run. It then reads live objects such
 * as the player, its PlayerMovement and the HUD components, and ends by asserting that EngineHost
 * recorded no exceptions. Steering is tested from keyboard axes, from the on-screen stick and,
 * with the HUD hidden, from the two halves of the screen. Ability tests write parryPowerGuage
 * directly so the gauge sits just under a cost or exactly on it.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace NorriRo.Tests
{
    public class ControlTests
    {
        [Fact]
        public void ArrowKeysTurnTheShipAndStartTheRun()
        {
            using TestGame game = new TestGame();
            // Clicking ToggleTutorial leaves the tutorial so that input starts the run. Axis 1 0
            // is full right, so after one second the ship must face +x, with forward.x above 0.95.
            game.Run("click UIManager.ToggleTutorial", "axis 1 0", "wait 1");
            Assert.Equal(GameState.Game, game.GameManager.currentGameState);
            Assert.True(game.Player.transform.forward.x > 0.95f);
            // Axis 0 -1 is full down, so the heading must swing round to -z.
            game.Run("axis 0 -1", "wait 1");
            Assert.True(game.Player.transform.forward.z < -0.95f);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TheHudStickSteersWhilePressed()
        {
            using TestGame game = new TestGame();
            // Touching at 250 350 and dragging to 400 350 both starts the run and pushes the stick
            // to the right.
            game.Run("click UIManager.ToggleTutorial", "touch 250 350", "drag 400 350", "wait 0.2");
            AnologStickScript stick = TestGame.Find<AnologStickScript>();
            Assert.Equal(GameState.Game, game.GameManager.currentGameState);
            Assert.Equal(75, stick.AnologStick.transform.localPosition.x, 3);   // 150 px x sensitivity 0.5
            // Measured from the first touch point 250 350, a drag to 250 200 is a straight 150 px
            // drop on screen. It must turn the ship to face exactly -z, to three places.
            game.Run("drag 250 200", "wait 0.2");
            Assert.Equal(-1, game.Player.transform.forward.z, 3);
            // Lifting must recentre the knob and clear isThereInput, so no steering is left over
            // from the drag.
            game.Run("lift");
            Assert.Equal(Vector3.zero, stick.AnologStick.transform.localPosition);
            Assert.False(game.Player.GetComponent<PlayerMovement>().isThereInput);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TheStickFirstShownFromTheSettingsSteers()
        {
            using TestGame game = Play.Launch(new[] { "HUDVisibility=False" });   // the stick wakes behind the settings panel
            // Opening settings, switching the HUD back on and closing settings again shows the
            // stick for the first time. The drag to the right must then start the run and carry
            // the ship more than 5 units along +x in a second. The screen text must read heading
            // 90 with the barrier down.
            game.Run("click UIManager.SettingSettingUI", "click UIManager.ToggleHUDVisibility", "click UIManager.SettingSettingUI",
                "touch 250 350", "drag 400 350", "wait 1");
            Assert.Equal(GameState.Game, game.GameManager.currentGameState);
            Assert.True(game.Player.transform.position.x > 5);
            Assert.Contains("heading 90  barrier down", game.Screen());
            Assert.DoesNotContain("error", game.Output.ToString());
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void WithTheHudOffTheLeftHalfSteersAndTheRightHalfParriesAndSwipes()
        {
            // Device is Android only while the TestGame is constructed. Putting PC back keeps the
            // static value from reaching any other test.
            GameScene.Device = InputManager.DeviceType.Android;                           // the phone build
            using TestGame game = new TestGame();
            GameScene.Device = InputManager.DeviceType.PC;
            // With the HUD off, a touch at x 300 falls on the left half. The 200 px drag to the
            // right must turn the ship to +x, and the first child of ControlsUI must sit where the
            // finger went down.
            game.Run("click UIManager.ToggleTutorial", "click UIManager.ToggleHUDVisibility", "touch 300 900", "wait 1", "drag 500 900", "wait 0.2");
            PlayerBase p = game.Player;
            Assert.Equal(GameState.Game, game.GameManager.currentGameState);
            Assert.Equal(1, p.transform.forward.x, 3);
            Assert.Equal(new Vector3(300, 900, 0), TestGame.Tagged("ControlsUI").transform.GetChild(0).position);
            // A touch at x 800 is on the right half and must raise the parry barrier straight
            // away.
            game.Run("lift", "touch 800 900", "wait 0.2");
            Assert.True(p.parryBarrier.activeSelf);
            // With 4 in the gauge, the 260 px swipe must drop the barrier and fire the ability.
            // The gauge must then read between 1 and 1.1, which is 4 less a cost of 3, plus at
            // most 0.1 refilled during the wait.
            p.parryPowerGuage = 4;
            game.Run("drag 1060 900", "wait 0.05");                     // a 260 px swipe
            Assert.False(p.parryBarrier.activeSelf);
            Assert.True(p.currentAbility.thisAbilityIsActive);
            Assert.InRange(p.parryPowerGuage, 1f, 1.1f);
            // Lifting the finger after the swipe must not raise the barrier again.
            game.Run("lift", "wait 0.05");
            Assert.False(p.parryBarrier.activeSelf);
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>
        /// Holding full up for two seconds must bring the speed to maxSpeed, to two places, with
        /// the exhaust playing. Releasing must stop the exhaust within 0.1 s and let the speed fall
        /// below the cap.
        /// </summary>
        [Fact]
        public void ThrustIsCappedAndTheExhaustFollowsInput()
        {
            using TestGame game = Play.Start();
            PlayerMovement pm = game.Player.GetComponent<PlayerMovement>();
            game.Run("axis 0 1", "wait 2");
            Assert.Equal(pm.maxSpeed, game.Player.GetComponent<Rigidbody>().velocity.magnitude, 2);
            Assert.True(pm.exhaustParticles.isPlaying);
            game.Run("axis 0 0", "wait 0.1");
            Assert.False(pm.exhaustParticles.isPlaying);
            Assert.True(game.Player.GetComponent<Rigidbody>().velocity.magnitude < pm.maxSpeed);
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>
        /// Each row is a key sequence, the ability it must leave selected, and that ability's gauge
        /// cost. For example, Alpha2, Alpha1, Q ends on AutoClapBack, which costs 3.
        /// </summary>
        [Theory]
        [InlineData("E", "SpiralAssault", 6)]
        [InlineData("E,E,E", "MeteoricSlugs", 10)]
        [InlineData("Alpha3,Q", "SpiralAssault", 6)]
        [InlineData("Alpha2,Alpha1,Q", "AutoClapBack", 3)]
        public void TierKeysPickTheAbilityAndItsCost(string keys, string ability, int cost)
        {
            using TestGame game = Play.Start();
            foreach (string k in keys.Split(',')) game.Run("key " + k);
            PlayerBase p = game.Player;
            Assert.Equal(ability, p.currentAbility.name);
            AbilityUIManager ui = TestGame.Find<AbilityUIManager>();
            Image[] backs = { ui.lowTeirImageBackground, ui.midTeirImageBackground, ui.highTeirImageBackground };
            // The three backgrounds are listed in tier order, so casting currentTeir to int picks
            // the selected tier's image, and that image must be red.
            Assert.Equal(Color.red, backs[(int)p.currentAbility.currentTeir].color);
            // Half a point short of the cost (5.5 for a cost of 6), Fire2 must do nothing. At
            // exactly the cost it fires, and the gauge drops to between 0 and 0.1.
            p.parryPowerGuage = cost - 0.5f;
            game.Run("key Fire2");
            Assert.False(p.currentAbility.thisAbilityIsActive);
            Assert.False(p.GetComponent<PlayerMovement>().abilityParticles.activeSelf);
            p.parryPowerGuage = cost;
            game.Run("key Fire2");
            Assert.True(p.currentAbility.thisAbilityIsActive);
            Assert.True(p.GetComponent<PlayerMovement>().abilityParticles.activeSelf);
            Assert.InRange(p.parryPowerGuage, 0f, 0.1f);
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>
        /// With 4 in the gauge, clicking the HUD ability button fires the ability and leaves 1 to
        /// 1.1, a cost of 3. With 2 it must not fire, and the gauge stays between 2 and 2.1. In
        /// both cases useSpecial is false after the click.
        /// </summary>
        [Theory]
        [InlineData(4, true)]
        [InlineData(2, false)]
        public void TheHudAbilityButtonFiresOnlyWhenTheGaugeCoversItsCost(float gauge, bool fires)
        {
            using TestGame game = Play.Start();
            PlayerBase p = game.Player;
            p.parryPowerGuage = gauge;
            game.Run("click PlayerMovement.HUDActivateAbility", "wait 0.05");
            Assert.Equal(fires, p.currentAbility.thisAbilityIsActive);
            Assert.Equal(fires, p.GetComponent<PlayerMovement>().abilityParticles.activeSelf);
            Assert.InRange(p.parryPowerGuage, fires ? gauge - 3 : gauge, (fires ? gauge - 3 : gauge) + 0.1f);
            Assert.False(p.GetComponent<PlayerMovement>().useSpecial);
            Assert.Empty(EngineHost.Exceptions);
        }
    }
}
