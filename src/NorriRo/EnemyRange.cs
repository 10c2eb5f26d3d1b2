/*
 * A trigger sphere on a child object, sized to attackRadius, that sets the parent EnemyBase's
 * inRange while the player is inside and clears it when the player leaves.
 */
using UnityEngine;

namespace NorriRo
{
    public class EnemyRange : MonoBehaviour
    {
        SphereCollider _sphereCollider;

        EnemyBase _enemyBase;

        [Header("Range Attribute")]
        public float attackRadius;

        // Start is called before the first frame update
        void Start()
        {
            _enemyBase = transform.parent.GetComponent<EnemyBase>();

            _sphereCollider = GetComponent<SphereCollider>();
            _sphereCollider.radius = attackRadius;

        }


        /// <summary>
        /// Because this is checked every physics step, a player who is already inside when the
        /// spawn fade ends is still detected. The parent lookup repeats if Start has not yet run.
        /// </summary>
        private void OnTriggerStay(Collider other)
        {
            if (_enemyBase == null)
            {
                _enemyBase = transform.parent.GetComponent<EnemyBase>();
            }

            if (_enemyBase.GetDelayCount() > 0)
            {
                return;
            }

            if (!_enemyBase.inRange && other.tag == "Player")
            {
                _enemyBase.inRange = true;
            }


        }

        /// <summary>
        /// Clears inRange even during the fade.
        /// </summary>
        private void OnTriggerExit(Collider other)
        {
            if (other.tag == "Player")
            {
                _enemyBase.inRange = false;
            }
        }
    }

}
