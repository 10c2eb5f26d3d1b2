/*
 * Pulses an object's scale between zero and scale by moving a counter back and forth between 0 and
 * time. It can also keep the object turned toward the main camera.
 */
using UnityEngine;

public class SirenEffect : MonoBehaviour
{
    float counter;
    public float time = 0.5f;
    float direction;
    public float scale;

    public bool lookAtCamera = true;

    // Start is called before the first frame update
    void Start()
    {
        direction = 1;
    }

    void FixedUpdate()
    {
        counter = counter + Time.deltaTime * direction;
        // The counter can overshoot past time or below 0 by one step before its direction
        // reverses.
        if (counter >= time || counter < 0)
        {
            direction = direction * -1;
        }

        if (gameObject.activeInHierarchy)
        {
            if (lookAtCamera)
            {
                gameObject.transform.LookAt(Camera.main.transform.position);
                gameObject.transform.Rotate(new Vector3(90, 0, 0));
            }

            // With time 0.5 and counter 0.25, the object is at half of scale.
            gameObject.transform.localScale = Vector3.one * (counter / time) * scale;
        }
    }
}
