using UnityEngine;

namespace NorriRo
{
    /// <summary>
    /// Enemy that turns toward the player each frame, steers around one nearby enemy and can
    /// reposition after a cooldown.
    /// </summary>
    public class ChaserEnemyScript : MonoBehaviour
    {
        // Getting the player game object
        private GameObject player;

        // Getting the current enemy we're looking at
        private EnemyBase _enemyBase;

        // Getting the reposition cooldown
        public float repositionCD;

        // Getting how fast the enemy turns
        public float turnSpeed;

        // getting the speed of the enemy
        public float speed;

        // Bool to know whether or not to turn off the enemy movement
        public bool waitToTrack;

        // Getting the enemy game object
        GameObject obstacle;

        // The timer for repositioning
        float repositionTimer = 0;

        // Getting a safe distance
        float safeDist = 7.5f;

        // Start is called before the first frame update
        void Start()
        {
            // Getting the player game object by looking for its unique tag
            player = GameObject.FindGameObjectWithTag("Player");

            // Getting the enemy base component
            _enemyBase = GetComponent<EnemyBase>();

            // Setting the original enemy direction
            // Set the game object in the right postition
            transform.forward = new Vector3(0, 0, 1);
        }

        // Update is called once per frame
        void Update()
        {
            // Checking if the enemy hasnt got any stun left
            if(_enemyBase.GetDelayCount() <= 0)
            {
                // Checking if the enemy can reposition
                if(!_enemyBase.inSpawnRadius && _enemyBase.canReposition)
                {
                    // Incrementing the reposition timer
                    repositionTimer += Time.deltaTime;

                    // Checking if the cd timer is reached
                    if(repositionTimer >= repositionCD)
                    {
                        // The timer only counts while outside the spawn radius and is reset after
                        // each reposition.
                        _enemyBase.RepositionEnemy();
                        repositionTimer = 0;
                    }
                }

                // Checking if there is another enemy near by
                if (obstacle)
                {
                    // If there is, avoid that enemy
                    Avoid(obstacle.transform, safeDist);
                }

                // Go towards our players position
                StalkPlayer();

                // Making sure the enemy doesnt fly around
                transform.position = new Vector3(transform.position.x, player.transform.position.y, transform.position.z);
            }
        }

        // Detects the nearest enemy
        private void OnTriggerStay(Collider col)
        {
            // Checking if the object its colliding with is an enemy and if the enemy is the target
            if(col.tag == "Enemy")
            {
                // Keeps the current obstacle until Avoid clears it, so a newer nearby enemy does
                // not take its place.
                if (obstacle == col.gameObject)
                    return;

                // Get the vector that points from enemy toward that other enemy
                Vector3 enemyDirection = col.transform.position - transform.position;

                // Get the distance between those two enemies
                float distance = enemyDirection.magnitude;

                // Check if the enemies are close enough to each other and if this enemy is facing the other enemy
                if (distance < safeDist && Vector3.Dot(enemyDirection, transform.forward) > 0)
                {

                    // If so, set the enemy as an obstacle
                    obstacle = col.gameObject;
                }
            }
        }

