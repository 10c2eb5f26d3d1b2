/*
 * A reward icon that shows its quantity as "x" plus the number in the TextMeshPro text at child
 * index 1 every frame. ReapRewards gives that quantity to the player's PlayerBase according to the
 * icon's RewardType.
 */
using UnityEngine;
using TMPro;

namespace NorriRo
{
    public class RewardScript : MonoBehaviour
    {
        public RewardType reward;

        [HideInInspector]
        public int quantity = 1;

        public GameObject obj;
        private TextMeshProUGUI quantityText;

        private void Awake()
        {
            quantityText = transform.GetChild(1).GetComponent<TextMeshProUGUI>();
        }

        private void Update()
        {
            quantityText.text = "x" + quantity;
        }

        public void ReapRewards()
        {
            // GameManager and the player are looked up again on every call.
            var playerData = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>().GetPlayer().GetComponent<PlayerBase>();
            switch (reward)
            {
                case RewardType.Exp:
                    playerData.IncreaseExp(quantity);
                    break;
                case RewardType.LottoTicket:
                    playerData.lottoTicket += quantity;
                    break;
                // Ship rewards give the player nothing here.
                case RewardType.Ship:
                    break;
            }
        }
    }

    /// <summary>
    /// What a mission reward grants.
    /// </summary>
    public enum RewardType
    {
        Exp,
        LottoTicket,
        Ship
    }
}
