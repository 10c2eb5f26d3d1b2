/*
 * Runs a three-block match-up game on top of MatchUpBlockScript. Start takes the first three
 * children of the first child as the blocks and may move the game to a random XZ spot at the
 * player's height. Update waits until all three blocks are locked in, then compares their hitNum
 * values. If all three are equal, it blinks them dimmed and restored. If all three differ, it
 * steps their colours forward together. In both cases, WaitToSelfDestruct later changes the drop
 * ranges on each block's EnemyBase and destroys all three blocks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorriRo
{
    public class MatchUpScript : MonoBehaviour
    {
        private GameObject body;

        [Header("Spawning Settings")]
        public float spawningXRange;
        public float spawningZRange;

        MatchUpBlockScript block1;
        MatchUpBlockScript block2;
        MatchUpBlockScript block3;

        public float blinkTime = 0.5f;
        float blinkTimer = 0;
        bool dimColor = false;
        bool gameFinished = false;
        bool matched = false;
        bool allUnMatched = false;

        public float waitToSelfDestructTime = 2;
        /// <summary>
        /// Stays -1 unless all three blocks match. The switch in WaitToSelfDestruct uses -1 to pick
        /// the all-different outcome.
        /// </summary>
        int finalNum = -1;

        public bool canSpawn = true;

        // Start is called before the first frame update
        void Start()
        {
            body = this.transform.GetChild(0).gameObject;
            // The blocks must be the first three children of child 0, and each must carry a
            // MatchUpBlockScript.
            block1 = body.transform.GetChild(0).GetComponent<MatchUpBlockScript>();
            block2 = body.transform.GetChild(1).GetComponent<MatchUpBlockScript>();
            block3 = body.transform.GetChild(2).GetComponent<MatchUpBlockScript>();

            if (canSpawn)
            {
                Spawn();
            }
        }

        private void Spawn()
        {
            float yPos = GameObject.FindGameObjectWithTag("Player").transform.position.y;
            float randomX = Random.Range(-spawningXRange, spawningXRange);
            float randomZ = Random.Range(-spawningZRange, spawningZRange);
            this.transform.position = new Vector3(randomX, yPos, randomZ);
        }

        // Update is called once per frame
        void Update()
        {
            //if !gameFinished
            if (!gameFinished)
            {
                //if all 3 are locked in
                if (block1.lockedIn && block2.lockedIn && block3.lockedIn)
                {
                    // Set as soon as all three lock in, so the comparison runs only once.
                    gameFinished = true;
                    //if all are the same, keep only the matched bounty and start flickering
                    if (block1.hitNum == block2.hitNum && block2.hitNum == block3.hitNum)
                    {
                        matched = true;
                        finalNum = block1.hitNum;
                        // Only one coroutine starts, because gameFinished now routes later frames
                        // to the else branch.
                        StartCoroutine(WaitToSelfDestruct(waitToSelfDestructTime));
                    }
                    //if all are different, reduce all bounties and keep cycling the colors
                    else if(block1.hitNum != block2.hitNum && block2.hitNum != block3.hitNum && block1.hitNum != block3.hitNum)
                    {
                        allUnMatched = true;
                        StartCoroutine(WaitToSelfDestruct(waitToSelfDestructTime));
                    }
                }
            }
            else
            {

                //if matched or all unmatched
                if (matched)
                {
                    blinkTimer = blinkTimer + Time.deltaTime;
                    if (blinkTimer >= blinkTime)
                    {
                        // Flips every blinkTime seconds, so with 0.5 a full dim-and-restore cycle
                        // takes one second.
                        dimColor = dimColor ? false : true;
                        blinkTimer = 0f;

                        if (dimColor)
                        {
                            // Dividing a Color by 3 divides all four channels, alpha included. For
                            // example, (0.9, 0.3, 0.6, 1) becomes (0.3, 0.1, 0.2, 0.333).
                            block1.myMat.color = block1.myMat.color / 3;
                            block2.myMat.color = block2.myMat.color / 3;
                            block3.myMat.color = block3.myMat.color / 3;
                        }
                        else
                        {
                            // Restoring from the roster, rather than multiplying by 3, means
                            // repeated blinks never drift from the original colour.
                            block1.myMat.color = block1.colorRoster[block1.hitNum];
                            block2.myMat.color = block2.colorRoster[block2.hitNum];
                            block3.myMat.color = block3.colorRoster[block3.hitNum];
                        }
                    }
                }
                else if(allUnMatched)
                {
                    blinkTimer = blinkTimer + Time.deltaTime;
                    if (blinkTimer >= blinkTime)
                    {
                        blinkTimer = 0f;

                        #region change color up one
                        // All three advance together and each wraps on its own roster. With a
                        // roster of 3, index 2 goes to 0. When the roster sizes are equal, the
                        // three indices stay different from one another.
                        block1.hitNum++;
                        block2.hitNum++;
                        block3.hitNum++;
                        if (block1.hitNum >= block1.colorRoster.Count)
                        {
                            block1.hitNum = 0;
                        }

                        if (block2.hitNum >= block2.colorRoster.Count)
                        {
                            block2.hitNum = 0;
                        }

                        if (block3.hitNum >= block3.colorRoster.Count)
                        {
                            block3.hitNum = 0;
                        }

                        block1.myMat.color = block1.colorRoster[block1.hitNum];
                        block2.myMat.color = block2.colorRoster[block2.hitNum];
                        block3.myMat.color = block3.colorRoster[block3.hitNum];
                        #endregion
                    }
                }
            }
        }

        /// <summary>
        /// Clearing matched and allUnMatched ends the blinking or cycling. gameFinished stays true,
        /// so Update does nothing more and the blocks keep their last colour.
        /// </summary>
        IEnumerator WaitToSelfDestruct(float time)
        {
            yield return new WaitForSeconds(time);
            matched = false;
            allUnMatched = false;

            // The matching index keeps its own drop type and zeroes the other two. An index above
            // 2 matches no case and leaves every drop range unchanged.
            switch (finalNum)
            {
                //0 = money, 1 = exp, 2 = power
                case -1:
                    // With no match, every drop range on every block is divided by 3. For example,
                    // a money range of 9 to 12 becomes 3 to 4.
                    block1.GetComponent<EnemyBase>().minMoneyOrbDrop = block1.GetComponent<EnemyBase>().minMoneyOrbDrop / 3;
                    block1.GetComponent<EnemyBase>().maxMoneyOrbDrop = block1.GetComponent<EnemyBase>().maxMoneyOrbDrop / 3;
                    block2.GetComponent<EnemyBase>().minMoneyOrbDrop = block2.GetComponent<EnemyBase>().minMoneyOrbDrop / 3;
                    block2.GetComponent<EnemyBase>().maxMoneyOrbDrop = block2.GetComponent<EnemyBase>().maxMoneyOrbDrop / 3;
                    block3.GetComponent<EnemyBase>().minMoneyOrbDrop = block3.GetComponent<EnemyBase>().minMoneyOrbDrop / 3;
                    block3.GetComponent<EnemyBase>().maxMoneyOrbDrop = block3.GetComponent<EnemyBase>().maxMoneyOrbDrop / 3;

                    block1.GetComponent<EnemyBase>().minExpOrbDrop = block1.GetComponent<EnemyBase>().minExpOrbDrop / 3;
                    block1.GetComponent<EnemyBase>().maxExpOrbDrop = block1.GetComponent<EnemyBase>().maxExpOrbDrop / 3;
                    block2.GetComponent<EnemyBase>().minExpOrbDrop = block2.GetComponent<EnemyBase>().minExpOrbDrop / 3;
                    block2.GetComponent<EnemyBase>().maxExpOrbDrop = block2.GetComponent<EnemyBase>().maxExpOrbDrop / 3;
                    block3.GetComponent<EnemyBase>().minExpOrbDrop = block3.GetComponent<EnemyBase>().minExpOrbDrop / 3;
                    block3.GetComponent<EnemyBase>().maxExpOrbDrop = block3.GetComponent<EnemyBase>().maxExpOrbDrop / 3;

                    block1.GetComponent<EnemyBase>().minPowerOrbDrop = block1.GetComponent<EnemyBase>().minPowerOrbDrop / 3;
                    block1.GetComponent<EnemyBase>().maxPowerOrbDrop = block1.GetComponent<EnemyBase>().maxPowerOrbDrop / 3;
                    block2.GetComponent<EnemyBase>().minPowerOrbDrop = block2.GetComponent<EnemyBase>().minPowerOrbDrop / 3;
                    block2.GetComponent<EnemyBase>().maxPowerOrbDrop = block2.GetComponent<EnemyBase>().maxPowerOrbDrop / 3;
                    block3.GetComponent<EnemyBase>().minPowerOrbDrop = block3.GetComponent<EnemyBase>().minPowerOrbDrop / 3;
                    block3.GetComponent<EnemyBase>().maxPowerOrbDrop = block3.GetComponent<EnemyBase>().maxPowerOrbDrop / 3;
                    break;

                case 0:
                    block1.GetComponent<EnemyBase>().minExpOrbDrop = 0;
                    block1.GetComponent<EnemyBase>().maxExpOrbDrop = 0;
                    block2.GetComponent<EnemyBase>().minExpOrbDrop = 0;
                    block2.GetComponent<EnemyBase>().maxExpOrbDrop = 0;
                    block3.GetComponent<EnemyBase>().minExpOrbDrop = 0;
                    block3.GetComponent<EnemyBase>().maxExpOrbDrop = 0;

                    block1.GetComponent<EnemyBase>().minPowerOrbDrop = 0;
                    block1.GetComponent<EnemyBase>().maxPowerOrbDrop = 0;
                    block2.GetComponent<EnemyBase>().minPowerOrbDrop = 0;
                    block2.GetComponent<EnemyBase>().maxPowerOrbDrop = 0;
                    block3.GetComponent<EnemyBase>().minPowerOrbDrop = 0;
                    block3.GetComponent<EnemyBase>().maxPowerOrbDrop = 0;
                    break;

                case 1:
                    block1.GetComponent<EnemyBase>().minMoneyOrbDrop = 0;
                    block1.GetComponent<EnemyBase>().maxMoneyOrbDrop = 0;
                    block2.GetComponent<EnemyBase>().minMoneyOrbDrop = 0;
                    block2.GetComponent<EnemyBase>().maxMoneyOrbDrop = 0;
                    block3.GetComponent<EnemyBase>().minMoneyOrbDrop = 0;
                    block3.GetComponent<EnemyBase>().maxMoneyOrbDrop = 0;

                    block1.GetComponent<EnemyBase>().minPowerOrbDrop = 0;
                    block1.GetComponent<EnemyBase>().maxPowerOrbDrop = 0;
                    block2.GetComponent<EnemyBase>().minPowerOrbDrop = 0;
                    block2.GetComponent<EnemyBase>().maxPowerOrbDrop = 0;
                    block3.GetComponent<EnemyBase>().minPowerOrbDrop = 0;
                    block3.GetComponent<EnemyBase>().maxPowerOrbDrop = 0;
                    break;

                case 2:
                    block1.GetComponent<EnemyBase>().minExpOrbDrop = 0;
                    block1.GetComponent<EnemyBase>().maxExpOrbDrop = 0;
                    block2.GetComponent<EnemyBase>().minExpOrbDrop = 0;
                    block2.GetComponent<EnemyBase>().maxExpOrbDrop = 0;
                    block3.GetComponent<EnemyBase>().minExpOrbDrop = 0;
                    block3.GetComponent<EnemyBase>().maxExpOrbDrop = 0;

                    block1.GetComponent<EnemyBase>().minMoneyOrbDrop = 0;
                    block1.GetComponent<EnemyBase>().maxMoneyOrbDrop = 0;
                    block2.GetComponent<EnemyBase>().minMoneyOrbDrop = 0;
                    block2.GetComponent<EnemyBase>().maxMoneyOrbDrop = 0;
                    block3.GetComponent<EnemyBase>().minMoneyOrbDrop = 0;
                    block3.GetComponent<EnemyBase>().maxMoneyOrbDrop = 0;
                    break;
            }

            // Every outcome that reaches this point destroys all three blocks, after the drop
            // ranges have been changed.
            block1.GetComponent<EnemyBase>().SelfDestruct();
            block2.GetComponent<EnemyBase>().SelfDestruct();
            block3.GetComponent<EnemyBase>().SelfDestruct();
        }
    }
}
