/*
 * Builds a square grid of plane tiles around the world origin and keeps it under the camera by
 * recycling tiles, so the floor never runs out. Start creates length × length planes in gridArray,
 * indexed by x step then z step, and sets an inner trigger rectangle. Each FixedUpdate,
 * ReorientGrid moves the far row or column of tiles to the near side when the screen centre leaves
 * that rectangle. tileSize, bounds and diff are set only in Start, so Start must run before the
 * first reorientation.
 */
using UnityEngine;
public class GridManager : MonoBehaviour
{
    public float localScale = 1f;
    public int length = 1;
    public GameObject[,] gridArray;
    /// <summary>
    /// Read from the renderer bounds before the tile's own scale is applied, then multiplied by
    /// localScale, so it equals the scaled tile width.
    /// </summary>
    private float tileSize;
    public Material gridMaterial;
    public float yPos = 0;
    /// <summary>
    /// Trigger rectangle packed as (min x, min z, max x, max z), covering the middle two thirds of
    /// the grid on each axis.
    /// </summary>
    private Vector4 bounds;
    private Vector3 cameraTarget;
    /// <summary>
    /// Measured once in Start. Its length is the fixed depth at which the screen centre is
    /// projected.
    /// </summary>
    private Vector3 diff;
    public Material debugMaterial;

    void Start()
    {
        gridArray = new GameObject[length, length];
        diff = Camera.main.transform.position - new Vector3(0, yPos, 0);
        cameraTarget = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 2, Screen.height / 2, diff.magnitude));
        GameObject tmp;
        for (int i = 0; i < length; i++)
        {
            for (int j = 0; j < length; j++)
            {
                tmp = GameObject.CreatePrimitive(PrimitiveType.Plane);
                tmp.GetComponent<Renderer>().material = gridMaterial;
                tileSize = tmp.GetComponent<Renderer>().bounds.size.x * localScale;
                tmp.name = "Plane: " + i + '.' + j;
                tmp.transform.parent = this.transform;
                // Centres the grid on the origin. With length 3 and tileSize 10, indices 0, 1 and
                // 2 land at -10, 0 and 10.
                tmp.transform.position = new Vector3(i * tileSize - (length - 1f) * .5f * tileSize,
                                                        yPos,
                                                        j * tileSize - (length - 1f) * .5f * tileSize);
                tmp.transform.localScale *= localScale;
                gridArray[i, j] = tmp;
            }
        }
        // With length 3 and tileSize 10 the grid spans -15 to 15, so bounds run from -10 to 10 on
        // x and z.
        bounds = new Vector4(gridArray[0, 0].transform.position.x - tileSize * .5f + length * 1f / 6f * tileSize,
                                            gridArray[0, 0].transform.position.z - tileSize * .5f + length * 1f / 6f * tileSize,
                                            gridArray[0, 0].transform.position.x - tileSize * .5f + length * 5f / 6f * tileSize,
                                            gridArray[0, 0].transform.position.z - tileSize * .5f + length * 5f / 6f * tileSize);
    }

    void FixedUpdate()
    {

        ReorientGrid();

    }


    private void ReorientGrid()
    {
        // A single tile has no line to recycle, so it stays fixed.
        if (length <= 1)
        {
            return;
        }
        cameraTarget = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 2, Screen.height / 2, diff.magnitude));
        GameObject tmp;
        Vector3 pos;
        // The x and z checks are independent, so one call can move one column and one row, but
        // never more than one line per axis.
        if (cameraTarget.x < bounds.x)
        {
            for (int i = 0; i < length; i++)  // Change for x direction
            {
                // The highest-x tile moves one tileSize below the lowest one. The entries then
                // shift up by one, so index 0 always holds the lowest x.
                pos = new Vector3(gridArray[0, i].transform.position.x - tileSize,
                    gridArray[0, i].transform.position.y,
                    gridArray[0, i].transform.position.z);
                gridArray[length - 1, i].transform.position = pos;
                tmp = gridArray[length - 1, i];
                for (int x = 1; x < length; x++)
                {
                    gridArray[length - x, i] = gridArray[length - x - 1, i];
                }
                gridArray[0, i] = tmp;
            }
        }
        else if (cameraTarget.x > bounds.z)
        {
            for (int i = 0; i < length; i++) // Change for x direction
            {
                pos = new Vector3(gridArray[length - 1, i].transform.position.x + tileSize,
                    gridArray[length - 1, i].transform.position.y,
                    gridArray[length - 1, i].transform.position.z);
                gridArray[0, i].transform.position = pos;
                tmp = gridArray[0, i];
                for (int x = 0; x < length - 1; x++)
                {
                    gridArray[x, i] = gridArray[x + 1, i];
                }
                gridArray[length - 1, i] = tmp;
            }
        }
        if (cameraTarget.z < bounds.y)
        {
            for (int i = 0; i < length; i++)
            {
                pos = new Vector3(gridArray[i, 0].transform.position.x,
                    gridArray[i, 0].transform.position.y,
                    gridArray[i, 0].transform.position.z - tileSize);
                gridArray[i, length - 1].transform.position = pos;
                tmp = gridArray[i, length - 1];
                for (int x = 1; x < length; x++)
                {
                    gridArray[i, length - x] = gridArray[i, length - x - 1];
                }
                gridArray[i, 0] = tmp;
            }
        }
        else if (cameraTarget.z > bounds.w)
        {
            for (int i = 0; i < length; i++)
            {
                pos = new Vector3(gridArray[i, length - 1].transform.position.x,
                    gridArray[i, length - 1].transform.position.y,
                    gridArray[i, length - 1].transform.position.z + tileSize);
                gridArray[i, 0].transform.position = pos;
                tmp = gridArray[i, 0];
                for (int x = 0; x < length - 1; x++)
                {
                    gridArray[i, x] = gridArray[i, x + 1];
                }
                gridArray[i, length - 1] = tmp;
            }
        }
        // Follows the new corner tile. Example: with length 3 and tileSize 10, one shift toward -x
        // puts the corner at -20, so x bounds become -20 to 0.
        bounds.x = gridArray[0, 0].transform.position.x - tileSize * .5f + length * 1f / 6f * tileSize;
        bounds.z = gridArray[0, 0].transform.position.x - tileSize * .5f + length * 5f / 6f * tileSize;
        bounds.y = gridArray[0, 0].transform.position.z - tileSize * .5f + length * 1f / 6f * tileSize;
        bounds.w = gridArray[0, 0].transform.position.z - tileSize * .5f + length * 5f / 6f * tileSize;

    }

    /// <summary>
    /// Each call creates a new unparented cube named Debug.
    /// </summary>
    void DebugRender(Vector3 pos, Vector3 scale)
    {
        GameObject debugCube = GameObject.CreatePrimitive(PrimitiveType.Cube);
        debugCube.name = "Debug";
        debugCube.transform.position = pos;
        debugCube.transform.localScale = scale;
        debugCube.GetComponent<Renderer>().material = debugMaterial;
    }


}
