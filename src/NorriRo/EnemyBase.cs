/*
 * Holds an enemy's health, orb drop ranges and placement settings, and handles its death,
 * repositioning and spawn fade. When health reaches zero, TakeDamage plays a separately
 * instantiated explosion and spawns orbs from the GameManager's pools. It then deactivates the
 * object and asks the manager to respawn that type. RepositionEnemy places the enemy in a cone in
 * front of or behind the player, or in a ring around them, and starts a 1.5 s fade that
 * SpawnEffect counts down each physics step. Flags such as inRange and canReposition are written
 * here and by the other enemy scripts.
 */
using UnityEngine;
namespace NorriRo
{
    public class EnemyBase : MonoBehaviour
    {
        [Header("Enemy Settings")]
        public EnemyType type;

        public float health;
        public float damage;

        [Header("Orb Drop Settings")]
        public int minPowerOrbDrop;
        public int maxPowerOrbDrop;

        public int minExpOrbDrop;
        public int maxExpOrbDrop;

        public int minMoneyOrbDrop;
        public int maxMoneyOrbDrop;

        [Header("Respoistion Settings")]
        public EnemyRepositionStatus repositionStatus;

        public float repositionAngle = 60;
        public float repositionRadius = 40;
        public float repositionDeadZone = 30;


        [Header("Other Settings")]
        public ParticleSystem explosionParticles;

        [HideInInspector] public bool scheduledToRespawn;
        public bool canReposition = true;
        public bool canRespawn = true;
        public bool isEnemy = true;
        [HideInInspector] public bool inSpawnRadius;
        /// <summary>
        /// Starts true and is set true on death. Nothing in this class sets it false.
        /// </summary>
        [HideInInspector] public bool isDead = true;
        [HideInInspector] public bool inRange;

        GameManager manager;
        GameObject player;

        /// <summary>
        /// Seconds left of the spawn fade. While it is above 0, EnemyRange ignores the player.
        /// </summary>
        float delayCount;
        /// <summary>
        /// Cleared by the first Start or the first RepositionEnemy, whichever runs first. The first
        /// placement therefore skips the fade.
        /// </summary>
        bool startOfGame = true;

       

        public Material[] materialList;

        // Start is called before the first frame update
        void Start()
        {
            player = GameObject.FindGameObjectWithTag("Player");
            manager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();

            //Set up explosion:
            explosionParticles = Instantiate(explosionParticles, transform.parent, true);
            AudioSource exploaudio = explosionParticles.GetComponent<AudioSource>();

            if (exploaudio != null)
            {
                GameObject.FindGameObjectWithTag("GameManager").GetComponent<SoundManager>().AddToSFX(exploaudio);
            }
          
            explosionParticles.gameObject.SetActive(false);



            // If Start runs before any RepositionEnemy call, the enemy deactivates itself to wait
            // for placement. One already repositioned stays active.
            if (isEnemy && startOfGame)
            {
                gameObject.SetActive(false);
            }

            startOfGame = false;
            
            
        }


        private void FixedUpdate()
        {
            SpawnEffect();
        }

        public void TakeDamage(float damage)
        {
            health -= damage;

            // The check is <= so that overkill still counts as death, and health is then clamped
            // to 0.
            if (health <= 0)
            {
                explosionParticles.gameObject.SetActive(true);
                explosionParticles.transform.position = gameObject.transform.position;
                explosionParticles.Play();
                AudioSource exploaudio = explosionParticles.GetComponent<AudioSource>();
                if (exploaudio != null)
                {
                    exploaudio.Play();
                }

                health = 0;
                isDead = true;
                inSpawnRadius = false;


                //Generated Random Amounts:
                int powerOrbDrops = Random.Range(minPowerOrbDrop, maxPowerOrbDrop + 1);
                int expOrbDrops = Random.Range(minExpOrbDrop, maxExpOrbDrop + 1);
                int moneyOrbDrops = Random.Range(minMoneyOrbDrop, maxMoneyOrbDrop + 1);

                for (int i = 0; i < powerOrbDrops; i++)
                {
                    // This is null when the orb pool has nothing free, and that orb is skipped.
                    ItemBase powerOrb = manager.GetParryOrb();

                    if (powerOrb != null)
                    {
                        powerOrb.SpawnItem(transform.position);
                    }

                }

                for (int i = 0; i < expOrbDrops; i++)
                {
                    ItemBase expOrb = manager.GetExpOrb();

                    if (expOrb != null)
                    {
                        expOrb.SpawnItem(transform.position);
                    }


                }

                for (int i = 0; i < moneyOrbDrops; i++)
                {
                    ItemBase moneyOrb = manager.GetMoneyOrb();

                    if (moneyOrb != null)
                    {
                        moneyOrb.SpawnItem(transform.position);
                    }

                }

                // Stops shooting on enemies that carry an EnemyShooting component.
                if(GetComponent<EnemyShooting>() != null  )
                {
                    GetComponent<EnemyShooting>().canShoot = false;
                }
                


                // The enemy is deactivated before the manager is asked for a respawn of the same
                // type.
                gameObject.SetActive(false);
                manager.RespawnEnemy(type);

            }
        }

