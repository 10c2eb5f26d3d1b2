using UnityEngine;

namespace NorriRo
{
    /// <summary>
    /// Moves an enemy away whenever it leaves the spawn radius and EnemyBase allows a reposition.
    /// This runs every frame, with no cooldown.
    /// </summary>
    public class StallerEnemy : MonoBehaviour
    {
        private EnemyBase _enemyBase;

        // Start is called before the first frame update
        void Start()
        {
            _enemyBase = this.GetComponent<EnemyBase>();
        }

        // Update is called once per frame
        void Update()
        {
            if (!_enemyBase.inSpawnRadius)
            {
                if (_enemyBase.canReposition)
                {
                    _enemyBase.RepositionEnemy();
                }
            }
        }
    }
}
