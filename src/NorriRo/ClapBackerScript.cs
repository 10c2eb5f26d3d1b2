/*
 * An enemy behaviour that waits until its EnemyBase reports the player in range. It then halts the
 * chaser movement, claims an inactive ring from the ring pool, faces the player for preparingTime
 * seconds, and finally drops the ring and lunges forward with an impulse. Update moves the enemy
 * from Searching through Preparing to Ready. Two chained coroutines then run the lunge and, two
 * seconds later, return it to Searching with its stored speed and turn speed written back.
 * Touching the player deals damage and deactivates this enemy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorriRo
{
    public class ClapBackerScript : MonoBehaviour
    {
        public ParticleSystem wrapParticles;
        public GameObject trail;

        /// <summary>
        /// The pooled ring claimed for the current charge, or null. Each path that ends a charge
        /// deactivates the ring and clears this reference, which makes the ring free for
        /// GetBulletRing again.
        /// </summary>
        BulletRingScript currentRing;
        Rigidbody _rigidBody;
        EnemyBase myEnemy;
        ChaserEnemyScript myMovement;
        /// <summary>
        /// Starts as Searching, the enum's first member.
        /// </summary>
        ClapBackerState currentState;

        [SerializeField] float currentSpeedStore;
        [SerializeField] float currentRotSpeedStore;

        GameObject player;
        GameObject bulletRingPool;


        /// <summary>
        /// Seconds spent in Preparing. It is set back to 0 on entering Ready and in Reset.
        /// </summary>
        float timer;
        public float preparingTime = 2;

        [SerializeField] float clapbackForce;
        public float damage = 1;
        /// <summary>
        /// Set on entering Ready so that the lunge coroutine starts only once per charge.
        /// ClapBackMissedCD or Reset clears it.
        /// </summary>
        [SerializeField] bool isClappingBack;
        // Start is called before the first frame update
        void Start()
        {

            myEnemy = GetComponent<EnemyBase>();
            myMovement = GetComponent<ChaserEnemyScript>();
            _rigidBody = GetComponent<Rigidbody>();

            player = GameObject.FindGameObjectWithTag("Player");
            bulletRingPool = GameObject.FindGameObjectWithTag("RingBulletPool");


            // This overwrites the speeds Awake stored with the values current at Start.
            currentSpeedStore = myMovement.speed;
            currentRotSpeedStore = myMovement.turnSpeed;
        }

        /// <summary>
        /// Awake runs before Start and repeats the same lookups, so the references exist from
        /// activation on. It also hides the trail until a lunge begins.
        /// </summary>
        private void Awake()
        {
            myEnemy = GetComponent<EnemyBase>();
            myMovement = GetComponent<ChaserEnemyScript>();
            _rigidBody = GetComponent<Rigidbody>();

            player = GameObject.FindGameObjectWithTag("Player");
            bulletRingPool = GameObject.FindGameObjectWithTag("RingBulletPool");


            currentSpeedStore = myMovement.speed;
            currentRotSpeedStore = myMovement.turnSpeed;

            trail.SetActive(false);
        }

        // Update is called once per frame
        void Update()
        {
            // When the player object is inactive, the held ring goes back to the pool instead of
            // staying active.
            if (!player.activeInHierarchy && currentRing != null)
            {
                currentRing.gameObject.SetActive(false);
                currentRing = null;
            }

            // This runs only from Searching. The switch to Preparing at the end stops it from
            // repeating each frame while the player stays in range.
            if (myEnemy.inRange && currentState == ClapBackerState.Searching)
            {
                //Store Original Speed:
                currentSpeedStore = myMovement.speed;
                currentRotSpeedStore = myMovement.turnSpeed;

                //Stop movement:
                myEnemy.canReposition = false;
                myMovement.speed = 0;
                myMovement.turnSpeed = 0;

                //Start "charging up" shooting ring wave:
                wrapParticles.Play();
                // This is null when every pooled ring is active, and the charge then goes on
                // without a ring.
                currentRing = GetBulletRing();

                if (currentRing != null)
                {
                    currentRing.Init(myEnemy);
                }
                
                

                //Change States:
                currentState = ClapBackerState.Preparing;
            }

            switch (currentState)
            {
                case ClapBackerState.Preparing:
                    //Face the player,
                    transform.forward = player.transform.position - transform.position;

                    // The check comes before the increment. With preparingTime 2, the frame on
                    // which timer first reaches 2 only adds to it, and the next frame sets Ready
                    // and zeroes timer.
                    if (timer / preparingTime >= 1)
                    {
                        currentState = ClapBackerState.Ready;
                        timer = 0;
                    }
                    else
                    {
                        timer += Time.deltaTime;
                    }
                    break;
                case ClapBackerState.Ready:
                    if (!isClappingBack)
                    {
                        isClappingBack = true;
                        // Velocity is cleared so that the lunge impulse starts from rest.
                        _rigidBody.velocity = Vector3.zero;
                        _rigidBody.angularVelocity = Vector3.zero;
                        trail.SetActive(true);
                        // This stops every coroutine this script has running, so only the new
                        // ClapBackCD chain is active.
                        StopAllCoroutines();
                        StartCoroutine(ClapBackCD(.1f));
                    }
                    break;

            }
        }

        /// <summary>
        /// Puts the enemy back into Searching with movement, repositioning and effects restored. If
        /// myEnemy is still null, it first does the lookups Awake and Start do.
        /// </summary>
        public void Reset()
        {
            if (myEnemy == null)
            {
                myEnemy = GetComponent<EnemyBase>();
                myMovement = GetComponent<ChaserEnemyScript>();
                _rigidBody = GetComponent<Rigidbody>();

                player = GameObject.FindGameObjectWithTag("Player");
                bulletRingPool = GameObject.FindGameObjectWithTag("RingBulletPool");


                currentSpeedStore = myMovement.speed;
                currentRotSpeedStore = myMovement.turnSpeed;
            }


            //Reset values:
            myEnemy.canReposition = true;
            isClappingBack = false;
            timer = 0;

            myMovement.speed = currentSpeedStore;
            myMovement.turnSpeed = currentRotSpeedStore;

            _rigidBody.velocity = Vector3.zero;
            _rigidBody.angularVelocity = Vector3.zero;

            wrapParticles.Stop();
            trail.SetActive(false);


            //Initial State:
            currentState = ClapBackerState.Searching;
        }

        /// <summary>
        /// Scans the pool's children in order. It activates the first inactive one, which marks it
        /// as taken, and returns its BulletRingScript. It returns null if all are active.
        /// </summary>
        BulletRingScript GetBulletRing()
        {
            BulletRingScript temp = null;
            for (int i = 0; i < bulletRingPool.transform.childCount; i++)
            {
                GameObject ring = bulletRingPool.transform.GetChild(i).gameObject;

                if (!ring.activeInHierarchy)
                {
                    ring.SetActive(true);
                    temp = ring.GetComponent<BulletRingScript>();
                    break;
                }
            }

            return temp;
        }

        /// <summary>
        /// After the delay, this releases the ring, enters ClapBack, launches the body along its
        /// facing and starts the two-second miss timer.
        /// </summary>
        IEnumerator ClapBackCD(float time)
        {
            yield return new WaitForSeconds(time);

            if (currentRing != null)
            {
                currentRing.gameObject.SetActive(false);
                currentRing = null;
            }

            currentState = ClapBackerState.ClapBack;
            // ForceMode.Impulse changes velocity at once by clapbackForce divided by the body's
            // mass.
            _rigidBody.AddForce(transform.forward * clapbackForce, ForceMode.Impulse);
            StartCoroutine(ClapBackMissedCD(2f));
        }

        /// <summary>
        /// Ends a lunge two seconds after it began, returning to Searching with the stored speeds
        /// and repositioning restored. It then gives a small forward push if the player is still
        /// active.
        /// </summary>
        IEnumerator ClapBackMissedCD(float time)
        {
            yield return new WaitForSeconds(time);

            isClappingBack = false;
            currentState = ClapBackerState.Searching;

            //Reset Values:
            myMovement.speed = currentSpeedStore;
            myMovement.turnSpeed = currentRotSpeedStore;
            myEnemy.canReposition = true;


            //Try again:
            if (player.activeInHierarchy)
            {
                _rigidBody.velocity = Vector3.zero;
                // ForceMode.Force applies over one physics step, so 1400 here moves the body far
                // less than the same number as an impulse.
                _rigidBody.AddForce(transform.forward * 1400, ForceMode.Force);
                _rigidBody.angularVelocity = Vector3.zero;
            }

            wrapParticles.Stop();
            trail.SetActive(false);
        }

        public void OnTriggerEnter(Collider other)
        {
            if (other.tag == "Player")
            {
                // Leaves by deactivation alone: no explosion, drops or respawn request, unlike
                // death through EnemyBase.TakeDamage. A ring still held goes back to its pool.
                other.GetComponent<PlayerBase>().TakeDamage(damage);
                if (currentRing != null)
                {
                    currentRing.gameObject.SetActive(false);
                    currentRing = null;
                }
                this.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Phases of the clap backer. Searching comes first so that a new enemy starts in it.
    /// </summary>
    public enum ClapBackerState
    {
        Searching,
        Preparing,
        Ready,
        ClapBack
    }
}