        public void OnTriggerEnter(Collider other)
        {
            if (other.tag == "EnemySpawnRadius")
            {
                inSpawnRadius = true;
            }

            if (other.tag == "Enemy")
            {
                // Damage applies only when the centres are closer than the other collider's bounds
                // extents, which is half its box diagonal. Each enemy of the pair receives this
                // callback and makes its own test.
                if ((other.transform.position - transform.position).magnitude < other.bounds.extents.magnitude)
                {
                    TakeDamage(1);
                    other.GetComponent<EnemyBase>().TakeDamage(1);
                }


            }

            
        }

        public void OnTriggerExit(Collider other)
        {
            if (other.tag == "EnemySpawnRadius")
            {
                inSpawnRadius = false;
            }
        }

        public void RepositionEnemy()
        {


            // If the player reference is missing or inactive, it is fetched again through the
            // GameManager before placing.
            if(player == null || !player.activeInHierarchy)
            {
                player = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>().GetPlayer();
            }


            if (repositionStatus == EnemyRepositionStatus.Front)
            {
                //Get Random angle within reposition angle:
                float sideAngle = repositionAngle / 2;
                float randAngle = Random.Range(-sideAngle, sideAngle);
                Vector3 spawnVector = Quaternion.Euler(0, randAngle, 0) * player.transform.forward * repositionRadius;

                transform.position = player.transform.position + spawnVector;
            }
            else if (repositionStatus == EnemyRepositionStatus.Behind)
            {
                //Get Random angle within reposition angle:
                float sideAngle = repositionAngle / 2;
                float randAngle = Random.Range(-sideAngle, sideAngle);
                Vector3 spawnVector = Quaternion.Euler(0, randAngle, 0) * player.transform.forward * repositionRadius;

                // Subtracting the same vector mirrors the cone to behind the player.
                transform.position = player.transform.position - spawnVector;
            }
            else if (repositionStatus == EnemyRepositionStatus.Around)
            {
                Vector3 playerPos = player.transform.position;

                float xPos = Random.Range(-repositionRadius, repositionRadius);
                float zPos = Random.Range(-repositionRadius, repositionRadius);

                // The direction comes from a random XZ point normalized. The distance is drawn
                // separately, between the dead zone and the radius, for example between 30 and 40.
                Vector3 coord = new Vector3(xPos, 0, zPos).normalized;

                float randRad = Random.Range(repositionDeadZone, repositionRadius);

                coord = coord * randRad;
                // Keeps the player's height and offsets only X and Z.
                Vector3 newPos = new Vector3(playerPos.x + coord.x, playerPos.y, playerPos.z + coord.z);

                transform.position = newPos;
            }

            // The first placement skips the fade, and every later one starts the 1.5 s delay.
            if (startOfGame)
            {
                startOfGame = false;
            }
            else
            {
                delayCount = 1.5f;
            }
           

        }

        public void SelfDestruct()
        {
            TakeDamage(health);
        }

        /// <summary>
        /// Places the enemy with the given status instead of repositionStatus. It does nothing when
        /// the player is inactive. Around moves nothing but still starts the fade delay.
        /// </summary>
        public void RepositionEnemy(EnemyRepositionStatus status)
        {
            if (!player.activeInHierarchy) { return; }



            if (status == EnemyRepositionStatus.Front)
            {
                //Get Random angle within reposition angle:
                float sideAngle = repositionAngle / 2;
                float randAngle = Random.Range(-sideAngle, sideAngle);
                Vector3 spawnVector = Quaternion.Euler(0, randAngle, 0) * player.transform.forward * repositionRadius;

                transform.position = player.transform.position + spawnVector;
            }
            else if (status == EnemyRepositionStatus.Behind)
            {
                //Get Random angle within reposition angle:
                float sideAngle = repositionAngle / 2;
                float randAngle = Random.Range(-sideAngle, sideAngle);
                Vector3 spawnVector = Quaternion.Euler(0, randAngle, 0) * player.transform.forward * repositionRadius;

                transform.position = player.transform.position - spawnVector;
            }

            delayCount = 1.5f;
        }

        /// <summary>
        /// EnemyRange reads this to ignore the player while the spawn fade runs.
        /// </summary>
        public float GetDelayCount()
        {
            return delayCount;
        }

        /// <summary>
        /// For enemies only, this drives _BlendValue on the first child's renderer at delayCount
        /// times 3. It falls from 4.5 to 0 over the 1.5 s delay and is held at 0 afterwards.
        /// </summary>
        void SpawnEffect()
        {

            if (isEnemy)
            {
                if (delayCount > 0)
                {
                    transform.GetChild(0).GetComponent<Renderer>().material.SetFloat("_BlendValue", delayCount * 3);
                    // Called from FixedUpdate, where Time.deltaTime returns the fixed step.
                    delayCount -= Time.deltaTime;
                }
                else
                {
                    transform.GetChild(0).GetComponent<Renderer>().material.SetFloat("_BlendValue", 0);
                }
            }

        }

    }

    /// <summary>
    /// Kind of enemy, used to count kills per kind for the missions.
    /// </summary>
    public enum EnemyType
    {
        Static,
        Seeker,
        Laser,
        Charger,
        Bomber,
        Spiral
    }

    /// <summary>
    /// Where a repositioned enemy is placed relative to the player.
    /// </summary>
    public enum EnemyRepositionStatus
    {
        Front,
        Behind,
        Around
    }
}
