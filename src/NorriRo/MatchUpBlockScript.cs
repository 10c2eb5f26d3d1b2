/*
 * Runs one block of the match-up game. Until it is locked in, it steps through colorRoster
 * colorSwitchSpeed times per second, keeping the current index in hitNum, and shoots a pooled
 * bullet atkSpeed times per second. A touch from a player with hasImmunity set, as
 * LauncherScript.DockPlayerShip sets it, locks the block and freezes hitNum for MatchUpScript to
 * read.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorriRo
{
    public class MatchUpBlockScript : MonoBehaviour
    {
        public float colorSwitchSpeed = 1f;
        float timer = 0f;
        float atkTimer = 0f;
        public int hitNum = 0;
        public List<Color> colorRoster;
        [HideInInspector]
        public Material myMat;
        public bool lockedIn = false;

        public float atkSpeed = 1f;
        public float bulletSpd = 1f;

        private PoolManager bulletPool;

        EnemyBase myBase;

        // Start is called before the first frame update
        void Start()
        {
            bulletPool = GameObject.FindGameObjectWithTag("PassiveBulletPool").GetComponent<PoolManager>();
            myBase = this.GetComponent<EnemyBase>();
            myMat = this.GetComponent<Renderer>().material;
            myBase.isDead = false;
            // The integer overload excludes its upper bound, so the index falls in 0 to Count-1.
            // The roster must not be empty, or the next line indexes past its end.
            hitNum = Random.Range(0, colorRoster.Count);
            myMat.color = colorRoster[hitNum];
        }

        // Update is called once per frame
        void Update()
        {
            if (!lockedIn)
            {
                // With colorSwitchSpeed 2, the timer reaches 1 after 0.5 seconds. Resetting it to
                // 0 drops any overshoot.
                timer = timer + colorSwitchSpeed * Time.deltaTime;
                atkTimer = atkTimer + atkSpeed * Time.deltaTime;
                if (timer >= 1)
                {
                    timer = 0;
                    ChangeColor();
                }

                if (atkTimer >= 1)
                {
                    atkTimer = 0;
                    Shoot();
                }
            }
        }

        void Shoot()
        {
            EnemyBullet bullet = bulletPool.GetAvailableObj().GetComponent<EnemyBullet>();
            if(bullet != null)
            {
                bullet.gameObject.SetActive(true);
                // The bullet always travels along world -Z, whatever the block's rotation.
                bullet.ActivateBullet(this.transform.position, new Vector3(0, 0, -1), 0, bulletSpd, myBase, false);
            }
        }

        void ChangeColor()
        {
            hitNum++;
            if (hitNum >= colorRoster.Count)
            {
                hitNum = 0;
            }

            myMat.color = colorRoster[hitNum];
        }

        public void OnTriggerEnter(Collider other)
        {
            if (other.tag == "Player")
            {
                if (other.GetComponent<PlayerBase>().hasImmunity)
                {
                    lockedIn = true;
                }
            }
        }

        
    }
}
