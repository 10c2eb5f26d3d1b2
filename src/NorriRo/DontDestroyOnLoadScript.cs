using UnityEngine;

namespace NorriRo
{
    /// <summary>
    /// Keeps this object across scene loads only on the first start; later copies switch themselves
    /// off so there is only one live instance.
    /// </summary>
    public class DontDestroyOnLoadScript : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            // Check if its first time starting the game
            if (ImmortalGameManager.GM.firstStartedUp)
            {
                // Makes sure game objects dont get destroyed when changing scenes
                DontDestroyOnLoad(gameObject);

                // Setting the object back on
                gameObject.SetActive(true);
            }
            else
            {
                // Turns off the game object
                gameObject.SetActive(false);
            }
        }
    }
}
