/*
 * Drives the tutorial through the host commands and checks what each lesson does to time,
 * controls, slides and enemy spawning. Each test starts a fresh TestGame, feeds it waits, axis
 * moves, key presses, holds and button clicks, then reads the TutorialManager's flags, its UI
 * objects' active states, Time.timeScale and the rendered screen text. The three helpers bring the
 * game to a given point in the tutorial and return the same game, so they can be chained. Every
 * test ends by checking that the engine recorded no exceptions.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace NorriRo.Tests
{
    public class TutorialTests
    {
        /// <summary>
        /// This is looked up again on every access, so after a Restart it finds the new launch's
        /// manager rather than the old one.
        /// </summary>
        static TutorialManager Tut => TestGame.Find<TutorialManager>();

        /// <summary>Steer (the slides open), read them once the hint has faded in, steer again.</summary>
        static TestGame MovementLesson(TestGame game) =>
            game.Run("wait 2.5", "axis 0 1", "wait 0.3", "axis 0 0", "wait 2", "key Fire1", "axis 0 1", "wait 0.3", "axis 0 0");

        /// <summary>The gauge reaches the low-tier cost: read the slides, then use the ability.</summary>
        static TestGame SwipeLesson(TestGame game)
        {
            // The gauge is set directly instead of being filled by parries. Fire1 moves to the
            // last slide, so the Fire2 that follows uses the ability, and the 3 s wait lets time
            // scale return to 1.
            game.Player.parryPowerGuage = 3;
            return game.Run("wait 0.1", "key Fire1", "key Fire2", "wait 3");
        }

        /// <summary>A bullet reaches the bubble: read the slides, then raise the barrier.</summary>
        static TestGame TapLesson(TestGame game)
        {
            Transform p = game.Player.transform;
            // After 0.5 s the bullet has reached the bubble and time is frozen. Fire1 moves to the
            // last slide, and a 0.1 s hold then release raises the barrier.
            Play.Fire(p.position + p.forward * 14, p.position);      // head-on
            return game.Run("wait 0.5", "key Fire1", "hold Fire1", "wait 0.1", "release Fire1", "wait 0.5");
        }

        [Fact]
        public void MovementLessonOpensItsSlidesAndHoldsEnemiesBack()
        {
            // Disposing resets the engine world, so the next test starts without this launch's
            // objects.
            using var game = new TestGame();
            // Steering after the 2.5 s wait opens the first of two slides.
            game.Run("wait 2.5", "axis 0 1", "wait 0.3");
            Assert.Contains("Slide1: Hold an arrow key", game.Screen());
            Assert.Contains("NumOfSlidesText: (1/2)", game.Screen());
            // Movement stays locked while the slides are open.
            Assert.False(game.Player.GetComponent<PlayerMovement>().isControlOn);
            game.Run("axis 0 0", "key Fire1", "wait 3");
            // Reading to the last slide is not enough: without a second steer no enemies appear,
            // even after 3 s.
            Assert.False(Play.Alive().Any());
            Assert.False(Tut.movementTutorialFinished);

            game.Run("axis 0 1", "wait 0.3");
            Assert.True(Tut.movementTutorialFinished);
            Assert.False(Tut.TutorialUI.activeSelf);
            Assert.False(Tut.leftSideUI.activeSelf);
            // Enemies appear within 2.5 s of the lesson ending.
            game.Run("wait 2.5");
            Assert.True(Play.Alive().Any());
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void SwipeLessonFreezesTimeUntilAnAbilityIsUsed()
        {
            using var game = MovementLesson(new TestGame());
            // With the movement lesson finished, raising the gauge to 3 opens the swipe lesson on
            // the next frame.
            game.Player.parryPowerGuage = 3;
            game.Run("wait 0.1");
            Assert.Equal(0, Time.timeScale);
            Assert.Contains("Slide1: Parry power fills your special.", game.Screen());
            Assert.True(Tut.rightSide2UI.activeSelf);

            game.Run("key Fire2", "wait 0.5");                      // not before the slides are read
            Assert.Equal(0, Time.timeScale);
            // The unchanged gauge shows that the early Fire2 was ignored.
            Assert.True(game.Player.parryPowerGuage >= 3);
            // Fire1 moves to the last slide, so this Fire2 uses the ability and spends the gauge
            // down to below 1.
            game.Run("key Fire1", "key Fire2");
            Assert.True(Tut.swipeTutorialFinished);
            Assert.True(game.Player.parryPowerGuage < 1);
            Assert.False(Tut.TutorialUI.activeSelf);
            Assert.False(Tut.rightSide2UI.activeSelf);
            game.Run("wait 3");
            Assert.Equal(1, Time.timeScale);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void ParryLessonPausesAtTheBubbleUntilTheBarrierIsRaised()
        {
            using var game = MovementLesson(new TestGame());
            Transform p = game.Player.transform;
            Play.Fire(p.position + p.forward * 14, p.position);      // head-on
            game.Run("wait 0.5");
            Assert.Equal(0, Time.timeScale);
            Assert.Contains("Slide1: Bullets inside the bubble can be parried.", game.Screen());
            Assert.Null(game.Player.GetComponentInChildren<TutorialBubble>());
            Assert.True(Tut.rightSide1UI.activeSelf);

            // Reaching the second slide does not unfreeze time; only raising the barrier does.
            game.Run("key Fire1", "wait 0.5");
            Assert.Contains("NumOfSlidesText: (2/2)", game.Screen());
            Assert.Equal(0, Time.timeScale);
            game.Run("hold Fire1", "wait 0.1", "release Fire1");
            Assert.True(Tut.tapTutorialFinished);
            Assert.Equal(1, Time.timeScale);
            Assert.False(Tut.rightSide1UI.activeSelf);
            Assert.False(Tut.TutorialUI.activeSelf);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void SlidesStepWithFire1OrTheButtonAndStopAtTheLast()
        {
            using var game = new TestGame();
            game.Run("wait 2.5", "axis 0 1", "wait 0.3", "axis 0 0");
            // After steering, the slide button is visible, and clicking it advances the slides
            // just as Fire1 does.
            Assert.True(Tut.tutButton.activeSelf);
            game.Run("click TutorialManager.UpdateSlide");
            Assert.Contains("Slide2: Steer again to begin!", game.Screen());
            Assert.DoesNotContain("Slide1", game.Screen());
            Assert.Contains("NumOfSlidesText: (2/2)", game.Screen());
            // On the last slide the button hides and the end flag is set, so the two further Fire1
            // presses leave the counter at (2/2).
            Assert.False(Tut.tutButton.activeSelf);
            Assert.True(Tut.reachedTheEndOfSlides);
            game.Run("key Fire1", "key Fire1");
            Assert.Contains("NumOfSlidesText: (2/2)", game.Screen());
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void FinishingAllLessonsTurnsTheTutorialOffAfterARestartToo()
        {
            // Finishing all three lessons switches the tutorial off and disables the manager.
            var game = TapLesson(SwipeLesson(MovementLesson(new TestGame())));
            Assert.True(Tut.movementTutorialFinished && Tut.swipeTutorialFinished && Tut.tapTutorialFinished);
            Assert.False(ImmortalGameManager.GM.TutorialOn);
            Assert.False(Tut.enabled);
            Assert.Empty(EngineHost.Exceptions);

            // Restart keeps the save folder, so the OFF state read here has come through the save
            // file.
            using var again = Play.OpenSettings(game.Restart());
            Assert.False(ImmortalGameManager.GM.TutorialOn);
            Assert.Contains("TutorialButtonStateText: OFF", again.Screen());
            // Closes the settings, steers and waits, so any hint or spawn delay would show by now.
            again.Run("click UIManager.SettingSettingUI", "wait 1", "axis 0 1", "wait 2.5");
            Assert.False(Tut.leftSideUI.activeSelf);                // the movement hint is not shown again
            Assert.False(Tut.TutorialUI.activeSelf);
            Assert.True(Play.Alive().Any());
            Assert.Empty(EngineHost.Exceptions);
        }

        // The hand hint's steps on the left half: fade in (after 2 s, 2.5 s), hand fades in (1.25 s),
        // press turns the screen green (0.5 s), the impact ring grows (1 s), the hand spirals out
        // (3.6 s), then all starts again from a red screen and a hidden hand.
        [Fact]
        public void HandHintStepsThroughItsStatesAndStartsAgain()
        {
            using var game = new TestGame();
            // On the left-side UI, the first child is the screen tint and the second is the hand.
            Image screen = Tut.leftSideUI.transform.GetChild(0).GetComponent<Image>();
            Image hand = Tut.leftSideUI.transform.GetChild(1).GetComponent<Image>();
            Transform impact = Tut.leftImpact.transform;
            Vector3 start = hand.transform.position;

            game.Run("wait 3");
            // At 3 s the screen is 1 s into its 2.5 s fade, so it is still red, with an alpha
            // above zero but no more than 7/255.
            Assert.InRange(screen.color.a, 0.001f, 7 / 255f);
            Assert.Equal((1f, 0f), (screen.color.r, screen.color.g));
            game.Run("wait 2.2");                                   // 5.2 s: hand fading in
            Assert.InRange(hand.color.a, 0.1f, 0.9f);
            Assert.Equal(0, screen.color.g);
            // The press comes at 2 + 2.5 + 1.25 + 0.5 = 6.25 s, so at 6.4 s the screen is green
            // and the ring is only 0.15 s into its 1 s growth.
            game.Run("wait 1.2");                                   // 6.4 s: pressed, ring growing
            Assert.Equal((0f, 1f), (screen.color.r, screen.color.g));
            Assert.InRange(impact.localScale.x, 0.05f, 0.95f);
            game.Run("wait 1.6");                                   // 8 s: spiralling
            // At 8 s the ring (6.25 to 7.25 s) is over and its scale is back to zero, while the
            // hand is spiralling between 7.25 and 10.85 s.
            Assert.Equal(Vector3.zero, impact.localScale);
            Assert.True((hand.transform.position - start).magnitude > 5);
            game.Run("wait 3.3");                                   // 11.3 s: started again
            Assert.Equal((1f, 0f), (screen.color.r, screen.color.g));
            Assert.InRange(hand.color.a, 0f, 0.6f);
            // At 11.3 s the cycle has started again, so the hand is back at its starting position.
            Assert.True((hand.transform.position - start).magnitude < 0.01f);
            Assert.Empty(EngineHost.Exceptions);
        }
    }
}
