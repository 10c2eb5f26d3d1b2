using System.Collections;
using UnityEngine;

namespace NorriRo
{
    /// <summary>
    /// Pooled enemy projectile. It flies along its forward at bulletSpeed, damages the player it
    /// touches and then switches itself off, so the pools can hand it out again. Ring bullets are
    /// never activated: they keep a speed of 0 and ride along with their spinning ring.
    /// </summary>
    public class EnemyBullet : MonoBehaviour
    {
        // The enemy that fired this bullet, which a parry rams
        public EnemyBase enemy;

        public float damage = 1f;
        public float bulletSpeed = 0f;
        public float despawnTime = 5f;             // Lifetime when the caller gives none

        private PlayerBase playerHit;

        void OnEnable()
        {
            playerHit = null;
        }

        void Update()
        {
            // The hit is applied here rather than on contact, after the physics step has run every
            // trigger. A bullet caught by the parry barrier in the same step has been switched off
            // by Parried and never gets here, so it does not also damage the player.
            if (playerHit != null)
            {
                playerHit.TakeDamage(damage);
                gameObject.SetActive(false);
                return;
            }

            transform.position += transform.forward * (bulletSpeed * Time.deltaTime);
        }

        /// <summary>
        /// Fires the bullet and switches it off after despawn seconds. The last argument has
        /// no effect; every caller passes false.
        /// </summary>
        public void ActivateBullet(Vector3 spawnPoint, Vector3 fwd, float dam, float spd, float despawn, EnemyBase shooter, bool flag)
        {
            transform.position = spawnPoint;
            transform.forward = fwd;
            damage = dam;
            bulletSpeed = spd;
            enemy = shooter;
            StartCoroutine(Despawner(despawn));
        }

        /// <summary>
        /// Fires the bullet and switches it off after the inspector's despawnTime.
        /// </summary>
        public void ActivateBullet(Vector3 spawnPoint, Vector3 fwd, float dam, float spd, EnemyBase shooter, bool flag)
        {
            ActivateBullet(spawnPoint, fwd, dam, spd, despawnTime, shooter, flag);
        }

        /// <summary>
        /// Called by the parry barrier that caught this bullet. The bullet is used up, but its
        /// shooter is kept for the ram that follows.
        /// </summary>
        public void Parried()
        {
            gameObject.SetActive(false);
        }

        public EnemyBase GetEnemyThatShot()
        {
            return enemy;
        }

        private IEnumerator Despawner(float time)
        {
            yield return new WaitForSeconds(time);
            gameObject.SetActive(false);
        }

        public void OnTriggerEnter(Collider other)
        {
            if (other.tag == "Player")
            {
                playerHit = other.GetComponent<PlayerBase>();
            }
        }
    }
}
