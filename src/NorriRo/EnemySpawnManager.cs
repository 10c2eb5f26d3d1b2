/*
 * Recycles pooled enemy instances. Each entry in the pool lists is a parent object whose inactive
 * children are the reusable enemies. SpawnEnemy picks a random parent for a tier, finds a free
 * child, marks it and queues it. Update then releases queued enemies one every spawnTime seconds,
 * resetting their state and type-specific parts before activating them. Init must run before
 * Update, because it creates the queue and fills it with maxNumEnemySpawn tier-0 enemies.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
namespace NorriRo
{
    public class EnemySpawnManager : MonoBehaviour
    {
        public int maxNumEnemySpawn;
        public List<GameObject> allEnemyPool;
        public List<ListOfSpawnableEnemies> TeirSpawns;


        private GameManager _gameManager;
        private TutorialManager _tutManager;
        private Queue<EnemyBase> enemiesToSpawn;

        private float spawnTimerCount;
        public float spawnTime = 2.0f;

        public void Init()
        {
            _gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            _tutManager = _gameManager.GetComponent<TutorialManager>();
            enemiesToSpawn = new Queue<EnemyBase>();
            // Starting the timer full lets the first queued enemy appear on the first Update that
            // is allowed to spawn.
            spawnTimerCount = spawnTime;
            for(int i = 0; i < maxNumEnemySpawn; i++)
            {
                SpawnEnemy(0);
            }

        }

        void Update()
        {
            if (enemiesToSpawn.Count != 0)
            {
                // Spawning pauses during the tutorial until the movement part is done. The timer
                // also stops advancing during the pause.
                if (ImmortalGameManager.GM.TutorialOn && !_tutManager.movementTutorialFinished)
                {

                }else if (spawnTimerCount >= spawnTime)
                {
                    EnemyBase enemyToSpawn = enemiesToSpawn.Dequeue();                    
                    enemyToSpawn.health = 1;
                    enemyToSpawn.isDead = false;
                    enemyToSpawn.inRange = false;

                    // Only the first matching enemy type is reset, in this order: shooter, spiral
                    // attacker, clap backer, then laser eye.
                    if (enemyToSpawn.GetComponent<EnemyShooting>() != null)
                    {
                        enemyToSpawn.GetComponent<EnemyShooting>().canShoot = true;
                    }else if(enemyToSpawn.GetComponent<SpiralAttackerScript>() != null)
                    {
                        enemyToSpawn.GetComponent<SpiralAttackerScript>().canShoot = true;
                    }
                    else if(enemyToSpawn.GetComponent<ClapBackerScript>() != null)
                    {
                        enemyToSpawn.GetComponent<ClapBackerScript>().Reset();
                    }
                    else if (enemyToSpawn.GetComponent<LaserEyeScript>() != null)
                    {
                        if(enemyToSpawn.GetComponent<LaserEyeScript>().myLaser != null)
                        {
                            enemyToSpawn.GetComponent<LaserEyeScript>().myLaser.ReturnLaserToPool();
                        }
                    }
                    enemyToSpawn.RepositionEnemy();
                    enemyToSpawn.gameObject.SetActive(true);
                    // Clearing the flag lets this instance be picked again after it is
                    // deactivated.
                    enemyToSpawn.scheduledToRespawn = false;
                    spawnTimerCount = 0;
                }
                else
                {
                    // The timer only advances while something is queued. After a spawn it restarts
                    // from 0, so with spawnTime 2 the next release comes after 2 seconds of queued
                    // time.
                    spawnTimerCount += Time.deltaTime;
                }
            }
            
        }
        [System.Serializable]
        public struct ListOfSpawnableEnemies
        {
            public List<GameObject> enemies;
        }
        public void SpawnEnemy(int teir)
        {
            EnemyBase enemy = null;
            // Retries while a free instance is left in these pools. If every child is active or
            // already queued, nothing is queued this time.
            do
            {
                GameObject randomEnemy;
                // A tier past the end of TeirSpawns falls back to the full pool. Random.Range with
                // ints excludes the upper bound, so every index is valid unless the list is empty.
                if (teir >= TeirSpawns.Count)
                {
                    int count = allEnemyPool.Count;
                    int random = Random.Range(0, count);
                    randomEnemy = allEnemyPool[random];
                }
                else
                {
                    int count = TeirSpawns[teir].enemies.Count;
                    int random = Random.Range(0, count);
                    randomEnemy = TeirSpawns[teir].enemies[random];
                }


                for (int i = 0; i < randomEnemy.transform.childCount; i++)
                {
                    GameObject current = randomEnemy.transform.GetChild(i).gameObject;
                    if (!current.gameObject.activeInHierarchy)
                    {
                        EnemyBase currentEnemy = current.GetComponent<EnemyBase>();
                        if (currentEnemy != null && !currentEnemy.scheduledToRespawn)
                        {

                            enemy = currentEnemy;
                            break;
                        }
                    }
                }
            } while (enemy == null && (teir >= TeirSpawns.Count ? allEnemyPool : TeirSpawns[teir].enemies).Exists(p =>
                System.Array.Exists(p.GetComponentsInChildren<EnemyBase>(true), e => !e.gameObject.activeInHierarchy && !e.scheduledToRespawn)));
            if (enemy == null) return;
            // Marked before queuing so the same inactive instance cannot be queued twice before
            // Update activates it.
            enemy.scheduledToRespawn = true;
            enemiesToSpawn.Enqueue(enemy);
        }

    }
}
