using System.Collections;
using UnityEngine;

namespace NorriRo
{
    public class PlayerBullet : MonoBehaviour
    {
        private GameObject player;
        private ScoreManager _scoreManager;

        public AutoClapBackColliderScript autoChainCollider;

        public float bulletSpeed;
        public float bulletDespawnTimer;
        private GameObject misslePool;


        
        public float damage;

        void Start()
        {
            player = GameObject.FindGameObjectWithTag("Player");
            misslePool = GameObject.FindGameObjectWithTag("MisslePool");
            _scoreManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<ScoreManager>();
        }

        /// <summary>
        /// Awake looks up references early for pooled bullets activated before Start runs; Start
        /// repeats them and adds the score manager.
        /// </summary>
        void Awake()
        {
            player = GameObject.FindGameObjectWithTag("Player");
            misslePool = GameObject.FindGameObjectWithTag("MisslePool");
        }

        void Update()
        {
            transform.position += transform.forward * (bulletSpeed * Time.deltaTime);
        }

        // bullet activation event handling
        public void ActivateBullet(Vector3 spawnPoint, Vector3 fwd, float dam, float spd, float despawn)
        {
            transform.position = spawnPoint;
            transform.forward = fwd;
            damage = dam;
            bulletSpeed = spd;
            bulletDespawnTimer = despawn;
            // Every activation starts a new despawn timer, and an earlier one still running can
            // disable a reused bullet early.
            StartCoroutine(Despawner(bulletDespawnTimer));
        }

        // Call when player has parried this bullet
        public void Parried()
        {
            LaunchMissle();
            // DetectAndLaunchMissle hides the bullet; disabling it here would stop the launch.
        }

        // Looks for an activatable missle and gives it the appropiate coordinates to target
        public void LaunchMissle()
        {
            // Takes the first inactive missile; if the pool is all active, no missile is launched.
            for (int i=0;i<misslePool.transform.childCount;i++)
            {
                if (!misslePool.transform.GetChild(i).gameObject.activeInHierarchy)
                {
                    // The collider is moved to the player so that, after a short delay,
                    // closestEnemy is measured from the ship.
                    autoChainCollider.transform.position = player.transform.position;
                    autoChainCollider.gameObject.SetActive(true);
                    // Delay gives the physics time to fill closestEnemy before the missile reads
                    // it.
                    StartCoroutine(DetectAndLaunchMissle(0.1f, i));
                    
                    break;
                }
            }
        }

        private IEnumerator Despawner(float time)
        {
            yield return new WaitForSeconds(time);
            gameObject.SetActive(false);
        }

        private IEnumerator DetectAndLaunchMissle(float time, int pos)
        {
            yield return new WaitForSeconds(time);
            // Another bullet may have taken the index found earlier during the delay; the next
            // inactive missile is taken then.
            while (pos < misslePool.transform.childCount - 1 && misslePool.transform.GetChild(pos).gameObject.activeInHierarchy) pos++;
            misslePool.transform.GetChild(pos).gameObject.SetActive(true);
            misslePool.transform.GetChild(pos).GetComponent<SeekerMissile>().Seek(player.transform.position, autoChainCollider.closestEnemy);
            autoChainCollider.gameObject.SetActive(false);
            // Bullet is hidden only after the coroutine ends, since disabling the object would
            // stop it.
            gameObject.SetActive(false);
        }

        // Collision event handling
        public void OnTriggerEnter(Collider other)
        {
            // Damage Enemy
            if (other.tag == "Enemy")
            {
                other.GetComponent<EnemyBase>().TakeDamage(damage);
                // Each enemy hit adds 10 points at the enemy's position.
                _scoreManager.IncrementScore(10, other.transform.position, true);
                gameObject.SetActive(false);
            }

            // What happens if the player manages to catch the bullet in their parry bubble after its made the initial parry
            else if (other.tag == "PlayerBarrier")
            {
                // A bullet caught in the barrier launches a missile but is not disabled here;
                // DetectAndLaunchMissle hides it later.
                LaunchMissle();
            }
        }
    }
}
