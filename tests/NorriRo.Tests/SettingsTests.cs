/*
 * Checks the menu's settings panel: its rows opening and closing in order, each of the five
 * toggles changing both its ON/OFF label and the game state it drives, and all five coming back as
 * saved after a restart. Tests launch a plain TestGame, where every setting is on, open the panel
 * through Play.OpenSettings, and read the settings from ImmortalGameManager.GM and the objects
 * each setting drives.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace NorriRo.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// The SoundManager's music source; its mute flag shows the Music toggle's effect.
        /// </summary>
        static AudioSource KeptMusic() => TestGame.Find<SoundManager>().musicSource;

        [Fact]
        public void SettingsPanelOpensAndClosesRowByRow()
        {
            using var game = Play.OpenSettings(new TestGame());
            UIManager ui = Play.UI;
            Assert.True(ui.SettingUI.activeSelf);
            // All six rows are active once the panel is open.
            Assert.All(Enumerable.Range(0, 6), i => Assert.True(ui.SettingUI.transform.GetChild(i).gameObject.activeSelf));
            Assert.False(ui.MenuUI.activeSelf);
            // The settings button is at 0.7 scale while the panel is open and back at 0.4 once it
            // closes.
            Assert.Equal(0.7f, ui.SettingButton.transform.localScale.x);
            Assert.Contains("SfxButtonStateText: ON", game.Screen());

            game.Run("click UIManager.SettingSettingUI", "wait 0.1");
            // 0.1 s after the close click, row 5 is already off while row 0 is still on, so rows
            // close from the bottom up.
            Assert.False(ui.SettingUI.transform.GetChild(5).gameObject.activeSelf);   // the last row goes first
            Assert.True(ui.SettingUI.transform.GetChild(0).gameObject.activeSelf);
            game.Run("wait 0.3");
            Assert.False(ui.SettingUI.activeSelf);
            Assert.True(ui.MenuUI.activeSelf);
            Assert.Equal(0.4f, ui.SettingButton.transform.localScale.x);

            game.Run("click UIManager.ToggleSettingsUI", "wait 0.5");
            Assert.True(ui.SettingUI.transform.GetChild(5).gameObject.activeSelf);
            // 0.05 s into a close through ToggleSettingsUI, row 5 has been shrunk to zero scale.
            game.Run("click UIManager.ToggleSettingsUI", "wait 0.05");
            Assert.Equal(Vector3.zero, ui.SettingUI.transform.GetChild(5).localScale);   // UITransition shrinks it
            game.Run("wait 0.3");
            Assert.False(ui.SettingUI.activeSelf);
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>What each toggle switches besides its label, read after the click.</summary>
        static bool State(string toggle) => toggle switch
        {
            "ToggleSfx" => ImmortalGameManager.GM.SfxOn && !TestGame.Find<PlayerMovement>().exhaustParticles.GetComponent<AudioSource>().mute,
            "ToggleMusic" => ImmortalGameManager.GM.MusicOn && !KeptMusic().mute,
            "ToggleVibrate" => ImmortalGameManager.GM.VibrateOn,
            "ToggleHUDVisibility" => ImmortalGameManager.GM.HUDVisibility && Play.UI.HudUI.activeSelf && !Play.UI.SettingUI.transform.GetChild(5).GetChild(0).gameObject.activeSelf,
            _ => ImmortalGameManager.GM.TutorialOn && TestGame.Find<TutorialManager>().enabled && !Play.UI.SettingUI.transform.GetChild(4).GetChild(0).gameObject.activeSelf,
        };

        // Each toggle reads OFF with its state off, and a second click brings both back.
        [Theory]
        [InlineData("ToggleSfx", "SfxButton")]
        [InlineData("ToggleMusic", "MusicButton")]
        [InlineData("ToggleVibrate", "VibrateButton")]
        [InlineData("ToggleHUDVisibility", "HUDVisibilityButton")]
        [InlineData("ToggleTutorial", "TutorialButton")]
        public void ToggleShowsOffThenOnAgainWithItsState(string toggle, string button)
        {
            using var game = Play.OpenSettings(new TestGame());
            // Every setting starts on in a fresh launch, so the first click turns it off and the
            // second turns it back on.
            Assert.True(State(toggle));
            // A 0.05 s wait is enough for both the label and the state to change.
            game.Run("click UIManager." + toggle, "wait 0.05");
            Assert.Contains(button + "StateText: OFF", game.Screen());
            Assert.False(State(toggle));
            game.Run("click UIManager." + toggle, "wait 0.05");
            Assert.Contains(button + "StateText: ON", game.Screen());
            Assert.True(State(toggle));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void SettingsShowAsSavedAfterARestart()
        {
            // All five toggles are clicked off in one batch before the restart.
            var game = Play.OpenSettings(new TestGame());
            game.Run("click UIManager.ToggleSfx", "click UIManager.ToggleMusic", "click UIManager.ToggleVibrate",
                "click UIManager.ToggleHUDVisibility", "click UIManager.ToggleTutorial");
            // Restart relaunches from what the first launch saved, so the OFF labels and states
            // must come from the save.
            using var again = Play.OpenSettings(game.Restart());
            string screen = again.Screen();
            foreach (string b in new[] { "Sfx", "Music", "Vibrate", "HUDVisibility", "Tutorial" })
                Assert.Contains(b + "ButtonStateText: OFF", screen);
            Assert.False(State("ToggleSfx") || State("ToggleMusic") || State("ToggleVibrate") || State("ToggleHUDVisibility") || State("ToggleTutorial"));
            // With HUD and tutorial off, the first child of rows 4 and 5 is shown, the opposite of
            // what State expects while they are on.
            Assert.True(Play.UI.SettingUI.transform.GetChild(4).GetChild(0).gameObject.activeSelf);
            Assert.True(Play.UI.SettingUI.transform.GetChild(5).GetChild(0).gameObject.activeSelf);
            Assert.Empty(EngineHost.Exceptions);
        }
    }
}
