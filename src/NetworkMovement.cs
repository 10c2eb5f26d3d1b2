/*
 * Moves the particles of this object's ParticleSystem along the X and Z axes in straight runs with
 * random right-angle turns, and kills any particle that leaves a box following the object. Each
 * LateUpdate copies the particles out, edits them and writes them back.
 */
using UnityEngine;
using NorriRo;

public class NetworkMovement : MonoBehaviour
{
    private ParticleSystem ps;

    float counter = 0.0f;

    /// <summary>
    /// The center is moved to the object every frame, so only the size set in the Inspector has any
    /// effect.
    /// </summary>
    public Bounds bounds;

    /// <summary>
    /// Entries 0–1 lie on X and entries 2–3 lie on Z. The turn code depends on this order.
    /// </summary>
    private Vector3[] directions =
    {
        new Vector3(1, 0, 0),
        new Vector3(-1, 0, 0),
        new Vector3(0, 0, 1),
        new Vector3(0, 0, -1)
    };

    // Start is called before the first frame update
    void Start()
    {
        ps = GetComponent<ParticleSystem>();
    }

    // Update is called once per frame
    void LateUpdate()
    {
        counter += Time.deltaTime;

        bounds.center = transform.position;

        var particles = new ParticleSystem.Particle[ps.particleCount];
        ps.GetParticles(particles);

        for (var i = 0; i < particles.Length; i++)
        {
            var p = particles[i];

            if (!bounds.Contains(p.position))
            {
                p.remainingLifetime = 0;
            }

            if(p.velocity.magnitude <= 0)
            {
                // A stopped particle gets a random axis direction and a speed from 5 to 25.
                p.velocity = directions[Random.Range(0, directions.Length)] * Random.Range(5f, 25f);
            }

            // Slight chance to change directions
            var chance = Random.Range(0, 30);
            // The integer Random.Range excludes 30, so each particle has a 1 in 30 chance per
            // frame to turn.
            if (chance == 0)
            {
                var dir = p.velocity;
                // A particle moving along X turns onto Z (indices 2 or 3), otherwise onto X. Its
                // speed is kept.
                if(dir.x != 0)
                {
                    dir = directions[Random.Range(2, 4)] * dir.magnitude;

                }
                else
                {
                    dir = directions[Random.Range(0, 2)] * dir.magnitude;
                }

                p.velocity = dir;
            }

            // Particle is a struct, so the edited copy must be stored back into the array.
            particles[i] = p;
        }

        // Apply the particle changes
        ps.SetParticles(particles, particles.Length);
    }
}
