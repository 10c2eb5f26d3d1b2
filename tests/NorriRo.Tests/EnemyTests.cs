/*
 * Exercises enemy spawning, tier progression and the behaviour of each enemy kind. Each test
 * builds a run through Play.Run with a spawn cap, forces spawns, scores, positions or player
 * health, then steps time. Spawn narrows tier 0 to one pool and calls SpawnEnemy, so a test gets
 * exactly one enemy of the kind it wants. Queued counts enemies waiting to respawn, including
 * inactive ones, and WaitFor steps about a frame at a time until a condition holds. Most tests
 * pass a cap of 0 and add enemies themselves, and every test ends by asserting that EngineHost
 * logged no exceptions.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace NorriRo.Tests
{
    /// <summary>Enemies, spawning and tiers (EN1..EN11, EnemyShooting).</summary>
    public class EnemyTests
    {
        static TestGame Run(int cap = 6) => Play.Run(cap);

        static EnemySpawnManager Spawner => TestGame.Find<EnemySpawnManager>();

        /// <summary>
        /// First throws when no pool object has that name, which fails the test.
        /// </summary>
        static GameObject Pool(string name) => Spawner.allEnemyPool.First(p => p.name == name);

        /// <summary>Queues one enemy of that pool through SpawnEnemy and waits for it to appear.</summary>
        static EnemyBase Spawn(TestGame game, string pool)
        {
            // Replacing tier 0 with a one-pool list means SpawnEnemy(0) can only pick from that
            // pool. Single then fails unless exactly one of that pool's enemies is alive 0.1 s
            // later.
            Spawner.TeirSpawns[0] = new EnemySpawnManager.ListOfSpawnableEnemies { enemies = new List<GameObject> { Pool(pool) } };
            Spawner.SpawnEnemy(0);
            game.Run("wait 0.1");
            return Play.Alive(Pool(pool)).Single();
        }

        /// <summary>Steps frames until the condition holds, at most the given seconds.</summary>
        static void WaitFor(TestGame game, System.Func<bool> done, float seconds = 5)
        {
            // The default 5 s allows up to 300 steps of 0.0167 s. The final assert turns a timeout
            // into a failure.
            for (int f = 0; f < seconds * 60 && !done(); f++) game.Run("wait 0.0167");
            Assert.True(done());
        }

        /// <summary>
        /// Inactive children are included because queued enemies stay switched off until they
        /// appear.
        /// </summary>
        static int Queued() => Spawner.GetComponentsInChildren<EnemyBase>(true).Count(e => e.scheduledToRespawn);

        static float Angle(Vector3 a, Vector3 b) =>
            Mathf.Acos(Mathf.Clamp(Vector3.Dot(a.normalized, b.normalized), -1, 1)) * Mathf.Rad2Deg;

        static float Dist(Component a, Component b) => (a.transform.position - b.transform.position).magnitude;

        [Fact]
        public void EN1_TheCapComesInOneAtATimeAndAKillIsReplaced()
        {
            using TestGame game = Run();
            // With a cap of 6, one enemy is out at the start and the other five are queued.
            Assert.Single(Play.Alive());
            Assert.Equal(5, Queued());
            game.Run("wait 11");
            Assert.Equal(6, Play.Alive().Count + Queued());                       // rams and kills are replaced

            EnemyBase victim = Play.Alive()[0];
            List<EnemyBase> before = Play.Alive();
            // The kill switches the enemy off at once while a replacement is queued, so alive plus
            // queued stays at 6. After 2.1 s a new enemy with health 1 has appeared.
            victim.TakeDamage(victim.health);
            Assert.False(victim.gameObject.activeSelf);
            Assert.Equal(6, Play.Alive().Count + Queued());
            game.Run("wait 2.1");
            EnemyBase fresh = Play.Alive().First(e => !before.Contains(e));      // the replacement
            Assert.Equal(1, fresh.health);
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>
        /// Tier 0 draws from its own list, while tier 7 lies past TeirSpawns and falls back to
        /// allEnemyPool. Twelve calls must queue twelve inactive enemies, each from an allowed
        /// pool.
        /// </summary>
        [Theory]
        [InlineData(0)]
        [InlineData(7)]                                                      // past the tier lists: any pool
        public void EN1_SpawnChoiceFollowsTheTierList(int tier)
        {
            using TestGame game = Run(0);
            EnemySpawnManager s = Spawner;
            List<GameObject> allowed = tier < s.TeirSpawns.Count ? s.TeirSpawns[tier].enemies : s.allEnemyPool;
            for (int i = 0; i < 12; i++) s.SpawnEnemy(tier);
            List<EnemyBase> queued = s.GetComponentsInChildren<EnemyBase>(true).Where(e => e.scheduledToRespawn).ToList();
            Assert.Equal(12, queued.Count);                                  // never the same instance twice
            Assert.All(queued, e => Assert.Contains(e.transform.parent.gameObject, allowed));
            Assert.All(queued, e => Assert.False(e.gameObject.activeSelf));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void EN1_SpawnPastAnEmptyPoolQueuesNothingMore()
        {
            using TestGame game = Run(0);
            Spawner.TeirSpawns[0] = new EnemySpawnManager.ListOfSpawnableEnemies { enemies = new List<GameObject> { Pool("Stallers") } };
            // Eleven calls are made against a pool of 10. The 5000 ms Wait turns a call that never
            // returns into a failure, and only 10 enemies may end up queued.
            Assert.True(System.Threading.Tasks.Task.Run(() => { for (int i = 0; i < 11; i++) Spawner.SpawnEnemy(0); }).Wait(5000));
            Assert.Equal(10, Queued());                                      // the pool holds 10
            game.Run("wait 1");
            // After a second one queued Staller has come out, leaving 9.
            Assert.Equal(9, Queued());                                       // and they come out as usual
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>
        /// Score 149 stays under the first cap of 150 at tier 0. Score 150 reaches tier 1, whose
        /// cap is 400, and 2000 climbs to tier 5 with a cap of 2500.
        /// </summary>
        [Theory]
        [InlineData(149, 0, 150)]
        [InlineData(150, 1, 400)]
        [InlineData(2000, 5, 2500)]                                          // caps 150..1500, then +500
        public void EN2_TierRisesWithScoreOneStepATick(int score, int tier, int nextCap)
        {
            using TestGame game = Run(0);
            game.GameManager.GetComponent<ScoreManager>().IncrementScore(score, false);
            game.Run("wait 0.2");
            // After 0.2 s the tier has risen at most one step, hence Min(tier, 1). The full climb
            // is checked after another 2 s.
            Assert.Equal(System.Math.Min(tier, 1), game.GameManager.teirLvl);
            game.Run("wait 2");
            Assert.Equal(tier, game.GameManager.teirLvl);
            Assert.Equal(nextCap, game.GameManager.currentMaxTeirCap);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void EN2_TierUpShowsTheLabelAndHarderSpawns()
        {
            using TestGame game = Run(0);
            game.Run("wait 2.5");
            Assert.DoesNotContain("Tier LV", game.Screen());
            game.GameManager.GetComponent<ScoreManager>().IncrementScore(150, false);
            game.Run("wait 0.2");
            // teirLvl 1 shows as Tier LV: 2, so the label counts from 1. It must be gone 2.5 s
            // later.
            Assert.Contains("TeirLevelUI: Tier LV: 2", game.Screen());
            game.Run("wait 2.5");
            Assert.DoesNotContain("Tier LV", game.Screen());

            // A Seeker respawn at tier 1 must queue an enemy from the tier 1 list.
            game.GameManager.RespawnEnemy(EnemyType.Seeker);
            EnemyBase e = Spawner.GetComponentsInChildren<EnemyBase>(true).Single(x => x.scheduledToRespawn);
            Assert.Contains(e.transform.parent.gameObject, Spawner.TeirSpawns[1].enemies);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Theory]
        [InlineData(EnemyRepositionStatus.Front)]
        [InlineData(EnemyRepositionStatus.Behind)]
        [InlineData(EnemyRepositionStatus.Around)]
        public void EN3_RepositionPlacesAroundThePlayerAndFadesIn(EnemyRepositionStatus status)
        {
            using TestGame game = Run(0);
            EnemyBase e = Spawn(game, "Stallers");
            // Waiting 2 s lets the spawn delay run out before the reposition.
            game.Run("wait 2");
            Assert.True(e.GetDelayCount() <= 0);
            Transform p = game.Player.transform;
            e.repositionStatus = status;
            e.RepositionEnemy();
            Vector3 off = e.transform.position - p.position;
            float angle = Angle(p.forward, off);
            // Front means 40 units away within 30 degrees of the heading, and Behind means 40
            // units away at 150 degrees or more. Around means 30 to 40 units away at the player's
            // height. The extra 0.1 covers rounding.
            if (status == EnemyRepositionStatus.Front) { Assert.Equal(40, off.magnitude, 2); Assert.True(angle <= 30.1f); }
            if (status == EnemyRepositionStatus.Behind) { Assert.Equal(40, off.magnitude, 2); Assert.True(angle >= 149.9f); }
            if (status == EnemyRepositionStatus.Around) { Assert.InRange(off.magnitude, 29.9f, 40.1f); Assert.Equal(0, off.y, 3); }
            // Repositioning restarts the delay at 1.5 s.
            Assert.Equal(1.5f, e.GetDelayCount());

            Renderer r = e.transform.GetChild(0).GetComponent<Renderer>();
            game.Run("wait 0.5");
            Assert.InRange(r.material.GetFloat("_BlendValue"), 2.5f, 3.5f);  // 1.5 s * 3 falling to 0
            // Traced: the blend starts at 1.5 × 3 = 4.5 and loses 3 a second, so it is 3 at 0.5 s
            // and 0 once the 1.5 s have passed, as at 1.7 s.
            game.Run("wait 1.2");
            Assert.Equal(0, r.material.GetFloat("_BlendValue"));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void EN4_ChaserFliesAtThePlayerAndRamsIt()
        {
            using TestGame game = Run(0);
            EnemyBase e = Spawn(game, "Chasers");
            float start = Dist(e, game.Player);
            game.Run("wait 2");                                              // 1.5 s fade-in, then it flies
            // After the fade-in the chaser must have closed at least 5 units. Three seconds later
            // the ram leaves the player at health 2.
            Assert.True(Dist(e, game.Player) < start - 5);
            game.Run("wait 3");
            Assert.Equal(2, game.Player.health);
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>
        /// Each row gives a pool and the wait, in seconds, after which an enemy left far behind
        /// must be brought back.
        /// </summary>
        [Theory]
        [InlineData("Stallers", 0)]                                          // EN5: at once, every frame
        [InlineData("Chasers", 5)]                                           // after repositionCD out of the radius
        [InlineData("SpiralAttackers", 6)]
        public void EnemyLeftBehindIsBroughtBack(string pool, float cd)
        {
            using TestGame game = Run(0);
            EnemyBase e = Spawn(game, pool);
            game.Run("wait 2");
            if (pool == "Stallers")
            {
                Vector3 at = e.transform.position;
                game.Run("wait 1");
                Assert.Equal(at, e.transform.position);                      // it never moves by itself
            }
            // Moving the player 200 units along z leaves the enemy far out of range.
            game.Player.transform.position += new Vector3(0, 0, 200);      // flown far away
            if (cd > 0)
            {
                // At 0.3 s before cd the enemy must still be more than 60 away. At 0.3 s after cd
                // it must be back within 29 to 41 units of the player and in a fresh delay.
                game.Run("wait " + (cd - 0.3f));
                Assert.True(Dist(e, game.Player) > 60);
            }
            game.Run("wait 0.6");
            Assert.InRange(Dist(e, game.Player), 29, 41);
            Assert.True(e.GetDelayCount() > 0);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void EN6_ClapBackerSpinsARingThenDashesIntoThePlayer()
        {
            using TestGame game = Run(0);
            EnemyBase e = Spawn(game, "ClapBackers");
            // inRange is the trigger. 0.1 s later a ring of six bullets owned by this enemy is
            // active and the enemy has stopped.
            WaitFor(game, () => e.inRange);
            game.Run("wait 0.1");
            BulletRingScript ring = TestGame.Find<BulletRingScript>();
            Assert.True(ring.gameObject.activeInHierarchy);
            Assert.Equal(e, ring.enemy);
            Assert.Equal(6, ring.GetComponentsInChildren<EnemyBullet>().Length);
            Assert.Equal(0, e.GetComponent<ChaserEnemyScript>().speed);

            game.Run("wait 2.3");                                            // ready: ring released, dash
            Assert.False(ring.gameObject.activeInHierarchy);
            // A speed above 30 after the ring is released shows the dash.
            Assert.True(e.GetComponent<Rigidbody>().velocity.magnitude > 30);
            game.Run("wait 1");
            // The dash leaves the player at health 2 and switches the enemy off.
            Assert.Equal(2, game.Player.health);
            Assert.False(e.gameObject.activeSelf);
            Assert.Empty(Play.Alive());                                           // no replacement for this exit
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void EN7_LaserEyeChargesLocksOnAndBurnsThePlayer()
        {
            using TestGame game = Run(0);
            // A large health keeps the player alive through a firing phase that must take away
            // more than 10.
            game.Player.health = 1000;
            EnemyBase e = Spawn(game, "LaserEyes");
            LaserEyeScript eye = e.GetComponent<LaserEyeScript>();
            // Once a laser is attached it is Preparing, and the eye has stopped.
            WaitFor(game, () => eye.myLaser != null);
            LaserScript laser = eye.myLaser;
            Assert.Equal(LaserState.Preparing, laser.currentState);
            Assert.Equal(0, e.GetComponent<ChaserEnemyScript>().speed);
            float health = game.Player.health;
            // Traced timeline: Ready by 1.2 s with no damage yet. Firing by 2.3 s, with health
            // down by more than 10 and the turn speed switched to firingRotSpeed. Four seconds
            // later the laser is off and a new one is Preparing.
            game.Run("wait 1.2");
            Assert.Equal(LaserState.Ready, laser.currentState);
            Assert.Equal(health, game.Player.health);
            game.Run("wait 1.1");
            Assert.Equal(LaserState.Firing, laser.currentState);
            Assert.True(game.Player.health < health - 10);                   // every physics step
            Assert.Equal(eye.firingRotSpeed, e.GetComponent<ChaserEnemyScript>().turnSpeed);
            game.Run("wait 4");
            Assert.False(laser.gameObject.activeSelf);
            Assert.Equal(LaserState.Preparing, eye.myLaser.currentState);     // still in range: charges again
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void EN7_LaserEyeWithNoFreeLaserKeepsMovingAndFiresLater()
        {
            using TestGame game = Run(0);
            GameObject[] lasers = Play.Children(TestGame.Tagged("LaserPool").transform);
            foreach (GameObject l in lasers) l.SetActive(true);              // all in use
            EnemyBase e = Spawn(game, "LaserEyes");
            LaserEyeScript eye = e.GetComponent<LaserEyeScript>();
            WaitFor(game, () => e.inRange);
            game.Run("wait 0.2");
            // With no free laser the eye keeps myLaser null and keeps its speed. Freeing the pool
            // must let it take a laser within a second.
            Assert.Null(eye.myLaser);
            Assert.True(e.GetComponent<ChaserEnemyScript>().speed > 0);
            foreach (GameObject l in lasers) l.SetActive(false);
            WaitFor(game, () => eye.myLaser != null, 1);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void EN8_SpiralAttackerFiresEvenStreams()
        {
            using TestGame game = Run(0);
            EnemyBase e = Spawn(game, "SpiralAttackers");
            game.Run("wait 1.5");
            List<EnemyBullet> shot = TestGame.Tagged("EnemyBulletPool").GetComponentsInChildren<EnemyBullet>().ToList();
            // After 1.5 s there is one volley of 4 bullets, all owned by this enemy, with
            // neighbouring streams 90 degrees apart.
            Assert.Equal(4, shot.Count);
            Assert.All(shot, b => Assert.Equal(e, b.GetEnemyThatShot()));
            Assert.Equal(90, Angle(shot[0].transform.forward, shot[1].transform.forward), 1);
            game.Run("wait 1");
            // A second later 12 bullets are out. Once volleys start to expire the count settles
            // between 20 and 24 and stays there.
            Assert.Equal(12, TestGame.Tagged("EnemyBulletPool").GetComponentsInChildren<EnemyBullet>().Length);
            game.Run("wait 3.6");                                            // each volley despawns after 3 s
            Assert.InRange(TestGame.Tagged("EnemyBulletPool").GetComponentsInChildren<EnemyBullet>().Length, 20, 24);
            game.Run("wait 1.3");
            Assert.InRange(TestGame.Tagged("EnemyBulletPool").GetComponentsInChildren<EnemyBullet>().Length, 20, 24);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void EnemyShootingFiresAtThePlayerAndHits()
        {
            using TestGame game = Run(0);
            EnemyBase e = Spawn(game, "Shooters");
            e.GetComponent<ChaserEnemyScript>().speed = 0;                    // only its bullets reach the player
            // The enemy is placed 20 units ahead on z, so a bullet aimed at the player travels
            // along -z, giving a dot product above 0.99 with Vector3.back.
            e.transform.position = game.Player.transform.position + new Vector3(0, 0, 20);
            game.Run("wait 2");
            EnemyBullet b = TestGame.Tagged("EnemyBulletPool").GetComponentsInChildren<EnemyBullet>().First();
            Assert.Equal(e, b.GetEnemyThatShot());
            Assert.True(Vector3.Dot(b.transform.forward, Vector3.back) > 0.99f);
            game.Run("wait 2");
            // Health below 3 after two more seconds shows that a bullet hit.
            Assert.True(game.Player.health < 3);
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>
        /// colours are the hitNum values given to the three blocks. An expMax of -1 means the
        /// blocks must stay, and no payout is checked.
        /// </summary>
        [Theory]
        [InlineData(new[] { 0, 0, 0 }, 0, 6)]                                // all yellow: money only
        [InlineData(new[] { 0, 1, 2 }, 2, 2)]                                // all different: a third of each
        [InlineData(new[] { 0, 0, 1 }, -1, -1)]                              // two alike: the blocks stay
        public void EN9_MatchUpBlocksLockAndPayOut(int[] colours, int expMax, int moneyMax)
        {
            using TestGame game = Run(0);
            MatchUpBlockScript[] blocks = TestGame.Find<MatchUpScript>().GetComponentsInChildren<MatchUpBlockScript>();
            game.Player.hasImmunity = true;
            for (int i = 0; i < 3; i++)
            {
                blocks[i].hitNum = colours[i];
                // Putting the player on a block for one frame must lock the block in and keep its
                // colour.
                game.Player.transform.position = blocks[i].transform.position;
                game.Run("wait 0.0167");
                Assert.True(blocks[i].lockedIn);
                Assert.Equal(colours[i], blocks[i].hitNum);
            }
            game.Player.transform.position += new Vector3(0, 0, 50);
            game.Run("wait 3");
            EnemyBase b = blocks[0].GetComponent<EnemyBase>();
            // A payout switches the first block off, so its active state must be the opposite of
            // expMax >= 0.
            Assert.Equal(expMax >= 0, !b.gameObject.activeSelf);
            if (expMax >= 0)
            {
                Assert.Equal(expMax, b.maxExpOrbDrop);
                Assert.Equal(moneyMax, b.maxMoneyOrbDrop);
            }
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void EN9_MatchUpPassiveBulletsAreSpentSoThePoolDoesNotGrow()
        {
            using TestGame game = Run(0);
            game.Run("wait 20");                                             // 60 shots at 1 a second per block
            // The pool still holds 30 children after 20 s, so spent bullets are reused rather than
            // added.
            Assert.Equal(30, TestGame.Tagged("PassiveBulletPool").transform.childCount);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void EN10_LauncherDocksTheShipAndFlingsItOut()
        {
            using TestGame game = Run(0);
            LauncherScript l = TestGame.Find<LauncherScript>();
            PlayerMovement pm = game.Player.GetComponent<PlayerMovement>();
            game.Player.transform.position = l.transform.position;
            game.Run("wait 0.5");
            // Within 0.5 s on the launcher the ship is docked at its centre, with controls off and
            // immunity on.
            Assert.True(l.playerDocked);
            Assert.False(pm.isControlOn);
            Assert.True(game.Player.hasImmunity);
            Assert.Equal(0, Dist(l, game.Player), 3);
            game.Run("wait 2.6");                                            // autoLaunchTimer 3
            Assert.False(l.playerDocked);
            // 1.5 s after launch the ship is more than 20 units away, with control restored and
            // immunity off.
            game.Run("wait 1.5");
            Assert.True(Dist(l, game.Player) > 20);
            Assert.True(pm.isControlOn);
            Assert.False(game.Player.hasImmunity);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void EN10_LauncherWithoutAutoLaunchFlingsOnFire1()
        {
            using TestGame game = Run(0);
            LauncherScript l = TestGame.Find<LauncherScript>();
            // With autoLaunchON false the ship is still docked after 4 s. Fire1 launches it, and
            // it is more than 20 units away 1.5 s later.
            l.autoLaunchON = false;
            game.Player.transform.position = l.transform.position;
            game.Run("wait 4");
            Assert.True(l.playerDocked);                                     // no timer
            game.Run("key Fire1", "wait 1.5");
            Assert.False(l.playerDocked);
            Assert.True(Dist(l, game.Player) > 20);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void EN11_TunnelPassesTheShipFromNodeToNode()
        {
            using TestGame game = Run(0);
            LaunchTunnelNode[] nodes = TestGame.Find<LaunchTunnelScript>().GetComponentsInChildren<LaunchTunnelNode>();
            // The third node is the last one, and the ship starts on node 0.
            Assert.True(nodes[2].isLastNode);
            game.Player.transform.position = nodes[0].transform.position;
            var docked = new List<int>();
            // Runs 600 steps of 0.0167 s, about 10 s, recording each node the first time the ship
            // is within 0.01 of it.
            for (int f = 0; f < 600; f++)
            {
                game.Run("wait 0.0167");
                for (int i = 0; i < 3; i++)                                  // the last node flings the frame it docks
                    if (Dist(nodes[i], game.Player) < 0.01f && !docked.Contains(i)) docked.Add(i);
            }
            // The nodes must be reached in the order 0, 1, 2, and by the end no launcher may still
            // hold the ship, which is more than 20 units past the last node.
            Assert.Equal(new[] { 0, 1, 2 }, docked);
            Assert.DoesNotContain(nodes, n => n.GetComponent<LauncherScript>().playerDocked);
            Assert.True(Dist(nodes[2], game.Player) > 20);
            Assert.Empty(EngineHost.Exceptions);
        }
    }
}
