using UnityEngine;

namespace NorriRo
{
    /// <summary>
    /// One node of a launch tunnel. It turns off both launch triggers in its LauncherScript, so
    /// only this script launches the player.
    /// </summary>
    public class LaunchTunnelNode : MonoBehaviour
    {
        public GameObject nextNode;
        public bool isLastNode;
        private LauncherScript myLauncher;

        // Start is called before the first frame update
        void Start()
        {
            myLauncher = this.GetComponent<LauncherScript>();
            myLauncher.autoLaunchON = false;
            myLauncher.playerLaunchON = false;
        }

        // Update is called once per frame
        void Update()
        {
            //if player is inside
            if (myLauncher.playerDocked)
            {
                //if not last node
                if (!isLastNode)
                {
                    //face to next node
                    Vector3 dir2NextNode = nextNode.transform.position - this.transform.position;

                    //if forward dot with dir2NextNode.normalized is greater than 0.99f
                    float facingNextNode = Vector3.Dot(this.transform.forward, dir2NextNode.normalized);
                    // A dot of 0.99 against the normalised direction allows roughly 8 degrees of
                    // error. Forward is then snapped onto the next node in XZ, keeping its own y.
                    if (facingNextNode > 0.99f)
                    {
                        //player launch to the next node
                        this.transform.forward = new Vector3(dir2NextNode.x, this.transform.forward.y, dir2NextNode.z);
                        GetComponent<LauncherScript>().LaunchPlayer();
                    }
                }
                else//if this is the last node
                {
                    //face opposit to lastNodeNode
                    Vector3 dirOpp2LastNode = this.transform.position - nextNode.transform.position;
                    // dirOpp2LastNode is normalised, so the 0.9 threshold allows roughly 25 degrees
                    // of error whatever the distance between the nodes.
                    float facingAwayFromLastNode = Vector3.Dot(this.transform.forward, dirOpp2LastNode.normalized);
                    if (facingAwayFromLastNode > 0.9f)
                    {
                        //face player opposit side
                        this.transform.forward = dirOpp2LastNode.normalized;

                        //player launch
                        myLauncher.LaunchPlayer();
                    }
                }
            }
        }
    }
}
