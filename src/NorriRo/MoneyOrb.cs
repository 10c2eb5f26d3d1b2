/*
 * A collectible orb whose money value is rolled at random and whose size shows where that value
 * falls between the parent OrbManager's bounds. When ItemBase flags that it has arrived, it pays
 * out and hides itself. Awake sets up a looping legacy rotate animation and rolls a value and
 * scale; Start rolls again, replacing Awake's value. The player and the GameManager are found by
 * tag. OrbManager is the data holder both orb types read from their parent.
 */
using UnityEngine;

namespace NorriRo {
    public class MoneyOrb : MonoBehaviour
    {
        OrbManager _moneyManager;
        ItemBase _itemBase;
        PlayerBase _playerBase;
        GameManager _gameManager;

        GameObject body;

        int money;

        public AnimationClip animClip;
        Animation anim;

        // Start is called before the first frame update
        void Start()
        {
            _moneyManager = transform.parent.GetComponent<OrbManager>();
            _itemBase = GetComponent<ItemBase>();
            _playerBase = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerBase>();
            _gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();

            body = transform.GetChild(0).gameObject;

            // Random.Range with ints excludes the maximum, so bounds 5 and 10 give 5 to 9.
            money = Random.Range(_moneyManager.minValue, _moneyManager.maxValue);

            int diff = money - _moneyManager.minValue;
            int maxDiff = _moneyManager.maxValue - _moneyManager.minValue;

            // If minValue equals maxValue the divisor is kept at 1, so the weight is 0, not NaN.
            float weight = (float)diff / Mathf.Max(maxDiff, 1);

            // Example: bounds 5 and 10 with money 7 give a weight of 0.4, so the scale is 40% of
            // the way from minOrbScale to maxOrbScale.
            float scale = Mathf.Lerp(_moneyManager.minOrbScale, _moneyManager.maxOrbScale, weight);
            body.transform.localScale = new Vector3(scale, scale, scale);
        }

        void Awake()
        {
            _moneyManager = transform.parent.GetComponent<OrbManager>();
            _itemBase = GetComponent<ItemBase>();
            _playerBase = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerBase>();
            

            body = transform.GetChild(0).gameObject;

            if (body.GetComponent<Animation>() == null)
            {
                body.AddComponent<Animation>();
            }
            anim = body.GetComponent<Animation>();
            // The Animation component only plays legacy clips.
            animClip.legacy = true;
            anim.AddClip(animClip, "Rotate");
            anim["Rotate"].wrapMode = WrapMode.Loop;
            anim.Play("Rotate");

            money = Random.Range(_moneyManager.minValue, _moneyManager.maxValue);

            int diff = money - _moneyManager.minValue;
            int maxDiff = _moneyManager.maxValue - _moneyManager.minValue;

            float weight = (float)diff / Mathf.Max(maxDiff, 1);

            float scale = Mathf.Lerp(_moneyManager.minOrbScale, _moneyManager.maxOrbScale, weight);
            body.transform.localScale = new Vector3(scale, scale, scale);
        }

        void Enable()
        {
            body.GetComponent<Animation>()["Rotate"].wrapMode = WrapMode.Once;
            body.GetComponent<Animation>().Play("Rotate");
        }

        // Update is called once per frame
        void Update()
        {
            // Payment happens only while the player is active, but the orb is hidden either way.
            if (_itemBase.reachedTraget)
            {
                if (_playerBase.gameObject.activeInHierarchy)
                {
                    // The tier level is added before multiplying. For example, money 7, teirLvl 2
                    // and a multiplier of 2 add 18. Each orb also adds 15 to the score.
                    _playerBase.currency += (money + _gameManager.teirLvl) * ImmortalGameManager.GM.moneyMultipler;
                    _gameManager.GetComponent<ScoreManager>().IncrementScore(15, false);
                }
                // Deactivating the orb stops Update, so the payout happens only once.
                this.gameObject.SetActive(false);
            }
        }
    }
}

/// <summary>
/// Value and scale bounds placed on the orbs' parent object and read by both orb types. minValue is
/// inclusive and maxValue exclusive.
/// </summary>
public class OrbManager : MonoBehaviour
{
    public int minValue;
    public int maxValue;

    public float minOrbScale;
    public float maxOrbScale;
}
