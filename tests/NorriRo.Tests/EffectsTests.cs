/*
 * Checks the visual systems that run beside play: the floor grid recentring under the camera, the
 * grid particles, the launcher siren, floating text, camera shake, enemy explosions, the lottery
 * reveal, the menu hex background with its camera swap, and the parry ring. Tests either move the
 * camera by hand through MoveCamera or step frames with Run and Shell.Frames. They then read
 * positions, particle arrays, Cinemachine noise gains and UI colours. Xs and Zs reduce the grid to
 * its distinct, sorted column and row coordinates, so a shifted grid is judged by its first value
 * and by its spacing.
 */
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace NorriRo.Tests
{
    public class EffectsTests
    {
        /// <summary>
        /// Collapsing every tile's x to distinct sorted values gives one entry per column. The 5 by
        /// 5 floor therefore yields five numbers, -60 to 60 at the start.
        /// </summary>
        static List<float> Xs(GridManager g) => g.gridArray.Cast<GameObject>().Select(p => p.transform.position.x).Distinct().OrderBy(x => x).ToList();
        static List<float> Zs(GridManager g) => g.gridArray.Cast<GameObject>().Select(p => p.transform.position.z).Distinct().OrderBy(z => z).ToList();

        // The main camera sits at the live virtual camera (the menu's here): the tests move both, as a camera move would.
        static void MoveCamera(float dx, float dz)
        {
            Camera.main.transform.position += new Vector3(dx, 0, dz);
            TestGame.Tagged("CinemachinePool").transform.position += new Vector3(dx, 0, dz);
        }

        [Fact]
        public void FloorMovesItsFarColumnAheadWhenTheCameraPasses()
        {
            using var game = new TestGame();
            GridManager grid = TestGame.Find<GridManager>();
            // At the start the columns are 30 apart and centred on 0, and every tile sits at
            // height -12.
            Assert.Equal(new List<float> { -60, -30, 0, 30, 60 }, Xs(grid));
            Assert.All(grid.gridArray.Cast<GameObject>(), p => Assert.Equal(-12, p.transform.position.y));

            // A step of 55 takes the camera's ground point past the +50 edge of the middle band,
            // so the -60 column must jump ahead to 90.
            MoveCamera(55, 0);
            game.Run("wait 0.2");
            Assert.Equal(new List<float> { -30, 0, 30, 60, 90 }, Xs(grid));
            // gridArray stays ordered by position, so the column that moved becomes index 4, the
            // last along x.
            Assert.Equal(90, grid.gridArray[4, 0].transform.position.x);

            for (int i = 0; i < 120; i++) { MoveCamera(-4, 2); game.Shell.Frames(1); }   // a long glide: the floor keeps up
            List<float> xs = Xs(grid), zs = Zs(grid);
            // The 120 steps of (-4, 2) add up to (-480, 240). After them, the spacing must still
            // be 30, and the ground point, 34.9 ahead of the camera in z, must lie at least 10
            // inside the outer columns and rows.
            Vector3 ground = Camera.main.transform.position + new Vector3(0, 0, 34.9f);
            Assert.Equal(new[] { 30f, 30, 30, 30 }, xs.Zip(xs.Skip(1), (a, b) => b - a));
            Assert.Equal(new[] { 30f, 30, 30, 30 }, zs.Zip(zs.Skip(1), (a, b) => b - a));
            Assert.InRange(ground.x, xs[0] + 10, xs[4] - 10);
            Assert.InRange(ground.z, zs[0] + 10, zs[4] - 10);
            Assert.Equal(5, zs.Count);
            Assert.Empty(EngineHost.Exceptions);
        }

        // The middle band spans 1/6 to 5/6 of the grid (±50 here; the camera's ground point starts at z 4.9).
        // A step moves at most one column and one row, and the band then moves with the grid.
        [Theory]
        [InlineData(45, 0, 0, 0)]
        [InlineData(-55, 0, -1, 0)]
        [InlineData(0, 50, 0, 1)]
        [InlineData(0, -50, 0, 0)]
        [InlineData(0, -60, 0, -1)]
        [InlineData(-55, 50, -1, 1)]
        [InlineData(120, 0, 3, 0)]
        [InlineData(-120, 120, -3, 3)]
        [InlineData(120, -120, 3, -3)]
        public void FloorRecentresOnlyOutsideTheMiddleBand(float dx, float dz, int columns, int rows)
        {
            // Worked case for 120, 0: the ground point at x 120 passes the band edge at 50, so the
            // grid recentres on 30 with its edge at 80. That edge is still passed, so it moves to
            // 60 with the edge at 110, then to 90 with the edge at 140, and stops after 3 columns.
            // Along z the start is 4.9, so a move of 50 lands at 54.9, which is past the edge. A
            // move of -50 lands at -45.1, which is inside, and only -60 gives back a row.
            using var game = new TestGame();
            GridManager grid = TestGame.Find<GridManager>();
            MoveCamera(dx, dz);
            game.Run("wait 0.1");
            // The first column is -60 plus 30 for each column moved.
            Assert.Equal(-60 + 30 * columns, Xs(grid).First());
            Assert.Equal(-60 + 30 * rows, Zs(grid).First());
            // Five distinct values on each axis means no column or row was stacked on another
            // during the moves.
            Assert.Equal(5, Xs(grid).Count);
            Assert.Equal(5, Zs(grid).Count);
        }

        [Fact]
        public void AOneTileGridDoesNotMove()
        {
            using var game = new TestGame();
            // The GridManager is added at run time to a new object and given 0.1 s to lay out its
            // tile. After a camera move of 500, 500, its single tile must still be at the origin.
            GridManager one = new GameObject("OneTile").AddComponent<GridManager>();
            game.Run("wait 0.1");
            MoveCamera(500, 500);
            game.Run("wait 0.2");
            Assert.Equal(Vector3.zero, one.gridArray[0, 0].transform.position);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void GridParticlesWalkTheAxesTurnAndDieOutsideTheirBounds()
        {
            using var game = new TestGame();
            NetworkMovement net = TestGame.Find<NetworkMovement>();
            ParticleSystem ps = net.GetComponent<ParticleSystem>();
            ps.Stop();                                             // no more from its emission: these 40 only
            // Emitting by hand gives a known count of 40 particles to trace.
            ps.Emit(40);
            game.Run("wait 0.02");
            var first = new ParticleSystem.Particle[ps.particleCount];
            ps.GetParticles(first);
            Assert.Equal(40, first.Length);
            foreach (var p in first)
            {
                Vector3 v = p.velocity;
                // Each particle starts at a speed from 5 to 25, with 1e-3 allowed for float error,
                // and moves along exactly one axis.
                Assert.True(v.magnitude >= 5 - 1e-3 && v.magnitude <= 25 + 1e-3, "speed " + v.magnitude);
                Assert.Equal(1, (v.x != 0 ? 1 : 0) + (v.y != 0 ? 1 : 0) + (v.z != 0 ? 1 : 0));
            }

            game.Run("wait 0.5");
            var later = new ParticleSystem.Particle[ps.particleCount];
            ps.GetParticles(later);
            Assert.Equal(40, later.Length);
            // Half a second later every speed is unchanged to three places. At least one particle
            // has switched whether it moves on x, so a turn changes the direction and keeps the
            // speed.
            for (int i = 0; i < 40; i++) Assert.Equal(first[i].velocity.magnitude, later[i].velocity.magnitude, 3);
            Assert.Contains(Enumerable.Range(0, 40), i => (first[i].velocity.x == 0) != (later[i].velocity.x == 0));

            game.Run("wait 3");                                    // under the 5 s lifetime
            var last = new ParticleSystem.Particle[ps.particleCount];
            ps.GetParticles(last);
            // Fewer than 40 particles survive while still inside their lifetime. The survivors all
            // lie in a box of net.bounds.size centred on the emitter, so particles are expected to
            // be removed for leaving that box rather than for age.
            Assert.True(last.Length < 40);
            Bounds b = new Bounds(net.transform.position, net.bounds.size);
            Assert.All(last, p => Assert.True(b.Contains(p.position)));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void InARunTheCameraFollowsTheShipTheFloorMovesAndTheGridParticlesWalkTheAxes()
        {
            using var game = new TestGame();
            GridManager grid = TestGame.Find<GridManager>();
            var planes = grid.gridArray.Cast<GameObject>().ToDictionary(p => p, p => p.transform.position);
            // Thirty seconds of full forward must carry the ship more than 100 units from the
            // origin. The main camera must be held exactly 60 up and 30 behind the ship, and at
            // least one floor tile must have moved more than a unit from where it started.
            game.Run("click UIManager.ToggleTutorial", "axis 0 1", "wait 30");
            Vector3 ship = game.Player.transform.position;
            Assert.True(ship.magnitude > 100, "ship at " + ship);
            Assert.True((Camera.main.transform.position - ship - new Vector3(0, 60, -30)).magnitude < 1e-3);
            Assert.Contains(planes, p => (p.Key.transform.position - p.Value).magnitude > 1);

            ParticleSystem ps = TestGame.Find<NetworkMovement>().GetComponent<ParticleSystem>();
            var particles = new ParticleSystem.Particle[ps.particleCount];
            ps.GetParticles(particles);
            Assert.NotEmpty(particles);
            // During a run the grid particles move flat: the y speed is zero and exactly one of x
            // and z is nonzero.
            Assert.All(particles, p => Assert.True(p.velocity.y == 0 && (p.velocity.x == 0) != (p.velocity.z == 0)));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void LauncherSirenPulsesAndFacesTheCamera()
        {
            using var game = Play.NoTutorial();
            game.Run("axis 0 1", "wait 0.1");                       // the launchers are out with the enemies
            SirenEffect siren = TestGame.Find<SirenEffect>();
            Assert.Equal("Launcher", siren.transform.parent.name);
            var scales = new List<float>();
            // Sampling the x scale over 120 frames covers whole pulses. The peak must sit near 3
            // and the trough near 0.
            for (int i = 0; i < 120; i++) { game.Shell.Frames(1); scales.Add(siren.transform.localScale.x); }

            Assert.InRange(scales.Max(), 2.8f, 3.2f);
            Assert.InRange(scales.Min(), -0.2f, 0.2f);
            float step = siren.scale * 0.02f / siren.time;          // one fixed step: it turns back, it does not wrap
            // The change between consecutive frames may be at most two fixed steps, which holds
            // only if the pulse reverses at its ends.
            for (int i = 1; i < scales.Count; i++) Assert.InRange(System.Math.Abs(scales[i] - scales[i - 1]), 0, 2 * step + 1e-4f);
            Vector3 toCamera = (Camera.main.transform.position - siren.transform.position).normalized;
            // A dot product above 0.99 means the siren's up axis points at the camera to within
            // about 8 degrees.
            Assert.True(Vector3.Dot(siren.transform.up, toCamera) > 0.99f);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void FloatingTextRisesAndIsGoneAfterItsDuration()
        {
            using var game = new TestGame();
            // Clicking DisplayFloatingText with the argument Combo creates a FloatingText whose
            // TextMeshPro child reads Combo.
            game.Run("click ScoreManager.DisplayFloatingText Combo");
            FloatingText text = TestGame.Find<FloatingText>();
            Assert.Equal("Combo", text.GetComponentInChildren<TextMeshProUGUI>().text);
            float y = text.transform.position.y;
            game.Run("wait 0.5");
            // Over 0.5 s the text must rise 0.06 a frame for 30 frames, a total of 1.8 units.
            Assert.Equal(y + 0.06f * 30, text.transform.position.y, 3);
            Assert.Contains("Text: Combo", game.Screen());
            game.Run("wait 0.55");
            // By 1.05 s the object must be destroyed. Unity's overloaded equality makes a
            // destroyed object compare equal to null.
            Assert.True(text == null);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void ScreenShakeSetsTheNoiseForItsDurationAndForceStopEndsIt()
        {
            using var game = new TestGame();
            ScreenShake shake = TestGame.Tagged("MainCamera").GetComponent<ScreenShake>();
            CinemachineVirtualCamera vcam = TestGame.Tagged("CamShake").GetComponent<CinemachineVirtualCamera>();
            var noise = vcam.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
            // Projecting the world origin gives 540, 960 after rounding, half of 1080 by 1920.
            Assert.Equal(new Vector3(540, 960, 0), Round(shake.WorldToScreenSpace(Vector3.zero)));

            // StartCoroutine runs the coroutine up to its first yield, so amplitude 2 and
            // frequency 3 are already set before any wait. The amplitude still holds at 0.45 s and
            // is zero by 0.55 s, just past the 0.5 s duration.
            shake.StartCoroutine(shake.ShakeVirtualCam(vcam, 2, 3, 0.5f));
            Assert.Equal((2f, 3f), (noise.m_AmplitudeGain, noise.m_FrequencyGain));
            game.Run("wait 0.45");
            Assert.Equal(2, noise.m_AmplitudeGain);
            game.Run("wait 0.1");
            Assert.Equal(0, noise.m_AmplitudeGain);

            // ForceStop during a 5 s shake must zero the amplitude at once, and the coroutine
            // still running must not restore it before its duration ends.
            shake.StartCoroutine(shake.ShakeVirtualCam(vcam, 5, 5, 5));
            game.Run("wait 0.1", "click ScreenShake.ForceStop");
            Assert.Equal(0, noise.m_AmplitudeGain);
            game.Run("wait 5");
            Assert.Equal(0, noise.m_AmplitudeGain);
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>
        /// Rounds x and y to whole pixels and sets z to 0, so the comparison ignores z.
        /// </summary>
        static Vector3 Round(Vector3 v) => new Vector3((float)System.Math.Round(v.x), (float)System.Math.Round(v.y), 0);

        [Fact]
        public void EnemyExplosionSwitchesOffWhenItsSoundEnds()
        {
            using var game = Play.NoTutorial();
            // Three seconds of forward flight bring enemies into play before one is picked from
            // under EnemyObject.
            game.Run("axis 0 1", "wait 3", "axis 0 0");
            EnemyBase enemy = TestGame.Tagged("EnemyObject").GetComponentsInChildren<EnemyBase>().First(e => e.isEnemy);
            // Damage equal to its health kills the enemy and starts its explosion, which carries
            // an AudioScript.
            enemy.TakeDamage(enemy.health);
            GameObject boom = enemy.explosionParticles.gameObject;
            Assert.NotNull(boom.GetComponent<AudioScript>());
            game.Run("wait 0.5");
            // The explosion stays active while its sound plays and must be switched off by 1.05 s.
            Assert.True(boom.activeSelf);
            Assert.True(boom.GetComponent<AudioSource>().isPlaying);
            game.Run("wait 0.55");
            Assert.False(boom.activeSelf);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void LotteryRollPlaysTheRevealAndPullsItsParticlesBack()
        {
            using var game = new TestGame();
            game.Player.lottoTicket = 1;
            // Giving one ticket, waiting 1.5 s, opening the lotto shop and pressing the ship
            // button starts a roll in the ready state.
            game.Run("wait 1.5", "click UIManager.ToggleLottoShop", "wait 0.5", "click ShopLotteryUIManager.ShipButtonPressed");
            LottoEffect fx = TestGame.Find<LottoEffect>();
            ParticleSystem ps = fx.GetComponentInChildren<ParticleSystem>();
            // The cube is the first child of the effect's second child. Its start position shows
            // when the explosion has moved it.
            Transform cube = fx.transform.GetChild(1).GetChild(0);
            Vector3 start = cube.position;
            Assert.Equal(LottoEffect.State.ready, fx.currentState);

            game.Run("wait 0.4");
            Assert.Equal(LottoEffect.State.explosion, fx.currentState);
            Assert.True(ps.particleCount > 0);
            Assert.NotEqual(start, cube.position);
            game.Run("wait 0.65");
            Assert.Equal(LottoEffect.State.end, fx.currentState);
            var noise = TestGame.Tagged("CamShake").GetComponent<CinemachineVirtualCamera>().GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
            // At the end state the CamShake noise amplitude must be 100.5 and the cube's renderer
            // off. Three seconds later the particle count must be zero.
            Assert.Equal(100.5f, noise.m_AmplitudeGain);
            Assert.False(cube.GetComponent<Renderer>().enabled);
            game.Run("wait 3");
            Assert.Equal(0, ps.particleCount);                     // pulled back to the centre and gone
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void MenuHexBackgroundFadesInAndOutAndTheCamerasSwap()
        {
            using var game = new TestGame();
            UIManager ui = TestGame.Find<UIManager>();
            PlayerBase player = game.Player;
            var cams = TestGame.Tagged("CinemachinePool").GetComponentsInChildren<CinemachineVirtualCamera>(true);
            // On the menu the second virtual camera in the pool is enabled and the first is not;
            // starting a run must swap them.
            Assert.Equal((false, true), (cams[0].enabled, cams[1].enabled));
            game.Run("wait 1.1");
            Assert.False(ui.menuBackgroundUI.activeSelf);

            // Opening settings brings the hex background back in steps. At 0.3 s hex 5 is shown
            // but hex 20 is not yet, and by 1.1 s hex 34 is shown. The player object is hidden
            // meanwhile.
            game.Run("click UIManager.SettingSettingUI", "wait 0.3");
            Transform hexes = ui.menuBackgroundUI.transform;
            Assert.True(ui.menuBackgroundUI.activeSelf);
            Assert.True(hexes.GetChild(5).gameObject.activeSelf);
            Assert.False(hexes.GetChild(20).gameObject.activeSelf);
            Assert.False(player.gameObject.activeSelf);
            game.Run("wait 0.8");
            Assert.True(hexes.GetChild(34).gameObject.activeSelf);

            // Closing settings must restore the player, with control on, within 0.6 s, and the
            // background must be gone 0.5 s after that.
            game.Run("click UIManager.SettingSettingUI", "wait 0.6");
            Assert.True(player.gameObject.activeSelf);
            Assert.True(player.GetComponent<PlayerMovement>().isControlOn);
            game.Run("wait 0.5");
            Assert.False(ui.menuBackgroundUI.activeSelf);

            game.Run("click UIManager.ToggleTutorial", "axis 0 1", "wait 0.5");
            Assert.Equal((true, false), (cams[0].enabled, cams[1].enabled));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void ParryRingFillsPulsesCyanAndTurnsRedWhileABulletPasses()
        {
            using var game = Play.NoTutorial();
            game.Run("axis 0 1", "wait 0.5", "axis 0 0", "wait 0.5");
            PlayerBase p = game.Player;
            // The fifth child of the PlayerParryEnter object holds the gauge fill image as its
            // first child and the ring image as its second.
            Transform gaugeUI = p.GetComponentInChildren<PlayerParryEnter>().transform.GetChild(4);
            Image gauge = gaugeUI.GetChild(0).GetComponent<Image>(), ring = gaugeUI.GetChild(1).GetComponent<Image>();
            Color start = ring.color;
            p.parryPowerGuage = 1;
            game.Run("wait 0.05");
            // A gauge of 1 fills a third of the image, so the image is full at 3.
            Assert.Equal(1f / 3, gauge.fillAmount, 3);

            Vector3 side = p.transform.position + p.transform.right * 5;       // past the ship, inside the ring
            // The bullet runs 40 units parallel to the ship's heading, 5 units to its right.
            Play.Fire(side + p.transform.forward * 20, side - p.transform.forward * 20);
            var colours = new List<Color>();
            for (int i = 0; i < 90; i++) { game.Shell.Frames(1); colours.Add(ring.color); }
            // Over the ninety recorded frames, the ring must turn red after the first frame and be
            // red on at least the last two frames of its red span. It must be back to its start
            // colour by the last frame.
            int red = colours.IndexOf(Color.red);
            Assert.True(red > 0);
            Assert.Equal(start, colours.Last());
            Assert.Equal(Color.red, colours[colours.LastIndexOf(Color.red) - 1]);

            // At a full gauge of 3 the ring must be cyan (red 0, green and blue 1), with an alpha
            // anywhere from 0.4 to 1.
            p.parryPowerGuage = 3;
            game.Run("wait 0.05");
            Assert.Equal(1, gauge.fillAmount);
            Assert.Equal((0f, 1f, 1f), (ring.color.r, ring.color.g, ring.color.b));
            Assert.InRange(ring.color.a, 0.4f, 1f);
            Assert.Empty(EngineHost.Exceptions);
        }
    }
}
