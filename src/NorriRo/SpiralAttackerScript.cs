/*
 * Drives a spinning enemy that sprays bullets in evenly spaced streams. Nothing happens until the
 * GetDelayCount of its EnemyBase reaches zero. After that, when the enemy is outside its spawn
 * radius and allowed to reposition, it repositions every repositionCD seconds. When range
 * detection is off, or the enemy is in range, it spins about Y and fires one bullet per stream,
 * then waits atkSpeed seconds before firing again. Bullets come from the first inactive child of
 * the object tagged EnemyBulletPool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorriRo
{
    public class SpiralAttackerScript : MonoBehaviour
    {
        private EnemyBase myEnemy;
        private GameObject eneBulletPool;

        public float rotSpeed = 400f;
        public bool rangeDetectionEnabled;
        public float repositionCD;
        private float repositionTimer;
        public float atkSpeed = 0.3f;
        public float bulletSpeed = 10f;
        public float bulletDespawnTimer = 1f;
        public int numOfBulletStreams = 6;

        [HideInInspector]
        public bool canShoot = true;

        // Start is called before the first frame update
        void Start()
        {
            myEnemy = this.GetComponent<EnemyBase>();
            eneBulletPool = GameObject.FindGameObjectWithTag("EnemyBulletPool");
        }

        // Update is called once per frame
        void Update()
        {
            if (myEnemy.GetDelayCount() <= 0)
            {
                //check if enemy it is in spawnRadius
                if (!myEnemy.inSpawnRadius)
                {
                    //check if enemy can reposition
                    if (myEnemy.canReposition)
                    {
                        //if so count up the timer until exceeds repositionCD
                        repositionTimer = repositionTimer + Time.deltaTime;
                        // The timer counts only while the enemy is outside the spawn radius and
                        // allowed to reposition. Otherwise it keeps its value instead of
                        // resetting.
                        if (repositionTimer >= repositionCD)
                        {
                            //reposition enemy
                            myEnemy.RepositionEnemy();

                            //reset the timer
                            repositionTimer = 0f;
                        }
                    }
                }

                //rangeDetectionEnabled and inRange accordingly
                if (!rangeDetectionEnabled || myEnemy.inRange)
                {
                    //rotate itself 
                    Vector3 rotation = this.transform.rotation.eulerAngles;
                    this.transform.rotation = Quaternion.Euler(rotation.x, rotation.y + rotSpeed * Time.deltaTime, rotation.z);

                    //shoot 6 streams of bullet
                    if (canShoot)
                    {
                        // Splits the circle evenly. With 6 streams the interval is 60 degrees,
                        // giving bullets at 0, 60, 120, 180, 240 and 300 degrees.
                        float degreeInterval = 1.0f / numOfBulletStreams * 360.0f; 
                        for (int i=0; i < numOfBulletStreams; i++)
                        {
                            // The angles are measured from the spinning forward vector, so each
                            // volley is rotated from the last and the streams trace a spiral.
                            ShootBullet(Quaternion.Euler(0, degreeInterval * i, 0) * this.transform.forward);
                        }

                        //start attack CD
                        StartCoroutine(ShootTimer(atkSpeed));
                        // canShoot comes back only when the ShootTimer coroutine finishes, after
                        // atkSpeed seconds.
                        canShoot = false;
                    }
                }
            }
        }

        public void ShootBullet(Vector3 direction)
        {
            // Uses the first inactive pool child. If every child is active, this stream is skipped
            // for the volley.
            for (int i = 0; i < eneBulletPool.transform.childCount; i++)
            {
                if (!eneBulletPool.transform.GetChild(i).gameObject.activeInHierarchy)
                {
                    EnemyBullet bullet = eneBulletPool.transform.GetChild(i).GetComponent<EnemyBullet>();
                    bullet.gameObject.SetActive(true);
                    // The bullet starts 2 units out along its direction, clear of the enemy's
                    // centre.
                    bullet.ActivateBullet(this.transform.position + direction * 2f, direction, 1f, bulletSpeed, bulletDespawnTimer, this.GetComponent<EnemyBase>(), false);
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
