using UnityEngine;
using UnityEngine.EventSystems;

namespace NorriRo
{
    /// <summary>
    /// Screen thumbstick that turns drag offset from its resting point into a flat (x, 0, z) move
    /// direction plus a clamped radius.
    /// </summary>
    public class AnologStickScript : MonoBehaviour, IDragHandler, IPointerDownHandler, IPointerUpHandler
    {
        // Getting the player movement script
        PlayerMovement _playerMovement;

        /// <summary>
        /// Resting position of the stick in world space and that position in screen space; drags
        /// are measured from the screen one.
        /// </summary>
        Vector3 originPos;
        Vector3 screenPos;

        // getting the position of where ever the mouse is being held down
        Vector3 touchPos;


        // This is the GameObject which represents the movable joystick that player controls
        public GameObject AnologStick;

        // This variable represents the maxmium mangitude which the joystick can go on the 2d canvas
        public float maxRadius;

        // This variable represents the direction which the player will move based on the position of the joystick
        public Vector3 direction;

        // This represents the distance which the joystick will be from the center of the screen (our camera)
        public float radius;

        // Sensitivity
        public float sensitivity = 0.5f;

        /// <summary>
        /// Set only between pointer down and pointer up.
        /// </summary>
        private bool pressed = false;


        /// <summary>
        /// Screen position is taken once, so moving the stick or camera afterwards leaves the
        /// centre out of date.
        /// </summary>
        void Start()
        {
            // Getting the player movement scripts
            _playerMovement = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>().GetPlayer().GetComponent<PlayerMovement>();

            // Getting the original position of the joystick
            originPos = AnologStick.transform.position;

            // Converting it to the canvas(our) prespective
            screenPos = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<ScreenShake>().WorldToScreenSpace(originPos);

        }

        /// <summary>
        /// Offset = (touch - centre) * sensitivity. With sensitivity 0.5 and a 200 px drag right,
        /// the offset is 100, then clamped to maxRadius.
        /// </summary>
        void Update()
        {
            // Checking if player movement is true
            if (_playerMovement.movementOn && pressed)
            {
                // Get distance relative to joystick center
                Vector3 tempPos = new Vector3((touchPos.x - screenPos.x) * sensitivity, (touchPos.y - screenPos.y) * sensitivity, 0);

                // Changing the radius of the joystick
                tempPos = Vector3.ClampMagnitude(tempPos, maxRadius);

                // Getting direction and converting it into 3d space
                direction = (tempPos).normalized;
                // Screen y becomes world z, so pushing up moves the craft along +z.
                direction = new Vector3(direction.x, 0, direction.y);

                // Set stick radius
                radius = tempPos.magnitude;

                // Move joystick
                AnologStick.transform.localPosition = tempPos;
            }
            else
            {
                // Direction and radius keep their last values on release; only the stick visual
                // resets.
                AnologStick.transform.localPosition = Vector3.zero;
            }
        }


        #region API

        /// <summary>
        /// Moves during a drag only update touchPos; Update applies them.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            touchPos = eventData.position;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Turning on player movement
            _playerMovement.movementOn = true;

            // setting the boolean to pressed to true
            pressed = true;

            // Getting the players finger position to move the joystick
            touchPos = eventData.position;
        }

        /// <summary>
        /// Turns movement off for everything reading movementOn, not just this stick.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            // Turning off player movement
            _playerMovement.movementOn = false;
            pressed = false;
        }

        #endregion
    }
}
