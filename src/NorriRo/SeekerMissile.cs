/*
 * Missile that, once Seek is called, turns its up axis toward a target every frame and pushes
 * along it. On touching that same target, and only if it is Enemy-tagged, it deals one damage,
 * stops and deactivates itself.
 */
using UnityEngine;

namespace NorriRo
{
    public class SeekerMissile : MonoBehaviour
    {
        public float speed;

        private GameObject target;

        private Rigidbody rigid;

        private bool isSeeking;

        Vector3 startPos = Vector3.zero;
        // Start is called before the first frame update
        void Start()
        {
            rigid = GetComponent<Rigidbody>();
        }

        private void Awake()
        {
            rigid = GetComponent<Rigidbody>();
            // Starts at rest, so it is still before Seek is called.
            rigid.velocity = Vector3.zero;
        }

        // Update is called once per frame
        void Update()
        {
            if (isSeeking)
            {
                // set up
                Vector3 dir = target.transform.position - transform.position;
                // The up axis is re-aimed every frame, so the force bends toward a moving target.
                transform.up = dir.normalized;

                rigid.AddForce(transform.up * speed);

            }
        }

        public void Seek(Vector3 srtPos, GameObject tar)
        {
            startPos = srtPos;
            // Seek places the missile as well as arming it, so it can be re-armed after
            // deactivation.
            transform.position = srtPos;
            target = tar;
            isSeeking = true;
        }

        private void OnTriggerEnter(Collider other)
        {
            // Contacts with anything other than the current target are ignored.
            if (other.gameObject == target)
            {
                if (other.tag == "Enemy")
                {


                    target.GetComponent<EnemyBase>().TakeDamage(1);

                    isSeeking = false;

                    rigid.velocity = Vector3.zero;
                    // Deactivated rather than destroyed.
                    gameObject.SetActive(false);

                }
            }
        }
    }
}
