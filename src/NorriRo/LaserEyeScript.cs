/*
 * When the player comes in range, this halts the enemy's movement, claims an inactive laser from
 * the pool and activates it. It then follows the laser's state each frame. In Preparing, it turns
 * until a forward ray meets the player and from then on faces the player directly. In Ready and
 * Firing, it turns at the set slower speeds. Once the laser deactivates, the stored speed and turn
 * speed return and a new laser can be fired. firingLaser keeps it to one laser at a time.
 */
using UnityEngine;


namespace NorriRo
{
    public class LaserEyeScript : MonoBehaviour
    {
        GameObject player;
        GameObject laserPool;
        EnemyBase myEnemy;
        ChaserEnemyScript myMovement;

        [HideInInspector] public LaserScript myLaser;

        float currentSpeedStore;
        float currentRotSpeedStore;

        bool firingLaser = false;
        bool canTrack = false;
        public float preparingRotSpeed = 300;
        public float readyRotSpeed = 100;
        public float firingRotSpeed = 10;



        // Start is called before the first frame update
        void Start()
        {
            player = GameObject.FindGameObjectWithTag("Player");
            laserPool = GameObject.FindGameObjectWithTag("LaserPool");

            myEnemy = GetComponent<EnemyBase>();
            myMovement = GetComponent<ChaserEnemyScript>();
        }

        // Update is called once per frame
        void Update()
        {


            // firingLaser stays true for the laser's whole life, so only one laser is claimed at a
            // time.
            if (myEnemy.inRange && !firingLaser)//Fire Off Laser
            {
                myEnemy.canReposition = false;
                canTrack = false;
                firingLaser = true;
                currentSpeedStore = myMovement.speed;
                currentRotSpeedStore = myMovement.turnSpeed;

                myMovement.speed = 0;
                // Speed drops to zero but the turn speed is set to preparingRotSpeed rather than
                // zero.
                myMovement.turnSpeed = preparingRotSpeed;

                myLaser = GetLaser();

                if (myLaser != null)
                {
                    myLaser.ActivateLaser(gameObject, transform.forward, 4, 1);
                }
                else
                {
                    // Every pooled laser is in use: it keeps moving and tries again next frame.
                    firingLaser = false;
                    myEnemy.canReposition = true;
                    myMovement.speed = currentSpeedStore;
                    myMovement.turnSpeed = currentRotSpeedStore;
                }
            }
            else if (myLaser != null)//Tracking
            {
                // An inactive laser means its cycle has ended, so movement is restored and the
                // reference released.
                if (!myLaser.gameObject.activeInHierarchy)
                {
                    firingLaser = false;
                    myEnemy.canReposition = true;
                    myMovement.speed = currentSpeedStore;
                    myMovement.turnSpeed = currentRotSpeedStore;
                    myLaser = null;
                }
                else if (myLaser.currentState == LaserState.Preparing)
                {
                    if (!canTrack)
                    {
                        // RaycastAll returns every hit along 50 units. The player therefore counts
                        // as seen even when something lies in front of them.
                        Ray ray = new Ray(transform.position, transform.forward);


                        RaycastHit[] hits;
                        hits = Physics.RaycastAll(ray, 50);

                        foreach (RaycastHit hit in hits)
                        {
                            if (hit.transform.gameObject == player)
                            {
                                // Once seen, the movement's turning stops and the line below aims
                                // the enemy straight at the player each frame.
                                myMovement.turnSpeed = 0;
                                canTrack = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        transform.forward = player.transform.position - transform.position;
                    }



                }
                else if (myLaser.currentState == LaserState.Ready)//can move again
                {
                    myMovement.turnSpeed = readyRotSpeed;
                }
                else if (myLaser.currentState == LaserState.Firing)
                {
                    myMovement.turnSpeed = firingRotSpeed;
                }
            }

        }



        /// <summary>
        /// Same pool scan as the rings: it activates and returns the first inactive child's
        /// LaserScript, or null if all are active.
        /// </summary>
        LaserScript GetLaser()
        {
            LaserScript temp = null;
            for (int i = 0; i < laserPool.transform.childCount; i++)
            {
                GameObject laser = laserPool.transform.GetChild(i).gameObject;

                if (!laser.activeInHierarchy)
                {
                    laser.SetActive(true);
                    temp = laser.GetComponent<LaserScript>();
                    break;
                }
            }

            return temp;
        }
    }

}