        // This causes the enemy to avoid other enemies
        private void Avoid(Transform target, float safeDistance)
        {
            // Get the vector that points from me to target
            Vector3 direction = target.transform.position - transform.position;

            // Get the enemy distance between that other enemy
            float distance = direction.magnitude;

            // Checking if this enemy distance is too far away from the nearest enemy
            if(distance > safeDist)
            {
                // clear the nearest enemy record in memory
                obstacle = null;

                // Beyond safeDist the avoidance turn factor (1 - distance/safeDist) would go
                // negative, so the obstacle is dropped.
                return;
            }
            
            // Checking if the nearest enemy is behind this enemy
            if (Vector3.Dot(direction, transform.forward) < 0)
            {
                // clear the nearest enemy record in memory
                obstacle = null;
                
                // Enemies behind this one are ignored, matching the forward check used when they
                // were picked.
                return;
            }

            // Get the left direction of that target
            Vector3 targetLeft = Vector3.Cross(direction, new Vector3(0, 1, 0));
            // Cross with world up gives a horizontal perpendicular; a zero direction would
            // normalize to zero.
            targetLeft.Normalize();

            // Get the dot product result between forward of me and his direction
            float dot = Vector3.Dot(transform.forward, direction);

            // Get the dot product result between forward of me and his left
            float dot2 = Vector3.Dot(transform.forward, targetLeft);

            // Check if his left is on my right
            if (dot2 > 0)
            {
                // Turn left
                transform.Rotate(0, turnSpeed * Time.deltaTime * -1 * (1 - (distance / safeDist)) * 4.5f, 0);
                // Local quaternion z is not an angle; this compares it with 15 degrees in radians,
                // about 0.26, to roughly cap the tilt.
                if(transform.GetChild(0).transform.localRotation.z < 15.0f * (Mathf.PI / 180f))
                {
                    transform.GetChild(0).transform.Rotate(0, 0, 0.1f);
                }
            }
            else if (dot2 < 0)
            {
                // Turn right
                transform.Rotate(0, turnSpeed * Time.deltaTime * 1 * (1 - (distance / safeDist)) * 4.5f, 0);
                if (transform.GetChild(0).transform.localRotation.z > -15.0f * (Mathf.PI / 180f))
                {
                    transform.GetChild(0).transform.Rotate(0, 0, -0.1f);
                }
            }

            // Closer obstacles give stronger turns and pushes: at half of safeDist, the factor is
            // 0.5.
            transform.position += (transform.forward * speed * Time.deltaTime * 0.2f * (1 - (distance / safeDist)));
        }

        // Function to make the enemy chase the player
        private void StalkPlayer()
        {
            // Checking if the enemy was told to wait before they start to track the player
            if (waitToTrack)
            {
                // Get the vector that points from the enemy toward the player
                Vector3 direction = player.transform.position - transform.position;

                // Get the distance between the enemy and the player
                float distance = direction.magnitude;

                // Checking if the player is still too far away
                if (distance > 10f * 9f)
                {
                    // Held enemies stay still until the player is within 90 units.
                    return;
                }
            }

            // Get the vector that points from me to the player
            Vector3 playerDirection = player.transform.position - transform.position;

            // Get the distance between me and the player
            float distance2 = playerDirection.magnitude;

            // Normalize the direction
            playerDirection.Normalize();

            // Get the left direction of that player
            Vector3 playerLeft = Vector3.Cross(playerDirection, new Vector3(0, 1, 0));
            // If the player is straight above or below, the cross is zero and dot2 is 0, so only
            // the tilt levelling runs.
            playerLeft.Normalize();

            // Get the dot product result between forward of me and his direction
            float dot = Vector3.Dot(transform.forward, playerDirection);

            // Get the dot product result between forward of me and his left
            float dot2 = Vector3.Dot(transform.forward, playerLeft);

            // The result is not used for movement.
            float tempMovement = dot / distance2;

            tempMovement = Mathf.Acos(tempMovement);
            // Pushes the turn each frame, at turnSpeed degrees per second, with no dead zone, so
            // the enemy keeps weaving around the player's direction.
            tempMovement = tempMovement * 180 / (Mathf.PI * 2.0f);

            // Check if his left is on my right
            if (dot2 > 0)
            {
                // Turn left
                transform.Rotate(0, turnSpeed * Time.deltaTime * 1, 0);
                if (transform.GetChild(0).transform.localRotation.z > -15.0f * (Mathf.PI / 180f))
                {
                    transform.GetChild(0).transform.Rotate(0, 0, -0.1f);
                }
            }
            else if (dot2 < 0)
            {
                // Turn right
                transform.Rotate(0, turnSpeed * Time.deltaTime * -1, 0);
                if (transform.GetChild(0).transform.localRotation.z < 15.0f * (Mathf.PI / 180f))
                {
                    transform.GetChild(0).transform.Rotate(0, 0, 0.1f);
                }
            }
            else
            {
                // making sure the tilt is leveled out
                transform.GetChild(0).transform.Rotate(0, 0, -transform.GetChild(0).transform.localRotation.z / 100.0f);
            }

            // Move forward
            transform.position += (transform.forward * speed * Time.deltaTime);
        }
    }
}
