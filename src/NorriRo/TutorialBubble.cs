/*
 * Tutorial trigger that waits for an enemy bullet to stay inside it. If the TutorialManager is not
 * active and enabled, the bubble simply removes itself. Otherwise, while the tap tutorial is
 * unfinished, it freezes time, turns on the tap system and removes itself, and PlayerParryBarrier
 * later resets the time scale to 1 once the slides end.
 */
using UnityEngine;

namespace NorriRo
{
    public class TutorialBubble : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        private void OnTriggerStay(Collider other)
        {
            if (other.tag == "Bullet")
            {
                if (other.GetComponent<EnemyBullet>() != null)
                {
                    TutorialManager tut = GameObject.FindGameObjectWithTag("GameManager").GetComponent<TutorialManager>();

                    if (!tut.isActiveAndEnabled)
                    {
                        Destroy(gameObject);
                        return;
                    }

                    // Once the tap tutorial is finished, the bubble stays and does nothing.
                    if (!tut.tapTutorialFinished)
                    {
                        Time.timeScale = 0;

                        // on the tutorial tap system
                        tut.TurnOnTapSystem();



                        // suicide
                        Destroy(gameObject);


                    }

                }
            }




        }
    }
}
