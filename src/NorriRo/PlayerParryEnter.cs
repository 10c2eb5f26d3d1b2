/*
 * Drives the parry HUD ring and gauge. The gauge fills as the player's parryPowerGuage divided by
 * parries2LowTeir, and a full gauge pulses the ring in cyan. The ring turns red while an enemy
 * bullet is inside the trigger and goes back to its start colour on exit.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NorriRo
{
    public class PlayerParryEnter : MonoBehaviour
    {
        Color startColor;

        PlayerBase player;

        Image ring;
        Image gauge;

        // Start is called before the first frame update
        void Start()
        {
            // The gauge and ring are the first two children of this object's fifth child, and the
            // player script sits on the parent.
            gauge = transform.GetChild(4).GetChild(0).GetComponent<Image>();
            ring = transform.GetChild(4).GetChild(1).GetComponent<Image>();
            startColor = ring.color;

            player = transform.parent.GetComponent<PlayerBase>();
        }

        // Update is called once per frame
        void Update()
        {
            gauge.fillAmount = player.parryPowerGuage / player.parries2LowTeir;

            if (gauge.fillAmount >= 1)
            {
                // The alpha follows sin(Time.time) clamped to 0.4–1, so for half of each cycle of
                // about 6.3 seconds it rests at 0.4.
                Color myCol = new Color(0, 1, 1, Mathf.Clamp(Mathf.Sin(Time.time), 0.4f, 1f));

                ring.color = myCol;
            }
            else if (!ring.color.Equals(Color.red))
            {
                // Below full the pulse gives way to the ring's start colour; a bullet's red stays
                // until it leaves.
                ring.color = startColor;
            }
        }

        /// <summary>
        /// Any collider leaving restores the start colour, even while the gauge is full.
        /// </summary>
        void OnTriggerExit()
        {
            ring.color = startColor;
        }
        private void OnTriggerStay(Collider other)
        {
            if (other.tag == "Bullet" || other.tag == "Enemy")
            {
                if (other.GetComponent<EnemyBullet>() != null)
                {
                    ring.color = Color.red;
                }
            }

        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.tag == "Bullet" || other.tag == "Enemy")
            {
                if (other.GetComponent<EnemyBullet>() != null)
                {
                    ring.color = Color.red;
                }
            }


        }
    }
}
