/*
 * Gives the player experience when this orb finishes being pulled in. Awake and Start each read
 * the value range and the scale range from the OrbManager on the parent, roll an experience amount
 * inside that range and scale the first child to match, so a larger amount gives a larger orb.
 * Update watches the reachedTraget flag on the ItemBase on the same object. When it turns true,
 * the amount goes to the player's PlayerBase, the ScoreManager refreshes its stats, and the orb
 * deactivates itself.
 */
using UnityEngine;

namespace NorriRo
{
    public class ExpOrb : MonoBehaviour
    {
        private OrbManager _expManager;
        private ItemBase _itemBase;
        private PlayerBase _playerBase;
        private GameManager _gameManager;
        private GameObject body;
        private int exp;

        // Start is called before the first frame update
        void Start()
        {
            _expManager = this.transform.parent.GetComponent<OrbManager>();
            _itemBase = this.GetComponent<ItemBase>();
            if (GameObject.FindGameObjectsWithTag("Player").Length > 0)
            {
                _playerBase = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerBase>();
            }
            // Only Start looks up the GameManager, which AddExpEnergy needs.
            _gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            body = this.transform.GetChild(0).gameObject;

            //set exp between range
            exp = Random.Range(_expManager.minValue, _expManager.maxValue + 1);

            //set size base on range too 

            #region exp orb size proportional scale
            int deviation = exp - _expManager.minValue;
            // Mathf.Max keeps the divisor at least 1. When minValue equals maxValue, the deviation
            // is 0 and the orb takes minOrbScale. For example, with a range of 1 to 5 and exp of
            // 3, lerpValue is 2/4 = 0.5, so the scale sits midway between minOrbScale and
            // maxOrbScale.
            int threshold = _expManager.maxValue - _expManager.minValue;
            float lerpValue =  (float)deviation / Mathf.Max(threshold, 1);
            float orbProportionalScale = Mathf.Lerp(_expManager.minOrbScale, _expManager.maxOrbScale, lerpValue);
            body.transform.localScale = new Vector3(orbProportionalScale, orbProportionalScale, orbProportionalScale);
            #endregion
        }

        /// <summary>
        /// Awake runs before Start and also rolls exp. Start's roll replaces it. Like Start, Awake
        /// looks the player up only when one exists.
        /// </summary>
        void Awake()
        {
            _expManager = this.transform.parent.GetComponent<OrbManager>();
            _itemBase = this.GetComponent<ItemBase>();
            if (GameObject.FindGameObjectsWithTag("Player").Length > 0)
            {
                _playerBase = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerBase>();
            }

            body = this.transform.GetChild(0).gameObject;

            //set exp between range
            exp = Random.Range(_expManager.minValue, _expManager.maxValue + 1);

            //set size base on range too 

            #region exp orb size proportional scale
            int deviation = exp - _expManager.minValue;
            int threshold = _expManager.maxValue - _expManager.minValue;
            float lerpValue = (float)deviation / Mathf.Max(threshold, 1);
            float orbProportionalScale = Mathf.Lerp(_expManager.minOrbScale, _expManager.maxOrbScale, lerpValue);
            body.transform.localScale = new Vector3(orbProportionalScale, orbProportionalScale, orbProportionalScale);
            #endregion
        }


        // Update is called once per frame
        void Update()
        {
            // reachedTraget stays true until ItemBase.SpawnItem clears it. Deactivating the orb
            // right after the payout stops Update from paying again on every later frame.
            if (_itemBase.reachedTraget)
            {
                AddExpEnergy();
                this.gameObject.SetActive(false);
            }
        }

        private void AddExpEnergy()
        {
            _playerBase.IncreaseExp(exp);
            _gameManager.GetComponent<ScoreManager>().UpdateStats();
        }
    }
}
