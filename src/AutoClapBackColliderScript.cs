/*
 * Tracks the nearest and the farthest enemy that enter this object's trigger, measured from the
 * object tagged "Player", and lets callers launch a time-slowed counterattack at either one.
 * OnTriggerEnter fills the two public fields, AttackClosest and AttackFarthest read them, and
 * ResetEnemies clears them so a new comparison can start. Start must run before an attack, because
 * it caches the player components that the attack methods use.
 */
using UnityEngine;
using NorriRo;

public class AutoClapBackColliderScript : MonoBehaviour
{
    GameObject player;

    PlayerBase _playerScript;
    PlayerMovement _playerMovement;

    /// <summary>
    /// Both fields are set only in OnTriggerEnter, using distances at the moment each enemy enters.
    /// They are not re-sorted as enemies move and stay set until ResetEnemies runs.
    /// </summary>
    public GameObject closestEnemy;
    public GameObject fartherstEnemy;

    void Start()
    {
        player = GameObject.FindGameObjectWithTag("Player");
        _playerScript = player.GetComponent<PlayerBase>();
        _playerMovement = player.GetComponent<PlayerMovement>();
    }

    void Awake()
    {
        player = GameObject.FindGameObjectWithTag("Player");
    }

    void Update()
    {

    }

    public void AttackFarthest()
    {
        if (fartherstEnemy != null)
        {
            // Nothing is cleared after the attack, so calling it again hits the same enemy until
            // ResetEnemies runs.
            _playerScript.ParrySlowTimeDown();
            _playerMovement.ClapBack(fartherstEnemy);
        }
    }

    public void AttackClosest()
    {
        if (closestEnemy != null)
        {
            _playerScript.ParrySlowTimeDown();
            _playerMovement.ClapBack(closestEnemy);
        }
    }

    public void ResetEnemies()
    {
        closestEnemy = null;
        fartherstEnemy = null;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Enemy" && other.gameObject.activeInHierarchy)
        {
            // The first enemy to enter fills both empty slots, so with a single enemy both attacks
            // target it.
            if(closestEnemy == null)
            {
                closestEnemy = other.gameObject;
            }

            if(fartherstEnemy == null)
            {
                fartherstEnemy = other.gameObject;
            }

            // Squared lengths order distances the same way as real lengths. Example: with the
            // player at the origin, a closest enemy at (3,0,0) gives 9 and a newcomer at (1,0,1)
            // gives 2, so the newcomer becomes closest.
            var cDist = player.transform.position - closestEnemy.transform.position;
            var fDist = player.transform.position - fartherstEnemy.transform.position;
            var oDist = player.transform.position - other.transform.position;

            // The comparisons are strict, so on a tie the earlier enemy keeps its slot.
            if (oDist.sqrMagnitude > fDist.sqrMagnitude && other.gameObject != fartherstEnemy)
            {
                fartherstEnemy = other.gameObject;
            }

            if (oDist.sqrMagnitude < cDist.sqrMagnitude && other.gameObject != closestEnemy)
            {
                closestEnemy = other.gameObject;
            }
        }
    }
}
