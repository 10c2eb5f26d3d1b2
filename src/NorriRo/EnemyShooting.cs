using System.Collections;
using UnityEngine;

namespace NorriRo
{
    /// <summary>
    /// Makes its enemy fire single bullets at the player from the enemy bullet pool, one every
    /// atkSpeed seconds while the player is within range.
    /// </summary>
    public class EnemyShooting : MonoBehaviour
    {
        private EnemyBase myEnemy;
        private GameObject eneBulletPool;
        private GameObject player;

        public float atkSpeed = 1f;                // Seconds between shots
        public float bulletSpeed = 10f;
        public float bulletDamage = 1f;
        public float bulletDespawnTimer = 3f;
        public float range = 40f;                  // Shoots only while the player is this close

        // Cleared on death and set again on respawn by EnemySpawnManager
        [HideInInspector]
        public bool canShoot = true;

        void Start()
        {
            myEnemy = GetComponent<EnemyBase>();
            eneBulletPool = GameObject.FindGameObjectWithTag("EnemyBulletPool");
            player = GameObject.FindGameObjectWithTag("Player");
        }

        void Update()
        {
            // Nothing fires until the EnemyBase delay count has reached zero, nor at a dead enemy's
            // or a dead player's turn.
            if (myEnemy.isDead || myEnemy.GetDelayCount() > 0 || !player.activeInHierarchy)
            {
                return;
            }

            Vector3 toPlayer = player.transform.position - transform.position;
            toPlayer.y = 0;
            if (canShoot && toPlayer.magnitude <= range)
            {
                ShootBullet(toPlayer.normalized);

                // Only ShootTimer sets canShoot back to true, so one bullet fires per atkSpeed
                // seconds.
                StartCoroutine(ShootTimer(atkSpeed));
                canShoot = false;
            }
        }

        /// <summary>
        /// Uses the first inactive child of the enemy bullet pool. If every child is active, no
        /// bullet fires. The bullet starts 2 units out along direction.
        /// </summary>
        public void ShootBullet(Vector3 direction)
        {
            for (int i = 0; i < eneBulletPool.transform.childCount; i++)
            {
                if (!eneBulletPool.transform.GetChild(i).gameObject.activeInHierarchy)
                {
                    EnemyBullet bullet = eneBulletPool.transform.GetChild(i).GetComponent<EnemyBullet>();
                    bullet.gameObject.SetActive(true);
                    bullet.ActivateBullet(transform.position + direction * 2f, direction, bulletDamage, bulletSpeed, bulletDespawnTimer, myEnemy, false);
                    break;
                }
            }
        }

        public IEnumerator ShootTimer(float time)
        {
            yield return new WaitForSeconds(time);
            canShoot = true;
        }
    }
}
