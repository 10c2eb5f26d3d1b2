using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorriRo
{
    /// <summary>
    /// Scatters an item from a spawn point, then swirls it into the player once the player stays in
    /// its trigger.
    /// </summary>
    public class ItemBase : MonoBehaviour
    {
        [Header("Item Pull In Settings")]
        public float pullInSpeed = 1;
        //in euler degreess
        public float pullInRotSpeed = 1;
        bool wait2Pull = true;
        public float despawnTime;
        public float spawnRadius;
        public float forcePush = 1;

        PlayerBase player;
        Vector3 dir2InitPosition;
        bool canPullIn;
        [HideInInspector]
        public bool reachedTraget;
        Rigidbody rigid;
        float lerpTime;
        float turnAngle;
        float time;
        Vector3 localScale;

        void Awake()
        {
            player = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerBase>();
            rigid = GetComponent<Rigidbody>();
            // This sets gravity for the whole physics scene, not just this item.
            Physics.gravity = new Vector3(0, -50, 0);
            localScale = this.transform.localScale;
        }

        // Update is called once per frame
        void Update()
        {
            time = time + Time.deltaTime;
            float timeRatio = time / despawnTime;
            // Shrinks during the last 10% of the lifetime, scaling the spawn scale from full down
            // to zero. At a ratio of 0.95 the factor is 0.5.
            if (timeRatio >= 0.9f && timeRatio <= 1f)
            {
                this.gameObject.transform.localScale = localScale * (1 - timeRatio) * 10f; 
            }

            //restricting it higher than player
            if (this.transform.position.y < player.transform.position.y)
            {
                // Keeps the item from sinking below the player's height.
                this.transform.position = new Vector3(this.transform.position.x, player.transform.position.y, this.transform.position.z);
            }

            if (canPullIn && !reachedTraget)
            {
                PullIn();
            }
        }

        void PullIn()
        {
            //Move it towards player using lerp
            Vector3 lerpPos = Vector3.Lerp(dir2InitPosition + player.transform.position, player.transform.position, lerpTime);

            //get rid of the y so it moves on a disc
            Vector3 pntPosOnDisc = lerpPos - player.transform.position;

            //add moving twirling effect to it
            Vector3 twirlingRotBasedPos = Quaternion.Euler(0f, turnAngle, 0f) * pntPosOnDisc;

            //translation 
            this.transform.position = player.transform.position + twirlingRotBasedPos;

            //when reaches location, stop
            if (lerpTime >= 1)
            {
                turnAngle = 0f;
                lerpTime = 0;
                canPullIn = false;
                reachedTraget = true;
                rigid.velocity = Vector3.zero;
            }
            else//when not, keep going
            {
                // Example: a pullInSpeed of 2 completes the pull in 0.5 seconds.
                lerpTime = lerpTime + pullInSpeed * Time.deltaTime;
                turnAngle = turnAngle + pullInRotSpeed * Time.deltaTime;
            }
        }

        public void SpawnItem(Vector3 center)
        {
            reachedTraget = false;
            wait2Pull = true;
            // A pull cut short by a despawn starts over.
            canPullIn = false;
            lerpTime = 0;
            turnAngle = 0f;
            float randomX = Random.Range(-spawnRadius, spawnRadius);
            // y is never negative, so items spawn at or above the centre.
            float randomY = Random.Range(0, spawnRadius);
            float randomZ = Random.Range(-spawnRadius, spawnRadius);
            Vector3 randomSpawnPoint = new Vector3(randomX, randomY, randomZ);
            this.transform.position = center + randomSpawnPoint;
            this.gameObject.SetActive(true);
            rigid.velocity = Vector3.zero;
            
            //add power on y axis
            rigid.AddForce(new Vector3(0, 10, 0), ForceMode.Impulse);

            //push it on direction 
            rigid.AddForce(randomSpawnPoint * forcePush, ForceMode.Impulse);

            // The pull stays blocked for 0.5 seconds so the item scatters first.
            StartCoroutine(Wait2PullCD(0.5f));
            StartCoroutine(DespawnCD(despawnTime));
            time = 0f;
            // Restores the scale captured in Awake, undoing any shrink from a previous life.
            this.transform.localScale = localScale;
        }

        IEnumerator DespawnCD(float time)
        {
            yield return new WaitForSeconds(time);
            this.gameObject.SetActive(false);
        }

        IEnumerator Wait2PullCD(float time)
        {
            yield return new WaitForSeconds(time);
            wait2Pull = false;
        }

        public void OnTriggerStay(Collider other)
        {
            if (other.tag == "Player")
            {
                if (!wait2Pull)
                {
                    if (!canPullIn)
                    {
                        // The start offset is captured only once per pull. canPullIn clears on
                        // arrival and at each spawn.
                        dir2InitPosition = this.transform.position - player.transform.position;
                        canPullIn = true;
                    }
                }
            }
        }
    }
}
