using UnityEngine;

namespace NorriRo
{
    /// <summary>
    /// Places a tunnel at random and chains its nodes (children of child 0) into a path, with the
    /// last node pointing back at the one before it.
    /// </summary>
    public class LaunchTunnelScript : MonoBehaviour
    {
        private GameObject body;
        [Header("Tunnel Spawning Settings")]
        public float spawningXRange;
        public float spawningZRange;

        [Header("Tunnel Reposition Settings")]
        public float nodeRepositionRange;

        public bool canSpawn = true;
        public bool nodeCanReposition = true;

        // Start is called before the first frame update
        void Start()
        {
            body = this.transform.GetChild(0).gameObject;
            if (canSpawn)
            {
                Spawn();
            }

            //linkup all the nodes in this launchTunnel,
            //the last node is reversed
            float yPos = GameObject.FindGameObjectWithTag("Player").transform.position.y;
            // Every node except the last gets its next sibling placed nodeRepositionRange away.
            // The last node needs a previous sibling, so body must have at least two children.
            for (int i = 0; i < body.transform.childCount; i++)
            {
                LaunchTunnelNode node = body.transform.GetChild(i).GetComponent<LaunchTunnelNode>();

                //set random launchpoints in a range
                if (i + 1 < body.transform.childCount)
                {
                    GameObject nextNodeBody = body.transform.GetChild(i + 1).gameObject;
                    //set random next node
                    float randomLocX = Random.Range(-360, 360);
                    float randomLocZ = Random.Range(-360, 360);

                    //random2DLoc's y will be 0
                    Vector3 random2DLoc = new Vector3(randomLocX, 0, randomLocZ).normalized;
                    random2DLoc = random2DLoc * nodeRepositionRange;

                    //if the dotproduct between the pointing direction and current node's forward is smaller than 0, auto flip it
                    float dotPro = Vector3.Dot(random2DLoc, node.transform.forward);
                    // Flipping keeps each hop in the front half of the current node's facing.
                    if (dotPro < 0)
                    {
                        random2DLoc = random2DLoc * -1;
                    }

                    nextNodeBody.transform.position = new Vector3(node.transform.position.x + random2DLoc.x, yPos, node.transform.position.z + random2DLoc.z);
                    // The next node faces the direction of travel. The next iteration takes its
                    // dot test from this forward, so no hop turns back more than 90 degrees.
                    nextNodeBody.transform.forward = random2DLoc.normalized;

                    node.nextNode = nextNodeBody;
                }
                else
                {
                    //set last node's nextnode to previous node
                    GameObject lastNodeBody = body.transform.GetChild(i - 1).gameObject;
                    node.nextNode = lastNodeBody;
                    node.isLastNode = true;
                }
            }
        }

        private void Spawn()
        {
            float yPos = GameObject.FindGameObjectWithTag("Player").transform.position.y;
            float randomX = Random.Range(-spawningXRange, spawningXRange);
            float randomZ = Random.Range(-spawningZRange, spawningZRange);
            this.transform.position = new Vector3(randomX, yPos, randomZ);
        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
