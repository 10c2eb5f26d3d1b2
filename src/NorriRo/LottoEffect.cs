/*
 * Plays a timed reveal in which a question mark made of pixel cubes expands, bursts apart with
 * particles, collapses to the centre, then shows an explosion object. Play resets everything and
 * starts the state machine in FixedUpdate. That machine goes from ready to explosion to implosion
 * to end on one shared time counter, playing a sound at each change when SFX are on and shaking
 * the virtual camera at the end. Every step also advances each PixelCube's colour cycle and steers
 * live particles back to the centre. The hierarchy is read by child index: 0 is the question mark,
 * 1 holds the pixels and 3 is the explosion.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorriRo
{
    public class LottoEffect : MonoBehaviour
    {
        /// <summary>
        /// start idles until Play; end stays until the next Play or Reset.
        /// </summary>
        public enum State
        {
            start,
            ready,
            explosion,
            implosion,
            end
        }
        /// <summary>
        /// One PixelCube for each child of child 1, in child order.
        /// </summary>
        List<PixelCube> firstLayer;
        public Material material;
        /// <summary>
        /// Seconds since the current state began. Each state change resets it to 0.
        /// </summary>
        float time = 0;
        float readyTime = 0.2f;
        float implosionTime = 0.3f;

        ParticleSystem ps;
        GameObject questionMark;
        PixelCube mark;
        public State currentState;
        public AudioClip readyClip;
        public AudioClip explosionClip;
        public AudioClip implosionClip;
        public AudioClip rewardClip;
        GameObject explosion;
        List<Transform> startTransform;
        Animator anim;

        ScreenShake _screenShake;
        Cinemachine.CinemachineVirtualCamera _vCam;

        void Awake()
        {
            firstLayer = new List<PixelCube>();
            questionMark = transform.GetChild(0).gameObject;
            startTransform = new List<Transform>();

            // Create each pixel that is parented to this gameobject
            // use their transform to get their position in relation
            // to the questionMark transform
            for (int i = 0; i < transform.GetChild(1).childCount; i++)
            {
                // Each pixel gets its own copy of the shared material, so the colour it sets on it
                // is its own.
                PixelCube px = new PixelCube(transform.GetChild(1).GetChild(i).gameObject, material, i, -1);
                firstLayer.Add(px);
                startTransform.Add(transform.GetChild(1).GetChild(i));
            }

            // Indices of -1 mark the question mark itself rather than a pixel. The end state hides
            // it.
            mark = new PixelCube(questionMark, material, -1, -1);
            ps = transform.GetComponentInChildren<ParticleSystem>();
            explosion = transform.GetChild(3).gameObject;
            explosion.SetActive(false);

            currentState = State.start;
            anim = GetComponent<Animator>();
            // The animator stays off until Expand, so the expand animation cannot play before
            // Play.
            anim.enabled = false;

            _screenShake = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<ScreenShake>();
            _vCam = GameObject.FindGameObjectWithTag("CamShake").GetComponent<Cinemachine.CinemachineVirtualCamera>();
        }

        private void FixedUpdate()
        {
            // Inside FixedUpdate, Time.deltaTime returns the fixed step, so time adds up simulated
            // seconds.
            time += Time.deltaTime;

            switch (currentState)
            {
                case State.start:

                    break;
                case State.ready:
                    // Runs on every step of the ready phase, which lasts about 0.2 s.
                    Expand();
                    if (time > readyTime)
                    {
                        time = 0;
                        if (ImmortalGameManager.GM.SfxOn) { SoundManager.PlaySound(explosionClip); }
                        currentState = State.explosion;
                    }

                    break;
                case State.explosion:
                    // Emits 50 particles on every step for 0.5 s. At a 0.02 s step that is about
                    // 25 calls, or roughly 1250 particles.
                    ps.Emit(50);
                    // Each step pushes every cube outward from the question mark by 0.1 times a
                    // random factor from 0.1 to 1.
                    Seperate(firstLayer, 0.1f, 0.0f);

                    if (time > 0.5f)
                    {
                        if (ImmortalGameManager.GM.SfxOn) { SoundManager.PlaySound(implosionClip); }
                        currentState = State.implosion;
                        time = 0;
                    }

                    break;
                case State.implosion:
                    Implode(firstLayer);

                    if (time > implosionTime)
                    {
                        time = 0;
                        if (ImmortalGameManager.GM.SfxOn) { SoundManager.PlaySound(rewardClip); }
                        currentState = State.end;
                        explosion.SetActive(false);
                        StartCoroutine(_screenShake.ShakeVirtualCam(_vCam, 100.5f, 100.25f, 0.5f));
                    }
                    break;
                case State.end:
                    // The explosion is activated on every step. Once time passes 1 s, the same
                    // step deactivates it again, so it stays hidden from then until the next Play.
                    explosion.SetActive(true);
                    mark.active = false;
                    if (time > 1)
                    {
                        explosion.SetActive(false);
                    }
                    break;

            }

            // Cubes are updated in every state, including start, so their colours keep cycling
            // while idle.
            for (int i = 0; i < firstLayer.Count; i++)
            {
                firstLayer[i].Update();
            }

            mark.Update();

            ParticleControl();
        }

        /// <summary>
        /// Splits each particle's life into phases. For the first quarter it keeps its own
        /// velocity, then it stops, and in the second half it flies to the centre. Example:
        /// startLifetime 2 and remaining 0.8 give a speed of 50 × 0.85 = 42.5. Within 0.5 units of
        /// the centre its lifetime is set to 0, which removes it.
        /// </summary>
        private void ParticleControl()
        {
            ParticleSystem.Particle[] particles = new ParticleSystem.Particle[ps.particleCount];
            ps.GetParticles(particles);

            for (int i = 0; i < particles.Length; i++)
            {
                // Particle is a struct, so changes go to a copy that is written back into the
                // array.
                ParticleSystem.Particle particle = particles[i];

                // check the particle remaining lifetime
                if (particle.remainingLifetime < 0.5f * particle.startLifetime)
                {
                    Vector3 dif = transform.position - particle.position;
                    if (dif.magnitude <= 0.5f)
                    {
                        particle.remainingLifetime = 0f;
                    }
                    particle.velocity = dif.normalized * 50 * (particle.remainingLifetime + 0.05f);
                }
                else if (particle.remainingLifetime < 0.75f * particle.startLifetime)
                {
                    particle.velocity = Vector3.zero;
                }

                particles[i] = particle;
            }

            // Without this write-back, none of the velocity or lifetime changes would reach the
            // system.
            ps.SetParticles(particles, particles.Length);
        }

        /// <summary>
        /// Moves the cubes back to their saved local positions and shows them again. Their current
        /// colours and targets are kept.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < firstLayer.Count; i++)
            {
                firstLayer[i].Reset();
            }
            mark.Reset();
            currentState = State.start;
            time = 0;
            anim.enabled = false;
            explosion.SetActive(false);
        }

        /// <summary>
        /// Resetting first means a replay always starts from the original layout.
        /// </summary>
        public void Play()
        {
            Reset();
            if (ImmortalGameManager.GM.SfxOn) { SoundManager.PlaySound(readyClip); }
            currentState = State.ready;
            time = 0;
        }

        void Expand()
        {
            anim.enabled = true;
            anim.Play(0);
        }

        /// <summary>
        /// A cube sitting exactly on the question mark has a zero direction, so only the random
        /// offset can move it.
        /// </summary>
        void Seperate(List<PixelCube> layer, float multiplier, float offsetMultiplier)
        {
            for (int i = 0; i < layer.Count; i++)
            {
                Vector3 pos = layer[i].cube.transform.position - questionMark.transform.position;
                Vector3 random = new Vector3(Random.Range(-1, 1), Random.Range(-1, 1), Random.Range(-1, 1));

                random = random.normalized * offsetMultiplier;

                layer[i].cube.transform.position = layer[i].cube.transform.position + pos.normalized * multiplier * Random.Range(0.1f, 1.0f);
                layer[i].cube.transform.position = layer[i].cube.transform.position + random;
            }
        }

        /// <summary>
        /// Each step moves each cube toward this object by time/implosionTime units, so the pull
        /// grows. At 0.15 s the step is 0.5. After 0.2 s the cubes are marked inactive, which hides
        /// them.
        /// </summary>
        void Implode(List<PixelCube> layer)
        {
            for (int i = 0; i < layer.Count; i++)
            {
                Vector3 pos = layer[i].cube.transform.position - transform.position;

                layer[i].cube.transform.position = layer[i].cube.transform.position - pos.normalized * (time / implosionTime);
                if (time > implosionTime - 0.1f) { layer[i].active = false; }
            }
        }

        void SetActive(bool active, List<PixelCube> layer)
        {
            for (int i = 0; i < layer.Count; i++)
            {
                layer[i].active = active;
            }
        }

        /// <summary>
        /// Wraps one cube with its own material, whose colour keeps easing toward a randomly chosen
        /// target.
        /// </summary>
        public class PixelCube
        {
            public GameObject cube;
            public Material material;
            public Renderer render;
            /// <summary>
            /// Seconds spent moving toward each target colour.
            /// </summary>
            float colorChangeRate = 2.5f;
            Color color;
            public int firstIndex;
            public int secondIndex;
            float timer;

            public bool active;

            Vector3 position;

            public PixelCube(GameObject obj, Material mat, int first, int second)
            {
                // The local start position, restored by Reset.
                position = obj.transform.localPosition;

                cube = obj;
                render = cube.GetComponent<Renderer>();
                // Each cube gets a copy of mat, so colour changes stay per cube.
                material = render.material = new Material(mat);
                firstIndex = first;
                secondIndex = second;
                // The first target has full saturation and value from 0.5 to 1. Later targets at
                // 578 allow any saturation.
                color = Random.ColorHSV(0f, 1f, 1f, 1f, 0.5f, 1f);
                material.SetColor("_Color", color);
                // A random starting timer puts the cubes out of step with each other.
                timer = Random.Range(0.0f, colorChangeRate);

                active = true;
            }

            public void Update()
            {
                if (active)
                {
                    timer += Time.deltaTime;
                    ChangeColor();
                }
                else
                {
                    // While inactive, the timer is frozen and the renderer hidden until Reset
                    // turns it back on.
                    render.enabled = false;
                }
            }

            void ChangeColor()
            {
                float lerpTime = timer / colorChangeRate;

                // The lerp starts from the current colour rather than the previous one, so it
                // closes in faster than linearly. At lerpTime 0.5, each call moves halfway there.
                material.SetColor("_Color", Color.Lerp(material.GetColor("_Color"), color, lerpTime));

                // Once more than 2.5 s have passed, a new target is picked and the timer restarts.
                if (lerpTime > 1) { timer = 0; color = Random.ColorHSV(0f, 1f, 0f, 1f, 0.5f, 1f); }
            }

            public void Reset()
            {
                cube.transform.localPosition = position;
                active = true;
                render.enabled = true;
                timer = 0;
            }
        }
    }
}
