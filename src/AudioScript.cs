using UnityEngine;
using NorriRo;

/// <summary>
/// Disables its object once the sound ends, so pooled one-shot audio objects can be reused.
/// </summary>
public class AudioScript : MonoBehaviour
{
    // Getting the audio source
    private AudioSource mySource;

    // Start is called before the first frame update
    void Awake()
    {
        // Getting the audio source component
        mySource = GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
        // A source that has not started playing by its first Update is turned off at once.
        if (!mySource.isPlaying)
            gameObject.SetActive(false);
    }
}
