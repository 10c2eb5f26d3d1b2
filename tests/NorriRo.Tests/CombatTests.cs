/*
 * Checks the ship's combat rules in a started run. Play.Start begins the run and Play.Enemy places
 * an enemy of a named kind at a position. The tests then feed held keys, clicks and waits in game
 * seconds before reading health, score, time scale, active pool objects and the Screen text dump.
 * Shoot sends an enemy bullet from a chosen shooter at the ship. Several expected values rest on
 * the ship starting with 3 health and a score of zero, and every test requires
 * EngineHost.Exceptions to be empty.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace NorriRo.Tests
{
    public class CombatTests
    {
        [Fact]
        public void FireOneHoldsTheShrinkingBarrierAndItCoolsDownWhenSpent()
        {
            using TestGame game = Play.Start();
            GameObject barrier = game.Player.parryBarrier;
            // Fire1 is held for 2.6 s in all.
            game.Run("hold Fire1", "wait 0.1", "wait 2.5");
            Assert.True(barrier.activeSelf);
            Assert.InRange(barrier.transform.localScale.x, 2f, 3f);      // 5 at full, half the 5 s spent
            // Releasing Fire1 hides the barrier but leaves its timer partly spent.
            game.Run("release Fire1", "wait 0.1");
            Assert.False(barrier.activeSelf);

            game.Run("click PlayerBase.ActivateParryBarrier", "wait 5");   // the rest of the timer runs out
            Assert.False(barrier.activeSelf);
            game.Run("click PlayerBase.ActivateParryBarrier", "wait 0.1");
            Assert.False(barrier.activeSelf);                           // on cooldown until refilled
            // 2.5 s later the barrier has refilled and opens again, and DeactivateParryBarrier
            // closes it at once.
            game.Run("wait 2.5", "click PlayerBase.ActivateParryBarrier", "wait 0.1");
            Assert.True(barrier.activeSelf);
            game.Run("click PlayerBase.DeactivateParryBarrier");
            Assert.False(barrier.activeSelf);
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>
        /// The bullet starts 2 units from the shooter toward the ship's current position, flies at
        /// that spot and is credited to the shooter.
        /// </summary>
        static EnemyBullet Shoot(TestGame game, EnemyBase shooter) =>
            Play.Fire(shooter.transform.position + (game.Player.transform.position - shooter.transform.position).normalized * 2f, game.Player.transform.position, shooter);

        [Fact]
        public void AnEnemyBulletDamagesTheShip()
        {
            using TestGame game = Play.Start();
            // The Staller is 25 units ahead, so the bullet has not hit by 0.5 s and has hit by 1.2
            // s, taking one heart.
            EnemyBase shooter = Play.Enemy(game, Play.Staller, new Vector3(0, 0, 25));
            EnemyBullet b = Shoot(game, shooter);
            game.Run("wait 0.5");
            Assert.Equal(3, game.Player.health);
            game.Run("wait 0.7");
            Assert.Equal(2, game.Player.health);
            Assert.Equal(2, Play.Hearts());
            Assert.False(b.gameObject.activeSelf);                      // spent, back in the pool
            Assert.True(shooter.gameObject.activeSelf);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void AParriedBulletSlowsTimeAndSendsTheShipRammingItsShooter()
        {
            using TestGame game = Play.Start();
            PlayerBase p = game.Player;
            EnemyBase shooter = Play.Enemy(game, Play.Staller, new Vector3(0, 0, 25));
            EnemyBullet b = Shoot(game, shooter);
            // Fire1 is held from 0.5 s, then the loop steps about one 60 Hz frame at a time, for
            // up to 60 frames, until the first parry lands.
            game.Run("wait 0.5", "hold Fire1");
            for (int i = 0; i < 60 && p.parryCount == 0; i++) game.Run("wait 0.0167");
            Assert.Equal(1, p.parryCount);
            Assert.False(b.gameObject.activeSelf);
            // A parry drops the time scale below 0.1 and takes steering away.
            Assert.True(Time.timeScale < 0.1f);
            Assert.False(p.GetComponent<PlayerMovement>().isControlOn);
            game.Run("release Fire1", "wait 1.5");
            Assert.False(shooter.gameObject.activeSelf);                // rammed
            Assert.Equal(3, p.health);
            // The ram costs no health, scores the Staller's 3 points and restores normal time and
            // steering.
            Assert.Equal(3, p.score);
            Assert.Equal(1f, Time.timeScale);
            Assert.True(p.GetComponent<PlayerMovement>().isControlOn);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TheRamDamagesEnemiesOnItsWayAndStopsAtItsTarget()
        {
            using TestGame game = Play.Start();
            EnemyBase onTheWay = Play.Enemy(game, Play.Staller, new Vector3(0, 0, 10));
            EnemyBase target = Play.Enemy(game, Play.Staller, new Vector3(0, 0, 25));
            game.Run("wait 0.05");
            // ClapBack is called directly on the target 25 units ahead, with another Staller 10
            // units ahead in the ram's path.
            game.Player.GetComponent<PlayerMovement>().ClapBack(target.gameObject);
            game.Run("wait 0.6");
            Assert.False(onTheWay.gameObject.activeSelf);
            Assert.False(target.gameObject.activeSelf);
            Assert.Contains("ScoreText: 9\n", game.Screen());               // 3, then 3 x combo 2
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void ARamThatReachesNoEnemyGivesControlBackAfterASecond()
        {
            using TestGame game = Play.Start();
            EnemyBase far = Play.Enemy(game, Play.Staller, new Vector3(0, 0, 55));
            PlayerMovement pm = game.Player.GetComponent<PlayerMovement>();
            game.Run("wait 0.05");
            // At 0.5 s the ship is still ramming and immune. By 1.2 s steering is back, immunity
            // is gone, and the far enemy and the score are untouched.
            pm.ClapBack(far.gameObject);
            game.Run("wait 0.5");
            Assert.False(pm.isControlOn);
            Assert.True(game.Player.hasImmunity);
            game.Run("wait 0.7");
            Assert.True(pm.isControlOn);
            Assert.False(game.Player.hasImmunity);
            Assert.True(far.gameObject.activeSelf);
            Assert.Equal(0, game.Player.score);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TheAutoRamWithNoEnemyInRangeRamsNothing()
        {
            using TestGame game = Play.Start();
            EnemyBase far = Play.Enemy(game, Play.Staller, new Vector3(0, 0, 55));   // outside its 40 reach
            // A gauge of 3 pays for the low tier's ability.
            game.Player.parryPowerGuage = 3;
            game.Run("key Fire2", "wait 0.3");
            // With no target in reach, the ability is active but leaves the ship alone: steering
            // stays on, there is no immunity and time runs normally.
            Assert.True(game.Player.currentAbility.thisAbilityIsActive);
            Assert.True(game.Player.GetComponent<PlayerMovement>().isControlOn);
            Assert.False(game.Player.hasImmunity);
            Assert.Equal(1f, Time.timeScale);
            Assert.True(far.gameObject.activeSelf);
            game.Run("wait 2.5");                                       // the low tier's 3 s
            Assert.True(game.Player.currentAbility.thisAbilityIsActive);
            game.Run("wait 0.3");
            // The ability ends between 2.8 and 3.1 s after firing.
            Assert.False(game.Player.currentAbility.thisAbilityIsActive);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void BumpingAnEnemyHurtsBothSides()
        {
            using TestGame game = Play.Start();
            // An enemy 3 units ahead touches the ship within 0.1 s. It dies, the ship loses one
            // heart and the bump scores nothing.
            EnemyBase e = Play.Enemy(game, Play.Staller, new Vector3(0, 0, 3));
            game.Run("wait 0.1");
            Assert.False(e.gameObject.activeSelf);
            Assert.Equal(2, game.Player.health);
            Assert.Equal(0, game.Player.score);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Theory]
        [InlineData("", 1, 2)]
        [InlineData("immunity", 1, 3)]
        [InlineData("ability", 1, 3)]
        [InlineData("", 5, -1)]
        public void DamageIsTakenOnlyWithoutImmunityAndDeathEndsTheShip(string shield, float damage, float health)
        {
            using TestGame game = Play.Start();
            PlayerBase p = game.Player;
            // The shield name sets exactly one of the two immunity flags, or neither for "".
            p.hasImmunity = shield == "immunity";
            p.hasAbilityImmunity = shield == "ability";
            p.TakeDamage(damage);
            Assert.Equal(health, p.health);
            Assert.Equal(health < 0, p.isDead);
            Assert.Equal(health >= 0, p.gameObject.activeSelf);
            Assert.Equal(System.Math.Max(0, (int)health), Play.Hearts());
            Assert.Equal(shield == "", p.gradientEdge.activeSelf);        // the damage flash ...
            game.Run("wait 0.2");
            Assert.False(p.gradientEdge.activeSelf);                    // ... lasts 0.1 s, also on death
            if (health < 0)
            {
                p.TakeDamage(1);                                        // dead: ignored
                Assert.Equal(-1, p.health);
                Assert.True(p.explosionParticles.gameObject.activeSelf);
            }
            Assert.Empty(EngineHost.Exceptions);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AKilledEnemyDropsOrbsUnlessTheShipIsDeadAndIsReplaced(bool shipDead)
        {
            using TestGame game = Play.Start();
            // A kill leaves the enemy dead and hidden, queues one more enemy to respawn and counts
            // a kill in MissionManager. One or two orbs of each kind drop only while the ship
            // lives, and three damage takes all of the ship's starting health.
            EnemyBase e = Play.Enemy(game, Play.Staller, new Vector3(0, 0, 30));
            // Counted before the kill, so the check sees exactly one more queued enemy.
            int queued = Play.Enemies().Count(x => x.scheduledToRespawn);
            game.Run("wait 0.05");
            if (shipDead) game.Player.TakeDamage(3);
            e.TakeDamage(1);
            Assert.False(e.gameObject.activeSelf);
            Assert.True(e.isDead);
            Assert.Equal(queued + 1, Play.Enemies().Count(x => x.scheduledToRespawn));
            Assert.Equal(1, TestGame.Find<MissionManager>().staticKillCount);
            Assert.InRange(Play.Active("ParryOrbPool"), shipDead ? 0 : 1, shipDead ? 0 : 2);   // 1 to 2 orbs
            Assert.InRange(Play.Active("ExpOrbPool"), shipDead ? 0 : 1, shipDead ? 0 : 2);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void OverlappingEnemiesDamageEachOther()
        {
            using TestGame game = Play.Start();
            // Two Stallers one unit apart overlap and are both gone within 0.1 s.
            EnemyBase a = Play.Enemy(game, Play.Staller, new Vector3(0, 0, 30));
            EnemyBase b = Play.Enemy(game, Play.Staller, new Vector3(1, 0, 30));
            game.Run("wait 0.1");
            Assert.False(a.gameObject.activeSelf);
            Assert.False(b.gameObject.activeSelf);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void APlayerBulletKillsAnEnemyForTenPoints()
        {
            using TestGame game = Play.Start();
            EnemyBase e = Play.Enemy(game, Play.Staller, new Vector3(0, 0, 30));
            // The pooled bullet from Play.Free is switched on before ActivateBullet launches it
            // forward from 2 units ahead of the ship.
            PlayerBullet b = Play.Free("PlayerBulletPool").GetComponent<PlayerBullet>();
            b.gameObject.SetActive(true);
            b.ActivateBullet(game.Player.transform.position + new Vector3(0, 0, 2), Vector3.forward, 1, 40, 2);
            game.Run("wait 1");
            Assert.False(e.gameObject.activeSelf);
            Assert.False(b.gameObject.activeSelf);
            // One bullet kill shows 10 on the score line.
            Assert.Contains("ScoreText: 10\n", game.Screen());
            Assert.Empty(EngineHost.Exceptions);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AnOwnBulletCaughtInTheBarrierOrParriedBecomesASeekerMissile(bool parried)
        {
            using TestGame game = Play.Start();
            // The enemy sits to the side at (20, 0, 20), off the bullet's forward path, so only a
            // seeking missile can reach it.
            EnemyBase e = Play.Enemy(game, Play.Staller, new Vector3(20, 0, 20));
            // Without a parry, Fire1 is held first so the barrier is up when the bullet is
            // launched beside the ship.
            if (!parried) game.Run("hold Fire1", "wait 0.05");
            PlayerBullet b = Play.Free("PlayerBulletPool").GetComponent<PlayerBullet>();
            b.gameObject.SetActive(true);
            b.ActivateBullet(game.Player.transform.position + new Vector3(0, 0, 2), Vector3.forward, 1, 1, 2);
            if (parried) b.Parried();
            game.Run("wait 0.2");
            // Within 0.2 s the bullet and its autoChainCollider are off, and exactly one missile
            // is active in MisslePool.
            Assert.False(b.gameObject.activeSelf);
            Assert.False(b.autoChainCollider.gameObject.activeSelf);
            Assert.Equal(1, Play.Active("MisslePool"));
            // The missile gets 2 s to reach the enemy. Releasing Fire1 has no barrier to close in
            // the parried case.
            game.Run("release Fire1", "wait 2");
            Assert.False(e.gameObject.activeSelf);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TheParryRingStopsPulsingWhenTheFullGaugeIsSpent()
        {
            using TestGame game = Play.Start();
            // The ring Image is found by position (the second child of the fifth child under
            // PlayerParryEnter), so reordering that hierarchy breaks this lookup.
            var ring = game.Player.GetComponentInChildren<PlayerParryEnter>().transform.GetChild(4).GetChild(1).GetComponent<UnityEngine.UI.Image>();
            Color start = ring.color;
            // A gauge of 3 fills the low tier and starts the ring's pulse.
            game.Player.parryPowerGuage = 3;
            game.Run("wait 0.05");
            Assert.NotEqual(start, ring.color);                         // pulsing cyan
            game.Run("key Fire2", "wait 0.05");
            // Firing spends the whole gauge, and the ring returns to its starting colour.
            Assert.Equal(0, game.Player.parryPowerGuage, 0.1f);
            Assert.Equal(start, ring.color);
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>
        /// Each kind is rammed from 12 units away. The score line and the player's score show its
        /// points, with SpiralEnemy giving 0, and the ram costs no hearts.
        /// </summary>
        [Theory]
        [InlineData(Play.Staller, 3)]
        [InlineData("SeekerEnemy(Clone)", 5)]
        [InlineData("ClapBacker(Clone)", 5)]
        [InlineData("LaserEye(Clone)", 15)]
        [InlineData("SpiralEnemy(Clone)", 0)]
        public void ARamScoresByTheKindOfEnemyAndTheHudShowsIt(string kind, int points)
        {
            using TestGame game = Play.Start();
            EnemyBase e = Play.Enemy(game, kind, new Vector3(0, 0, 12));
            game.Run("wait 0.05");
            game.Player.GetComponent<PlayerMovement>().ClapBack(e.gameObject);
            game.Run("wait 0.5");
            Assert.False(e.gameObject.activeSelf);
            Assert.Contains("ScoreText: " + points + "\n", game.Screen());
            Assert.Equal(points, game.Player.score);
            Assert.Equal(3, Play.Hearts());
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>
        /// IncrementMultiplier is called once per ram, and the HUD shows that count. A hit worth 10
        /// scores 20 after one call and 30 after four, because the multiplier is capped at 3.
        /// </summary>
        [Theory]
        [InlineData(1, 20)]
        [InlineData(4, 30)]                                              // capped at x3
        public void TheComboMultipliesHitsUpToThreeAndLapsesAfterFiveSeconds(int rams, int points)
        {
            using TestGame game = Play.Start();
            ScoreManager sm = TestGame.Find<ScoreManager>();
            for (int i = 0; i < rams; i++) sm.IncrementMultiplier();
            Assert.Contains("Text: Combo \\nx" + rams + "\n", game.Screen());
            sm.IncrementScore(10, Vector3.zero, true);
            Assert.Equal(points, game.Player.score);
            // At 4.9 s the combo still multiplies the hit. By 5.1 s it has lapsed, and the hit
            // scores a plain 10.
            game.Run("wait 4.9");
            sm.IncrementScore(10, Vector3.zero, true);
            Assert.Equal(2 * points, game.Player.score);                 // still in the combo
            game.Run("wait 0.2");
            sm.IncrementScore(10, Vector3.zero, true);
            Assert.Equal(2 * points + 10, game.Player.score);
            Assert.Empty(EngineHost.Exceptions);
        }
    }
}
