/*
 * A pooled laser that charges, waits, then fires for a set time before returning to its pool.
 * Start records the parent as the pool and hides the object. An ActivateLaser overload then sets
 * the colour, damage, firing duration and Preparing state, either attached to a parent or at a
 * world point. Update grows the beam over preparingTime, waits readyWaitTime, switches to the
 * firing colour and starts a coroutine that returns the laser to the pool after the firing
 * duration. Only while Firing does OnTriggerStay damage colliders tagged "Player".
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorriRo {
    public class LaserScript : MonoBehaviour
    {
        public Color preparingColor;
        public Color firingColor;
        public AudioClip preparingSFX;
        public AudioClip readySFX;
        public AudioClip firingSFX;

        /// <summary>
        /// Firing does no work in Update; it ends only when the FiringTime coroutine runs out.
        /// </summary>
        public LaserState currentState;

        AudioSource myAudio;
        /// <summary>
        /// The parent the laser had at Start. ReturnLaserToPool puts the laser back under it.
        /// </summary>
        GameObject myPool;
        Material myMat;
        public float initStartScale = 0.1f;
        public float initEndScale = 0.4f;
        public float preparingTime = 1;
        public float readyWaitTime = 1;
        /// <summary>
        /// Shared by the Preparing and Ready phases and reset to 0 at each change, so each phase is
        /// timed from its own start.
        /// </summary>
        float timer = 0;
        /// <summary>
        /// Seconds to stay in Firing, taken from ActivateLaser.
        /// </summary>
        float firingTimer;
        bool isActivated;
        float damage = 1;
        GameObject laserParticle;

        // Start is called before the first frame update
        void Start()
        {
            myAudio = GetComponent<AudioSource>();
            // Renderer.material gives this laser its own material instance, so colour changes
            // affect only this laser. ActivateLaser uses myMat, so Start must have run before it
            // is called.
            myMat = transform.GetChild(0).GetComponent<Renderer>().material;
            myPool = transform.parent.gameObject;
            // The rest of Start still runs after the object is deactivated, so laserParticle is
            // still fetched.
            gameObject.SetActive(false);
            laserParticle = transform.GetChild(2).gameObject;
            laserParticle.SetActive(true);
        }

        // Update is called once per frame
        void Update()
        {
            if (isActivated)
            {
                switch (currentState)
                {
                    case LaserState.Preparing:
                        Vector3 initStart = new Vector3(initStartScale, initStartScale, 1);
                        Vector3 initEnd = new Vector3(initEndScale, initEndScale, 1);
                        // With the default scales 0.1 and 0.4, preparingTime 1 and timer 0.5 give
                        // a scale of 0.25. Lerp clamps t, so an overshoot holds the end scale.
                        transform.localScale = Vector3.Lerp(initStart, initEnd, timer / preparingTime);

                        // This test runs before the timer is increased, so the ready sound plays
                        // on the first frame after the timer reaches preparingTime.
                        if (timer / preparingTime >= 1)
                        {
                            myAudio.clip = readySFX;
                            myAudio.Play();
                            currentState = LaserState.Ready;
                            timer = 0;
                        }
                        else
                        {
                            timer += Time.deltaTime;
                            // The particle child stays hidden throughout charging and is shown
                            // again when the laser fires.
                            laserParticle.SetActive(false);
                        }
                        break;
                    case LaserState.Ready:
                        if (timer / readyWaitTime >= 1)
                        {
                            myMat.SetColor("_InnerColor", firingColor);
                            myAudio.clip = firingSFX;
                            myAudio.Play();
                            currentState = LaserState.Firing;
                            laserParticle.SetActive(true);
                            // The beam drops back to its starting width for the firing phase.
                            transform.localScale = new Vector3(initStartScale, initStartScale, 1);
                            // Coroutines stop when their object is deactivated, so the laser's own
                            // timed return happens only while it stays active.
                            StartCoroutine(FiringTime(firingTimer)); 
                            timer = 0;
                        }
                        else
                        {
                            timer += Time.deltaTime;
                        }
                        break;
                    case LaserState.Firing:
                        break;
                }
            }
        }

        public void ReturnLaserToPool()
        {
            isActivated = false;
            // The laser is parented back to the pool before it is hidden, so a laser fired from a
            // moving parent no longer follows it.
            gameObject.transform.parent = myPool.transform;
            gameObject.SetActive(false);
            laserParticle.SetActive(false);
        }

        /// <summary>
        /// The laser is moved onto the parent and then parented to it, so it follows the parent
        /// while charging and firing; dir sets its forward axis.
        /// </summary>
        public void ActivateLaser(GameObject parent, Vector3 dir, float firingTime, float dam)
        {
            myMat.SetColor("_InnerColor", preparingColor);
            currentState = LaserState.Preparing;
            damage = dam;
            firingTimer = firingTime;

            transform.position = parent.transform.position;
            transform.parent = parent.transform;
            transform.forward = dir;
            transform.localScale = new Vector3(initStartScale, initStartScale, 1);

            isActivated = true;
            myAudio.clip = preparingSFX;
            myAudio.Play();
        }

        /// <summary>
        /// This overload leaves the laser's parent as it is and places it at a fixed world
        /// position.
        /// </summary>
        public void ActivateLaser(Vector3 pos, Vector3 dir, float firingTime, float dam)
        {
            myMat.SetColor("_InnerColor", preparingColor);
            currentState = LaserState.Preparing;
            damage = dam;
            firingTimer = firingTime;

            transform.position = pos;
            transform.forward = dir;
            transform.localScale = new Vector3(initStartScale, initStartScale, 1);

            isActivated = true;
            myAudio.clip = preparingSFX;
            myAudio.Play();
        }


        IEnumerator FiringTime(float time)
        {
            yield return new WaitForSeconds(time);
            ReturnLaserToPool();
        }

        /// <summary>
        /// This runs on every physics step while the collider overlaps, so total damage grows with
        /// contact time. It assumes the Player-tagged collider carries PlayerBase.
        /// </summary>
        public void OnTriggerStay(Collider other)
        {
            if (currentState == LaserState.Firing && other.tag == "Player")
            {
                PlayerBase p = other.GetComponent<PlayerBase>();
                p.TakeDamage(damage);
            }
        }
    }

    /// <summary>
    /// Phases of a laser: charging, ready to fire, then firing.
    /// </summary>
    public enum LaserState
    {
        Preparing,
        Ready,
        Firing
    }
}
