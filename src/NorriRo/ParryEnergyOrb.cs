/*
 * A collectible orb that rolls a parry energy amount between the parent OrbManager's bounds and
 * scales its body to match. Awake rolls first and Start rolls again, replacing Awake's value. When
 * ItemBase flags that it has arrived, the orb adds the energy to the player's parry gauge and
 * hides itself. The player is looked up only if one tagged "Player" exists, so _playerBase may
 * stay null.
 */
using UnityEngine;

namespace NorriRo {
    public class ParryEnergyOrb : MonoBehaviour
    {
        OrbManager _parryManager;
        ItemBase _itemBase;
        PlayerBase _playerBase;

        GameObject body;

        int parryEnergy;

        // Start is called before the first frame update
        void Start()
        {
            _parryManager = transform.parent.GetComponent<OrbManager>();
            _itemBase = GetComponent<ItemBase>();
            // Start and Awake both guard against a missing player.
            if (GameObject.FindGameObjectsWithTag("Player").Length > 0) {
                _playerBase = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerBase>();
            }

            body = transform.GetChild(0).gameObject;

            // This roll replaces Awake's value, and the scale below is recomputed from it.
            parryEnergy = Random.Range(_parryManager.minValue, _parryManager.maxValue);

            int diff = parryEnergy - _parryManager.minValue;
            int maxDiff = _parryManager.maxValue - _parryManager.minValue;

            // The divisor is at least 1, so equal bounds give a weight of 0. Bounds 2 and 6 with
            // energy 4 give 0.5.
            float weight = (float)diff / Mathf.Max(maxDiff, 1);

            float scale = Mathf.Lerp(_parryManager.minOrbScale, _parryManager.maxOrbScale, weight);

            body.transform.localScale = new Vector3(scale, scale, scale);
            
        }

        void Awake()
        {
            _parryManager = transform.parent.GetComponent<OrbManager>();
            _itemBase = GetComponent<ItemBase>();
            if (GameObject.FindGameObjectsWithTag("Player").Length > 0) {
                _playerBase = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerBase>();
            }

            body = transform.GetChild(0).gameObject;

            parryEnergy = Random.Range(_parryManager.minValue, _parryManager.maxValue);

            int diff = parryEnergy - _parryManager.minValue;
            int maxDiff = _parryManager.maxValue - _parryManager.minValue;

            float weight = (float)diff / Mathf.Max(maxDiff, 1);

            float scale = Mathf.Lerp(_parryManager.minOrbScale, _parryManager.maxOrbScale, weight);

            body.transform.localScale = new Vector3(scale, scale, scale);
        }

        // Update is called once per frame
        void Update()
        {
            if (_itemBase.reachedTraget)
            {
                // Needs _playerBase, which is set only if a player existed when Awake or Start
                // ran.
                AddParryEnergy();
                this.gameObject.SetActive(false);
            }
        }

        void AddParryEnergy() { _playerBase.IncreaseParryPowerGauge(parryEnergy); }
        /// <summary>
        /// Passes an explicit amount to the gauge instead of the rolled value.
        /// </summary>
        void AddParryEnergy(float amount) { _playerBase.IncreaseParryPowerGauge(amount); }
    }
}
