using UnityEngine;

namespace NorriRo
{
    /// <summary>
    /// Ring of enemy bullets spun around an enemy; the bullets are children, so spinning the ring
    /// carries them around.
    /// </summary>
    public class BulletRingScript : MonoBehaviour
    {
        // Getting the spawner scirpt that spawns this bullet ring gameobject
        public EnemyBase enemy;

        // Adding the bullet gameobject
        public GameObject bullet;
        /// <summary>
        /// Must be above zero, since the spacing is 360 divided by this count.
        /// </summary>
        public int numOfBullets = 6;

        // Setting the radius to be 10 by default
        public float radius = 10.0f;

        // How fast the bullet spawner will turn
        public float rotSpeed = 200;

        // True is clockwise and false is counter clockwise
        public bool clockWise = true;

        // Start is called before the first frame update
        void Start()
        {
            // Creating a bunch of bullet game objects and making them a child of the bullet ring game object
            for (int i = 0; i < numOfBullets; i++)
            {
                // All bullets must be created before Init, which reads children by index.
                GameObject temp = Instantiate(bullet, transform.position, Quaternion.identity);
                temp.transform.parent = gameObject.transform;
            }

            // Initalizing the bullets
            Init();

            // Starting off disabled
            gameObject.SetActive(false);
        }

        // Update is called once per frame
        void Update()
        {
            // Checking if enemy is null
            if (enemy == null || enemy.isDead)
                gameObject.SetActive(false);

            // Getting the bullet ring's rotation
            Vector3 rotation = transform.rotation.eulerAngles;

            // Spinning the bullet ring
            transform.rotation = Quaternion.Euler(rotation.x, (rotation.y + ((clockWise ? rotSpeed : -rotSpeed) * Time.deltaTime)), rotation.z);
        }

        // Function to initiate the bullets
        public void Init()
        {
            // Getting the angles where the bullets will be spaced out
            float bulletAngle = 360.0f / numOfBullets;

            // Initalizing a number of ugamobject's positions to form a ring
            for (int i = 0; i < numOfBullets; i++)
            {
                // Getting the bullet filed out at that point
                GameObject currentBullet = transform.GetChild(i).gameObject;

                // Getting that bullets position
                currentBullet.transform.position = ((Quaternion.Euler(0, bulletAngle * i, 0) * new Vector3(0, 0, radius)) + transform.position);
            }
        }

        /// <summary>
        /// Expects the ring to already have at least numOfBullets children with EnemyBullet, so it
        /// should only be called after Start has run.
        /// </summary>
        public void Init(EnemyBase parentEnemy)
        {
            // Initalizing the enemy that spawned the bullet ring
            enemy = parentEnemy;

            // Initalizing the bullet ring at the same position as the parent enemy
            transform.position = parentEnemy.transform.position;

            // Getting the angles where the bullets will be spaced out
            float bulletAngle = 360.0f / numOfBullets;

            // Initalizing a number of ugamobject's positions to form a ring
            for (int i = 0; i < numOfBullets; i++)
            {
                // Getting the bullet filed out at that point
                EnemyBullet currentBullet = transform.GetChild(i).GetComponent<EnemyBullet>();

                // Initalizing the bullet ring's parent enemy like the bullet ring's enemy
                currentBullet.enemy = parentEnemy;

                // Getting that bullets position
                currentBullet.transform.position = ((Quaternion.Euler(0, bulletAngle * i, 0) * new Vector3(0, 0, radius)) + transform.position);

                // Activating the bullet it is at
                currentBullet.gameObject.SetActive(true);
            }
        }

        // Initalize the bullet ring radius and rotation speed radius and rotation speed
        public void Init(EnemyBase parentEnemy, float rad, float rotSpd)
        {
            // Initalizing the radius and rot speed
            radius = rad;
            // Ring spacing: 6 bullets at radius 10 sit 60 degrees apart, each 10 units from the
            // enemy.
            rotSpeed = rotSpd;

            // Initalizing the enemy that spawned the bullet ring
            enemy = parentEnemy;

            // Initalizing the bullet ring at the same position as the parent enemy
            transform.position = parentEnemy.transform.position;

            // Getting the angles where the bullets will be spaced out
            float bulletAngle = 360.0f / numOfBullets;

            // Initalizing a number of ugamobject's positions to form a ring
            for (int i = 0; i < numOfBullets; i++)
            {
                // Getting the bullet filed out at that point
                EnemyBullet currentBullet = transform.GetChild(i).GetComponent<EnemyBullet>();

                // Initalizing the bullet ring's parent enemy like the bullet ring's enemy
                currentBullet.enemy = parentEnemy;

                // Getting that bullets position
                currentBullet.transform.position = ((Quaternion.Euler(0, bulletAngle * i, 0) * new Vector3(0, 0, radius)) + transform.position);

                // Activating the bullet it is at
                currentBullet.gameObject.SetActive(true);
            }
        }
    }
}
