/*
 * Drives the player ship from keyboard axes, an on-screen analog stick, or raw touches split
 * between the two halves of the screen, and turns that input into Rigidbody forces, exhaust
 * effects and speed caps. Movement decides the heading by writing transform.forward and
 * isThereInput, and EnableMoveEffects then pushes along that forward, so Movement has to run first
 * each frame for thrust to follow the new heading. A parried bullet calls ClapBack, which takes
 * control away, grants immunity and starts a chain of coroutines: ClapBackCD launches the ship,
 * ClapBackMissedCD gives control back, and KillParticle hides the effects. OnTriggerEnter cuts
 * that chain short when the clap-back target is struck and starts shorter hit timers instead.
 * Touches on the non-movement half raise the parry barrier and can charge the special, which sets
 * useSpecial.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;
using UnityEngine.UI;


namespace NorriRo
{
    public class PlayerMovement : MonoBehaviour
    {
        /// <summary>
        /// HUDOffUpdate writes the outer circle's position into this text on every frame in which
        /// movementOn is set.
        /// </summary>
        public Text debugConsole;




        PlayerBase _playerBase;
        /// <summary>
        /// Found on the MainCamera object. Its ShakeVirtualCam coroutines are started on this
        /// component, so StopAllCoroutines here also cancels any shake that has not yet zeroed its
        /// amplitude.
        /// </summary>
        ScreenShake _screenShake;

        Rigidbody _rigidBody;

        /// <summary>
        /// The enemy the current clap-back aims at. OnTriggerEnter compares colliders against it to
        /// tell the intended hit apart from enemies merely passed through.
        /// </summary>
        GameObject _targetObj;
        CinemachineVirtualCamera _vCam;
        ScoreManager _scoreManager;

        TutorialManager _tutManager;
        public ParticleSystem exhaustParticles;
        public ParticleSystem wrapParticles;

        public GameObject abilityParticles;

        [Header("Movement Attributes")]
        public float maxSpeed = 50;
        /// <summary>
        /// Speed cap while a clap-back is in flight and has not hit. Every other case is capped at
        /// maxSpeed, so with the defaults the launch may reach 70 instead of 50.
        /// </summary>
        public float maxClapBackSpeed = 70;
        public float acceleration;
        /// <summary>
        /// Force applied when there is no input. At zero or below, no idle force is applied and the
        /// ship only coasts.
        /// </summary>
        public float idleAcceleration;
        /// <summary>
        /// Impulse magnitude that BoostCD passes to Boost on the first frame of input while
        /// useBoost is on.
        /// </summary>
        public float boostSpeed = 70f;
        public bool useBoost = true;

        /// <summary>
        /// False from ClapBack until a clap-back timer restores it. While false, input neither
        /// steers nor thrusts.
        /// </summary>
        public bool isControlOn;
        /// <summary>
        /// Recomputed on every Movement call and read by EnableMoveEffects.
        /// </summary>
        public bool isThereInput;
        /// <summary>
        /// Set when the clap-back target is struck. It picks the speed cap in EnableMoveEffects and
        /// skips the brake in ClapBackMissedCD.
        /// </summary>
        public bool hitTarget;





        /// <summary>
        /// Screen pixel positions of the movement drag. Their difference gives the heading.
        /// </summary>
        Vector2 touchOrigin = Vector2.zero;
        Vector2 touchCurrent = Vector2.zero;

        /// <summary>
        /// Screen pixel positions of the drag that charges the special on the opposite half of the
        /// screen.
        /// </summary>
        Vector2 tapTouchOrigin = Vector2.zero;
        Vector2 tapTouchCurrent = Vector2.zero;


        [Header("ScreenShake Attributes")]
        public float camAmp;
        public float camFreq;
        public float duration;

        [Header("Sound Effect Attributes")]
        public AudioClip clapBackRevDownClip;
        /// <summary>
        /// False from ClapBack until ClapBackMissedCD or ClapBackHitCD sets it back.
        /// </summary>
        bool clapDone = true;

        [HideInInspector]
        public bool movementOn;
        /// <summary>
        /// Index into Input.touches of the movement finger. It is -1 until the first Began touch.
        /// specialTap does the same for the special drag.
        /// </summary>
        int tap = -1;
        int specialTap = -1;

        // mobile animation;

        bool isMoving;



        [HideInInspector]
        public float exhuastMaxVolume;
        /// <summary>
        /// Lerp parameter for the exhaust fade. It rises by 2 per second, so the fade takes about
        /// half a second.
        /// </summary>
        float exhaustVolumeDownTimer;

        [HideInInspector]
        public float specialRadius;

        [HideInInspector]
        public bool useSpecial;






        // Image 
        Image outerCircle;
        Image innerCircle;
        Image specialCircle;


        AnologStickScript hudAnologStick;

        /// <summary>
        /// Enabled only for a clap-back, and disabled again in KillParticle.
        /// </summary>
        Animator anim;
        // Start is called before the first frame update
        void Start()
        {
            // Repeats the Awake lookups and adds the special circle, the analog stick and the
            // animator. The controls UI object needs Image children at indices 0 and 1, and its
            // parent needs one at index 1.
            GameObject controlsUI_Obj = GameObject.FindGameObjectWithTag("ControlsUI");

            // get child0
            outerCircle = controlsUI_Obj.transform.GetChild(0).GetComponent<Image>();

            // get child 1
            innerCircle = controlsUI_Obj.transform.GetChild(1).GetComponent<Image>();

            // get the special radius
            specialCircle = controlsUI_Obj.transform.parent.GetChild(1).GetComponent<Image>();


            hudAnologStick = GameObject.FindGameObjectWithTag("HUDAnologStick").GetComponent<AnologStickScript>();

            _playerBase = GetComponent<PlayerBase>();
            _screenShake = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<ScreenShake>();
            _rigidBody = GetComponent<Rigidbody>();
            isControlOn = true;
            _scoreManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<ScoreManager>();
            _tutManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<TutorialManager>();

            _vCam = GameObject.FindGameObjectWithTag("CamShake").GetComponent<CinemachineVirtualCamera>();

            anim = GetComponentInChildren<Animator>();

            // Both effects start hidden. ClapBack shows the wrap effect.
            wrapParticles.gameObject.SetActive(false);
            abilityParticles.SetActive(false);


            // Sound script
            AudioSource asTemp = wrapParticles.GetComponent<AudioSource>();
            // Each effect's AudioSource is handed to the SoundManager only when that effect
            // carries one.
            if(asTemp != null)
            {
                GameObject.FindGameObjectWithTag("GameManager").GetComponent<SoundManager>().AddToSFX(asTemp); 
            }

            asTemp = abilityParticles.GetComponent<AudioSource>();
            if (asTemp != null)
            {
                GameObject.FindGameObjectWithTag("GameManager").GetComponent<SoundManager>().AddToSFX(asTemp);
            }
        }

        /// <summary>
        /// Runs before Start, so the circles and component references already exist before the
        /// first frame.
        /// </summary>
        private void Awake()
        {
            // get the root object
            GameObject controlsUI_Obj = GameObject.FindGameObjectWithTag("ControlsUI");

            // get child0
            outerCircle = controlsUI_Obj.transform.GetChild(0).GetComponent<Image>();

            // get child 1
            innerCircle = controlsUI_Obj.transform.GetChild(1).GetComponent<Image>();



            _playerBase = GetComponent<PlayerBase>();
            _screenShake = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<ScreenShake>();
            _rigidBody = GetComponent<Rigidbody>();
            isControlOn = true;
            _scoreManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<ScoreManager>();
            _tutManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<TutorialManager>();

            _vCam = GameObject.FindGameObjectWithTag("CamShake").GetComponent<CinemachineVirtualCamera>();
        }




        /// <summary>
        /// controlType is compared against the exact strings "keyboard" and "mobile". Any other
        /// value keeps whatever the HUD step chose. leftHanded only matters for mobile with the HUD
        /// hidden.
        /// </summary>
        public void Movement(string controlType, bool leftHanded)
        {
            isThereInput = false;
            specialRadius = 0;

            // Original state
            Vector3 directionToGo = transform.forward;


            // With the HUD shown, the stick direction wins only when movementOn and isControlOn
            // are both set.
            if (ImmortalGameManager.GM.HUDVisibility)
            {


                if (movementOn && isControlOn)
                {
                    directionToGo = hudAnologStick.direction;
                    isThereInput = true;
                }
            }
            else
            {
                // Cleared here so that HUDOffUpdate sets it afresh each frame.
                movementOn = false;
            }

            if (controlType == "keyboard")
            {
                if (isControlOn)
                {
                    // Unity 3D
                    if (Input.GetAxis("Vertical") != 0)
                    {
                        // Vertical replaces z and keeps forward's x, then Horizontal replaces x.
                        // For example, forward (0.6,0,0.8) with Vertical 1 gives (0.6,0,1), and
                        // adding Horizontal -1 gives (-1,0,1).
                        directionToGo = new Vector3(transform.forward.x, 0, Input.GetAxis("Vertical"));
                        isThereInput = true;
                    }


                    if (Input.GetAxis("Horizontal") != 0)
                    {
                        directionToGo = new Vector3(Input.GetAxis("Horizontal"), 0, directionToGo.z);
                        isThereInput = true;
                    }


                }
            }
            else if (controlType == "mobile" && !ImmortalGameManager.GM.HUDVisibility)
            {

                // Touch input is only read with the HUD hidden. With the HUD shown, the stick
                // handled it above.
                directionToGo = HUDOffUpdate(leftHanded);

            }

            transform.forward = directionToGo;

        }

        /// <summary>
        /// Sorts each touch by screen half. With leftHanded off, the left half steers and the right
        /// half handles parry and special; leftHanded swaps the halves. The method returns the
        /// heading, updates the UI circles and specialRadius, and raises or drops the parry
        /// barrier.
        /// </summary>
        private Vector3 HUDOffUpdate(bool leftHanded)
        {
            bool foundTouch = false;
            bool foundSpecialTouch = false;

            bool usingParryShield = false;



            // original state
            Vector3 directionToGo = transform.forward;

            // iterate through the touches
            for (int i = 0; i < Input.touchCount; i++)
            {
                // look for a touchphase that's Began,
                // record the information


                Touch touch = Input.touches[i];

                // calculate middle
                float mid = Screen.width / 2;
                // screen middle index
                // screen middle - touch 


                float middleDif = touch.position.x - mid;

                // make sure it's in two parts of the screen
                bool normalCondition = false;
                // mid comes from integer division, so a screen 1081 pixels wide gives 540. A touch
                // at x 300 gives middleDif -240, which is the movement side for right-handed play.
                // A touch exactly at mid satisfies neither test and falls to the parry side in
                // both modes.
                if (!leftHanded)
                {
                    // normal
                    if (middleDif < 0)
                    {
                        normalCondition = true;
                    }
                }
                else
                {
                    // backwards
                    if (middleDif > 0)
                    {
                        normalCondition = true;
                    }
                }

                if (normalCondition)
                {
                    // Only the first Began touch each frame on this half becomes the new origin,
                    // and its index is stored in tap.
                    if (touch.phase == TouchPhase.Began && foundTouch == false)
                    {
                        foundTouch = true;
                        touchOrigin = touch.position;

                        // cache the tap
                        tap = i;
                    }

                    if (i == tap)
                    {

                        touchCurrent = touch.position;
                    }

                    // Any touch on this half sets movementOn, not only the one tracked by tap.
                    movementOn = true;

                }
                else
                {
                    // Parry and special input are ignored during a clap-back.
                    if (isControlOn)
                    {
                        // parryShield
                        if (!useSpecial)
                        {
                            // The barrier is raised for every frame with a parry-side touch, as
                            // long as the special has not fired.
                            usingParryShield = true;
                            _playerBase.ActivateParryBarrier();

                            // A new press centres the special circle at the press point and
                            // records its index.
                            if (touch.phase == TouchPhase.Began && foundSpecialTouch == false)
                            {
                                foundSpecialTouch = true;
                                tapTouchOrigin = touch.position;
                                tapTouchCurrent = touch.position;

                                // set the center of Special Radius
                                // * rectTransform
                                specialCircle.rectTransform.position = tapTouchOrigin;

                                // cache the tap
                                specialTap = i;
                            }
                            else if (i == specialTap)
                            {

                                tapTouchCurrent = touch.position;

                                // The radius grows at 0.01 per pixel dragged. A 100 pixel drag
                                // gives scale 1, and 250 pixels reaches the 2.5 threshold that
                                // fires the special.
                                Vector2 temp = tapTouchCurrent - tapTouchOrigin;
                                specialRadius = temp.magnitude * 0.01f;

                                // Instead of particles, i am going to use a scaling circle on the UI


                                // use the skill
                                if (specialRadius >= 2.5f)
                                {
                                    // Firing clears the drag and drops the barrier. From then on,
                                    // parry-side touches only reset the radius.
                                    useSpecial = true;
                                    specialRadius = 0;
                                    tapTouchOrigin = Vector2.zero;
                                    tapTouchCurrent = Vector2.zero;

                                    _playerBase.DeactivateParryBarrier();

                                }

                            }// and if not one of the touches

                        }// if skill ready
                        else
                        {
                            // reset the radius
                            specialRadius = 0;
                        }

                    }// if control on
                }



            }

            // deactivate parry barrier of no touches where found
            if (!usingParryShield)
            {
                // Drops the barrier on any frame with no parry-side touch.
                _playerBase.DeactivateParryBarrier();
            }

            // Gets a vector that points from the start point to the end point
            if (movementOn)
            {
                outerCircle.transform.position = touchOrigin;
                innerCircle.transform.position = touchCurrent;

                debugConsole.text = string.Empty + outerCircle.transform.position;

                // normalize it so the speed is easier to get: get direction to travel
                if (isControlOn)
                {
                    // Screen x maps to world x and screen y maps to world z. A drag of (0,100)
                    // heads along (0,0,1), and a drag of zero length gives a zero vector.
                    Vector3 temp = (touchCurrent - touchOrigin).normalized;

                    // set the direction you want to go in
                    directionToGo = new Vector3(temp.x, 0, temp.y);

                }




                isThereInput = true;
            }
            else
            {
                // With no movement touch, the circles are parked out of view.
                ResetMobileCircles();
            }

            // Set the size of the special radius
            specialCircle.rectTransform.localScale = new Vector3(specialRadius, specialRadius, specialRadius);

            return directionToGo;
        }

        /// <summary>
        /// In the tutorial, the special can only be set once the slides have ended or the swipe
        /// tutorial is finished.
        /// </summary>
        public void HUDActivateAbility()
        {
            if (ImmortalGameManager.GM.TutorialOn)
            {
                if (_tutManager.reachedTheEndOfSlides || _tutManager.swipeTutorialFinished)
                {
                    useSpecial = true;
                }
            }
            else
            {
                useSpecial = true;
            }
        }

        public void ResetMobileCircles()
        {
            // Parks the circles far off screen while leaving them active.
            outerCircle.transform.position = new Vector3(0, 10000, 0);
            innerCircle.transform.position = new Vector3(0, 10000, 0);
        }

        public void DeactivateMobileCircles()
        {
            outerCircle.gameObject.SetActive(false);
            innerCircle.gameObject.SetActive(false);
            specialCircle.gameObject.SetActive(false);
        }

        public void ActivateMobileCircles()
        {
            outerCircle.gameObject.SetActive(true);
            innerCircle.gameObject.SetActive(true);
            specialCircle.gameObject.SetActive(true);
        }

        /// <summary>
        /// Applies thrust, exhaust effects and the speed cap once Movement has set the heading.
        /// With boost on, the first frame of input (isMoving still false) only schedules BoostCD,
        /// with no force and no exhaust, and later frames push with acceleration. Without input,
        /// idleAcceleration alone can push the ship.
        /// </summary>
        public void EnableMoveEffects()
        {
            bool emitPartilces = false;
            if (isThereInput && isControlOn)
            {
                if (useBoost)
                {
                    // boost
                    if (isMoving)
                    {
                        emitPartilces = true;
                        _rigidBody.AddForce(transform.forward * acceleration, ForceMode.Force);
                    }
                    else
                    {
                        // Runs only on the frame input begins, because isMoving is set just after.
                        // ClapBack's StopAllCoroutines cancels a boost still pending.
                        StartCoroutine(BoostCD(0.05f));
                    }
                }
                else
                {
                    emitPartilces = true;
                    _rigidBody.AddForce(transform.forward * acceleration, ForceMode.Force);
                }
                isMoving = true;
            }
            else
            {
                // if the player isn't moving but there is a direction
                if (idleAcceleration > 0)
                {
                    emitPartilces = true;
                    _rigidBody.AddForce(transform.forward * idleAcceleration, ForceMode.Force);
                    isMoving = false;
                }
                else
                {
                    isMoving = false;
                }
            }


            // make the audio die down
            AudioSource asTemp = exhaustParticles.GetComponent<AudioSource>();
            if (emitPartilces)
            {


                if (exhaustParticles.isPlaying == false)
                {
                    exhaustParticles.Play();
                }


                // Thrusting restarts the fade and sets the exhaust to full volume.
                exhaustVolumeDownTimer = 0;
                asTemp.volume = exhuastMaxVolume;
            }
            else
            {
                exhaustParticles.Stop();
                if (asTemp.isPlaying)
                {
                    // The volume is computed from the timer before it advances. At 60 fps the
                    // timer gains about 0.033 per frame, and it is held at 1 once it passes 1,
                    // which keeps the volume at zero.
                    asTemp.volume = Mathf.Lerp(exhuastMaxVolume, 0, exhaustVolumeDownTimer);
                    if (exhaustVolumeDownTimer <= 1)
                    {
                        exhaustVolumeDownTimer += 2 * Time.deltaTime;
                    }
                    else
                    {
                        exhaustVolumeDownTimer = 1;
                    }

                }
            }


            // clapping
            if (!clapDone)
            {
                // ClampMagnitude only shortens the velocity and keeps its direction. The larger
                // clap-back cap holds until the target is hit or clapDone is restored.
                if (!hitTarget)
                {
                    // claphack
                    _rigidBody.velocity = Vector3.ClampMagnitude(_rigidBody.velocity, maxClapBackSpeed);
                }
                else
                {
                    _rigidBody.velocity = Vector3.ClampMagnitude(_rigidBody.velocity, maxSpeed);
                }
            }
            else
            {
                // normal restriction
                _rigidBody.velocity = Vector3.ClampMagnitude(_rigidBody.velocity, maxSpeed);
            }




        }

        /// <summary>
        /// Replaces all motion with a single impulse. On a mass of 1, boostSpeed 70 gives speed 70,
        /// which the maxSpeed cap of 50 cuts back to 50.
        /// </summary>
        public void Boost(Vector3 dir, float mag)
        {
            _rigidBody.velocity = Vector3.zero;
            _rigidBody.angularVelocity = Vector3.zero;

            _rigidBody.AddForce(dir * mag, ForceMode.Impulse);
            _rigidBody.velocity = Vector3.ClampMagnitude(_rigidBody.velocity, maxSpeed);
        }

        public void InitSpeed()
        {
            // A one-step push along the current facing, with the exhaust started even if no input
            // follows.
            _rigidBody.AddForce(transform.forward * 1000, ForceMode.Force);

            exhaustParticles.Play();
        }
        IEnumerator BoostCD(float time)
        {
            yield return new WaitForSeconds(time);

            Boost(transform.forward, boostSpeed);
        }

        /// <summary>
        /// Ticks the current ability only while it is active. A null ability is skipped.
        /// </summary>
        public void CheckSkillActivation()
        {
            Ability tempSkill = _playerBase.currentAbility;
            if (tempSkill != null)
            {
                if (_playerBase.currentAbility.thisAbilityIsActive)
                {
                    tempSkill.UpdateAbilty();
                }
            }
        }

        /// <summary>
        /// Entered from a parry with the enemy that fired. The ship faces the target with immunity
        /// on and control off, and every coroutine on this component is stopped, including a
        /// pending boost, earlier clap-back timers and unfinished shakes. A zero-duration shake
        /// follows unless an ability is active, and the launch comes 0.1 s later.
        /// </summary>
        public void ClapBack(GameObject targetValue)
        {
            // play Particles // and sound
            wrapParticles.gameObject.SetActive(true);
            wrapParticles.GetComponent<AudioSource>().Play();

            anim.enabled = true;

            // clapping
            clapDone = false;
            _playerBase.hasImmunity = true;
            isControlOn = false;

            _targetObj = targetValue;
            Vector3 dirToGo = _targetObj.transform.position - transform.position;

            dirToGo.Normalize();


            _rigidBody.velocity = Vector3.zero;
            _rigidBody.angularVelocity = Vector3.zero;
            transform.forward = dirToGo;

            // stop any cd
            StopAllCoroutines();

            // unless if the ability is active,
            // shake
            if (_playerBase.currentAbility != null)
            {
                if (!_playerBase.currentAbility.thisAbilityIsActive)
                {
                    StartCoroutine(_screenShake.ShakeVirtualCam(_vCam, camAmp, camFreq, 0));
                }
            }
            else
            {
                StartCoroutine(_screenShake.ShakeVirtualCam(_vCam, camAmp, camFreq, 0));
            }

            // The launch direction is flattened but not renormalised. A target direction of
            // (0.6,0.8,0) becomes (0.6,0,0), so the 250 impulse in ClapBackCD shrinks to 150.
            StartCoroutine(ClapBackCD(0.1f, new Vector3(dirToGo.x, 0, dirToGo.z)));
        }

        // simple accessor for other classes to use when they want to stop the player
        public void StopPlayer()
        {
            // Zeroes linear and angular velocity.
            _rigidBody.velocity = Vector3.zero;
            _rigidBody.angularVelocity = Vector3.zero;


        }
        /// <summary>
        /// Launches the ship, then gives it one second to strike the target before the missed-path
        /// timer runs.
        /// </summary>
        IEnumerator ClapBackCD(float time, Vector3 directValue)
        {
            yield return new WaitForSeconds(time);

            transform.forward = directValue;
            _rigidBody.AddForce(directValue * 250, ForceMode.Impulse);

            StartCoroutine(ClapBackMissedCD(1f));
        }

        /// <summary>
        /// Only reached if OnTriggerEnter did not stop the coroutines. Without a hit, the launch
        /// velocity is replaced by a small forward push. Control and the normal speed cap return,
        /// immunity ends, and the effects are hidden one second later.
        /// </summary>
        IEnumerator ClapBackMissedCD(float time)
        {
            yield return new WaitForSeconds(time);

            if (!hitTarget)
            {
                _rigidBody.velocity = Vector3.zero;
                _rigidBody.AddForce(transform.forward * 1400, ForceMode.Force);

                _rigidBody.angularVelocity = Vector3.zero;
            }


            if (ImmortalGameManager.GM.SfxOn)
            {
                SoundManager.PlaySound(clapBackRevDownClip);
            }
            clapDone = true;
            hitTarget = false;
            isControlOn = true;
            _playerBase.hasImmunity = false;

            // kill wrap faster

            StartCoroutine(KillParticle(1f));
        }


        /// <summary>
        /// Hides both effects, straightens the first child's rotation and stops the animator.
        /// </summary>
        IEnumerator KillParticle(float time)
        {
            yield return new WaitForSeconds(time);

            // sound halted
            wrapParticles.gameObject.SetActive(false);
            abilityParticles.SetActive(false);

            // reset rotation
            transform.GetChild(0).transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
            anim.enabled = false;
        }
        /// <summary>
        /// clapDone is set before the wait, so the cap drops back to maxSpeed at once, while
        /// control only returns 0.05 s later.
        /// </summary>
        IEnumerator ClapBackHitCD(float time)
        {
            clapDone = true;
            yield return new WaitForSeconds(time);
            hitTarget = false;
            isControlOn = true;
        }

        /// <summary>
        /// Immunity outlasts the hit by one second.
        /// </summary>
        IEnumerator ImmuneCD(float time)
        {
            yield return new WaitForSeconds(time);
            _playerBase.hasImmunity = false;
        }



        /// <summary>
        /// Reacts only to Enemy-tagged colliders, each of which must carry an EnemyBase. While
        /// immune, meaning during or just after a clap-back, every enemy touched takes one damage
        /// and scores. Only the clap-back target also triggers slow motion and the hit timers.
        /// Without immunity, contact damages both sides.
        /// </summary>
        public void OnTriggerEnter(Collider other)
        {
            if (other.tag == "Enemy")
            {
                // player is in hit zone
                if (_playerBase.hasImmunity == true)
                {

                    if (other.gameObject == _targetObj)
                    {
                        // add force, remove any previous velocity 
                        _rigidBody.velocity = _rigidBody.velocity * 0.1f;
                        _rigidBody.AddForce(transform.forward * 400, ForceMode.Force);
                        _rigidBody.angularVelocity = Vector3.zero;

                        //SLOW MOTION
                        _playerBase.ImpactSlowTimeDown();

                        hitTarget = true;
                        // Cancels ClapBackCD and ClapBackMissedCD, so the missed-path brake and
                        // its one-second control restore never run. The hit timers below take
                        // their place.
                        StopAllCoroutines();

                        // igore enemies to avoid force
                        StartCoroutine(ClapBackHitCD(0.05f));
                        StartCoroutine(ImmuneCD(1f));

                        // kill particles on time
                        StartCoroutine(KillParticle(0.2f));

                        // sound
                        if (ImmortalGameManager.GM.SfxOn)
                        {
                            // sound
                            SoundManager.PlaySound(clapBackRevDownClip);
                        }



                    }

                    // Damage
                    StartCoroutine(_screenShake.ShakeVirtualCam(_vCam, camAmp, camFreq, duration));

                    // damage
                    other.GetComponent<EnemyBase>().TakeDamage(1);


                    // mult thingy
                    _scoreManager.SetPlayerPos(transform);
                    // Score depends on the exact instance name, including the engine's "(Clone)"
                    // suffix; any other name scores nothing.
                    switch (other.name)
                    {
                        case "Stalled_Enemy(Clone)":
                            _scoreManager.IncrementScore(3, transform.position, true);
                            break;
                        case "SeekerEnemy(Clone)":
                            _scoreManager.IncrementScore(5, transform.position, true);
                            break;
                        case "ClapBacker(Clone)":
                            _scoreManager.IncrementScore(5, transform.position, true);
                            break;
                        case "LaserEye(Clone)":
                            _scoreManager.IncrementScore(15, transform.position, true);
                            break;
                        default:
                            // nothing
                            break;
                    }



                    // if the ability is not active
                    if (_playerBase.currentAbility == null || !_playerBase.currentAbility.thisAbilityIsActive)
                    {
                        // if the target is an enemy
                        if (other.GetComponent<EnemyBase>().isEnemy)
                        {
                            // score
                            _scoreManager.IncrementMultiplier();
                        }
                    }


                }
                else
                {
                    // player takes damage, bullets count
                    if (other.GetComponent<EnemyBase>().isEnemy)
                    {
                        // damage enemy
                        other.GetComponent<EnemyBase>().TakeDamage(1);

                        // shake and take damage
                        StartCoroutine(_screenShake.ShakeVirtualCam(_vCam, camAmp, camFreq, duration));
                        // Without immunity, only colliders whose EnemyBase reports isEnemy cost
                        // the player a point. Other Enemy-tagged contacts have no effect here.
                        _playerBase.TakeDamage(1);
                    }




                }
            }

        }
    }
}
