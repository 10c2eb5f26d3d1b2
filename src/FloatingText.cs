using UnityEngine;

public class FloatingText : MonoBehaviour
{
    public float duration;

    // Start is called before the first frame update
    void Start()
    {
        // The object lives for exactly duration seconds, drifting upward the whole time.
        Destroy(gameObject, duration);
    }

    // Update is called once per frame
    void Update()
    {
        // The step is per frame, not per second, so the rise speed depends on frame rate.
        gameObject.transform.position += new Vector3(0, 0.06f, 0);
    }
}
