using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorriRo
{
    /// <summary>
    /// Projectile that flies along a direction, then bursts into rings of bullets taken from the
    /// player bullet pool. The object is deactivated after the last ring.
    /// </summary>
    public class MeteoricSlugScript : MonoBehaviour
    {
        GameObject playerBulletPool;
        GameObject body;

        bool isShot; // to know whether the object shooting or not
        Vector3 shotDirection = Vector3.zero;
        float lifeTime = 5.0f; // to know when to despawn
        float bulletSpeed = 15.0f;
        float slugSpeed = 5.0f;
        float waveIntervals = .5f;

        int waves = 1; // to set ammount of waves
        int bulletsPerWave = 20; // to set how many bullets spawned per wave
        int bulletsWaves;

        bool wavesFinished;

        void Start()
        {
            playerBulletPool = GameObject.FindGameObjectWithTag("PlayerBulletPool");
            body = transform.GetChild(0).gameObject;
        }

        /// <summary>
        /// Awake runs before Start, so the pool and body are found even if Activate is called in
        /// the same frame the object is enabled.
        /// </summary>
        private void Awake()
        {
            playerBulletPool = GameObject.FindGameObjectWithTag("PlayerBulletPool");
            body = transform.GetChild(0).gameObject;
        }

        private void Update()
        {
            if (isShot) // move only when it was shot
                transform.position += shotDirection * slugSpeed * Time.deltaTime;
        }

        /// <summary>
        /// atkSpeed is the delay between rings and ammount is the number of rings. The despawn
        /// timer starts here, so the lifetime counts from the shot.
        /// </summary>
        public void Activate(Vector3 dir, float life, float Sspd, float Bspd, float atkSpeed, int ammount, int bullets)
        {
            shotDirection = dir;
            lifeTime = life;
            slugSpeed = Sspd;
            bulletSpeed = Bspd;
            bulletsPerWave = bullets;
            waves = ammount;
            isShot = true;
            body.SetActive(true);
            waveIntervals = atkSpeed;
            StartCoroutine(DespawnCD(lifeTime));
        }

        public void ShootBullet(Vector3 direction)
        {
            // Takes the first inactive pooled bullet. If every pooled bullet is active, this shot
            // is dropped.
            for (int i = 0; i < playerBulletPool.transform.childCount; i++)
            {
                if (!playerBulletPool.transform.GetChild(i).gameObject.activeInHierarchy)
                {
                    PlayerBullet _bullet = playerBulletPool.transform.GetChild(i).GetComponent<PlayerBullet>();
                    _bullet.gameObject.SetActive(true);
                    // Spawns two units out along the direction, so the ring starts around the slug
                    // rather than on top of it.
                    _bullet.ActivateBullet(transform.position + direction * 2, direction, 1, bulletSpeed, 3);
                    break;
                }
            }
        }

        void Explode()
        {
            isShot = false; // stop moving as soon as it reaches end of its life or hit an enemy

            // random starting direction so each wave doesn't have to all face the same direction
            var xAxis = Random.Range(-100, 100) / 100f;
            var zAxis = Random.Range(-100, 100) / 100f;
            var randDir = new Vector3(xAxis, 0, zAxis).normalized; // generating a rand dir -- normalized, so every bullet starts 2 units out

            // Spreads the bullets evenly over a full circle, e.g. 20 bullets per wave gives 18
            // degrees between bullets.
            var increment = (1f / bulletsPerWave) * 360f; // increment angle
            // spawning projectiles
            for (int i = 0; i < bulletsPerWave; i++)
            {
                var dir = Quaternion.Euler(0, increment * i, 0) * randDir; // start at the rand direction and spawn bullets from there
                ShootBullet(dir);
            }

            bulletsWaves++;
            if (bulletsWaves < waves)
            {
                StartCoroutine(WaveIntervalCD(waveIntervals));
            }
            else
            {
                // The counter is cleared before deactivating so a reused slug starts again from
                // its first wave.
                bulletsWaves = 0;
                gameObject.SetActive(false);
            }
        }

        IEnumerator WaveIntervalCD(float time)
        {
            yield return new WaitForSeconds(time);
            Explode();
        }

        IEnumerator DespawnCD(float time)
        {
            yield return new WaitForSeconds(time);
            body.SetActive(false);
            Explode();
        }

        public void OnTriggerEnter(Collider other)
        {
            if (other.tag == "Enemy")
            {
                other.GetComponent<EnemyBase>().TakeDamage(1);
                // Stops the pending despawn timer so the explosion is not started a second time by
                // it.
                StopAllCoroutines();
                body.SetActive(false);
                Explode();
            }
        }
    }
}
