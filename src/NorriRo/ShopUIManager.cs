/*
 * Runs a swipeable ship shop. Awake spawns one hex panel per ship under shipListRef, spaced
 * rightward from screen centre, and wraps each in a ShopItem that holds a display copy of the
 * ship. FixedUpdate turns a horizontal touch drag into movement of swipeObj and calls ToggleNext
 * or TogglePrevious each time that object passes swipeMaxToggleStep. Those calls slide every hex
 * by one spacing and queue items in renderList, where ShopItem.Render animates them until their
 * renderUpdate count runs out. ShipButtonPressed equips an owned ship on the player and saves.
 * shopItemList, hexList and shipList share one order, and current indexes all three.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace NorriRo
{
    public class ShopUIManager : MonoBehaviour
    {
        /// <summary>
        /// Prefab cloned once per ship as its hex panel; ShopItem expects child 1 of each clone to
        /// carry a TextMeshProUGUI for the ship name.
        /// </summary>
        public GameObject shopUI;

        /// <summary>
        /// Index of the centred ship in shopItemList, shipList and hexList; ToggleNext and
        /// TogglePrevious keep it between 0 and Count - 1.
        /// </summary>
        public int current = 0;
        public int activeShip = 0;

        public GameObject playerRef;
        public GameObject swipeObj;

        public float swipeMaxSpeed = 10;
        public float swipeSensitivity = 100;
        /// <summary>
        /// Maps touch pixels to world x of swipeObj with the sign flipped, so at 1 a 200 px drag to
        /// the right moves swipeObj 200 units left.
        /// </summary>
        public float dragSensitivity = 1;
        /// <summary>
        /// How far swipeObj must move along x from prevSwipePos before one toggle fires.
        /// </summary>
        public float swipeMaxToggleStep = 10;
        public float swipeUpdateTime = 0.05f;
        /// <summary>
        /// Seconds put into an item's renderResetCounter whenever it is queued; when Render counts
        /// it down past zero, ResetRenderUpdate snaps its shader values and clears renderUpdate so
        /// it leaves renderList.
        /// </summary>
        float resetCounter = 5;

        PlayerBase _playerBase;
        PlayerMovement _playerMovement;
        /// <summary>
        /// The player's child 1, whose children are exhaust objects matched to ships by name.
        /// </summary>
        GameObject exhaustList;
        Rigidbody swipeRigidBody;

        List<ShopItem> shopItemList;
        GameObject[] hexList;

        float distanceX;
        /// <summary>
        /// Half the world vector from screen centre to the right edge at depth 15: the spacing
        /// between hexes and the shift of each toggle.
        /// </summary>
        Vector3 distanceOffset;
        public GameObject shipListRef;
        List<GameObject> shipList;
        /// <summary>
        /// Items still animating; FixedUpdate renders each once per step and drops it when
        /// renderUpdate reaches 0 or less, and every add is guarded by Contains so no item is
        /// listed twice.
        /// </summary>
        List<ShopItem> renderList;


        float swipeTimer = 0;
        GameObject hex;
        Touch myTouch;
        /// <summary>
        /// Whether a touch that had not ended existed at the end of the previous fixed step.
        /// </summary>
        bool touchHeld;

        /// <summary>
        /// Shown on ships not owned; Render compares material names with this name plus "
        /// (Instance)" to tell whether a copy still shows it.
        /// </summary>
        public Material holoMaterial;

        ScoreManager _scoreManager;

        void Awake()
        {
            _playerBase = playerRef.GetComponent<PlayerBase>();
            _playerMovement = playerRef.GetComponent<PlayerMovement>();
            // Needs an object tagged GameManager carrying a ScoreManager, or the GetComponent call
            // throws.
            _scoreManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<ScoreManager>();
            _scoreManager.UpdateShipCount();

            shopItemList = new List<ShopItem>();
            shipList = new List<GameObject>();

            exhaustList = playerRef.transform.GetChild(1).gameObject;
            swipeRigidBody = swipeObj.GetComponent<Rigidbody>();
            // Toggling is measured from swipeObj's starting position, so the first toggle needs a
            // full step from there.
            prevSwipePos = swipeObj.transform.position;

            GameObject cinemachinePool = GameObject.FindGameObjectWithTag("CinemachinePool");

            // GetComponentsInChildren returns shipListRef's own transform first and then all
            // descendants, not only direct children; the loop starts at 1 to skip the root.
            Transform[] childTransforms = shipListRef.GetComponentsInChildren<Transform>();
            for (int i = 1; i < childTransforms.Length; i++)
            {
                shipList.Add(childTransforms[i].gameObject);
            }

            hexList = new GameObject[shipList.Count];

            Camera camera = Camera.main;

            // All three points lie 15 units in front of the camera at mid height.
            Vector3 origin = camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 15f));
            Vector3 leftBorder = camera.ViewportToWorldPoint(new Vector3(0f, 0.5f, 15f));
            Vector3 rightBorder = camera.ViewportToWorldPoint(new Vector3(1f, 0.5f, 15f));

            distanceX = (rightBorder.x - origin.x) * 0.5f;
            // If the right edge is 8 units right of centre, the offset is 4, so hex i sits 4i
            // right of centre: hex 0 is centred and hex 2 is on the right edge.
            distanceOffset = (rightBorder - origin) * 0.5f;

            for (int i = 0; i < shipList.Count; i++)
            {
                hex = Instantiate(shopUI, origin, Quaternion.identity, transform);
                // LookAt points the forward axis at the camera; the 180 degree turn points it
                // away, the way a world-space canvas faces its viewer.
                hex.transform.LookAt(camera.transform.position);
                hex.transform.Rotate(0, 180, 0);

                Vector3 distPos = origin;
                distPos += distanceOffset * i;
                hex.transform.position = distPos;
                hex.transform.localScale = new Vector3(1.75f, 1.75f, 1.75f);
                hex.name = "Hex: " + shipList[i].name;
                hexList[i] = hex;
            }

            int objCount = childTransforms.Length;
            renderList = new List<ShopItem>();

            for (int i = 0; i < shipList.Count; i++)
            {
                // Every item gets cost -1, so for any currency of 0 or more the not-enough-funds
                // check in ShipButtonPressed never passes.
                shopItemList.Add(new ShopItem(shipList[i], -1, hexList[i], holoMaterial));
            }


            // current stays 0, so the shop always opens on ship 0, which is forced active and
            // owned whatever the saved data says.
            activeShip = _playerBase.ownedShipsInfo.currentShip;
            shopItemList[0].active = true;
            shopItemList[0].container.owned = true;
            shopItemList[0].blendValue = 0;
            // Turns off every exhaust; OnDisable or ShipButtonPressed turns the matching one back
            // on.
            ResetFeatureList(false);
            // Child 4 is the panel ShipButtonPressed shows when funds are short, and FixedUpdate
            // hides it again when an animation finishes.
            transform.GetChild(4).gameObject.SetActive(false);
            transform.GetChild(2).gameObject.SetActive(false);

            SetUpColorPallete();
        }



        Vector2 touchDownPos;
        Vector2 prevTouchPos;

        Vector3 prevSwipePos;
        Vector3 originPos;

        public AnimationClip animClip;
        Animation anim;

        /// <summary>
        /// Touch input is polled here, once per physics step.
        /// </summary>
        public void FixedUpdate()
        {
            
            if (Input.touchCount > 0)
            {
                myTouch = Input.touches[0];
                // A frame can pass with no fixed step, so a touch not held at the last step starts
                // a drag here even when its Began frame was missed.
                if (myTouch.phase == TouchPhase.Began || !touchHeld)
                {
                    // Starting a drag: remember where the finger and swipeObj began and stop the
                    // rigidbody so physics motion does not add to the drag.
                    prevTouchPos = myTouch.position;
                    touchDownPos = myTouch.position;
                    originPos = swipeObj.transform.position;
                    swipeRigidBody.velocity = Vector3.zero;
                    swipeRigidBody.angularVelocity = Vector3.zero;
                    swipeTimer = swipeUpdateTime;
                }
                if (myTouch.phase != TouchPhase.Ended)
                {
                    // swipeObj is set absolutely from the drag start, not moved by deltas; with
                    // dragSensitivity 1, a finger 30 px left of its start puts swipeObj 30 units
                    // right of originPos.
                    Vector3 swipeBuffer = (myTouch.position - touchDownPos);
                    swipeBuffer = new Vector3(swipeBuffer.x * -dragSensitivity * 1, 0, 0);
                    swipeObj.transform.position = originPos + swipeBuffer;
                }

                if(swipeTimer > 0)
                {
                    // In FixedUpdate, Time.deltaTime returns the fixed step length.
                    swipeTimer -= Time.deltaTime; 
                }
                else
                {
                    prevTouchPos = myTouch.position;
                    swipeTimer = swipeUpdateTime;
                }
                
            }
            // myTouch still holds the last touch read, so with no touches this is false.
            touchHeld = Input.touchCount > 0 && myTouch.phase != TouchPhase.Ended;

            // With step 10 and prevSwipePos.x 0, swipeObj at 10.5 fires ToggleNext and the next
            // toggle needs x of at least 20.5 or at most 0.5; a jump of 25 in one step still gives
            // one toggle, because prevSwipePos moves to the new position. prevSwipePos also moves
            // when the list is already at an end and the toggle does nothing.
            if (swipeObj.transform.position.x >= prevSwipePos.x + swipeMaxToggleStep)
            {
                Debug.Log(swipeObj.transform.position.x);
                ToggleNext();
                prevSwipePos = swipeObj.transform.position;
            }
            else if (swipeObj.transform.position.x <= prevSwipePos.x - swipeMaxToggleStep)
            {
                Debug.Log(swipeObj.transform.position.x);
                TogglePrevious();
                prevSwipePos = swipeObj.transform.position;
            }

            // Each item renders once per step here; the i-- after RemoveAt keeps the loop on the
            // element that moved into the freed slot.
            for (int i = 0; i < renderList.Count; i++)
            {
                renderList[i].Render();
                if (renderList[i].renderUpdate <= 0)
                {
                    transform.GetChild(4).gameObject.SetActive(false);
                    renderList[i].renderUpdate = 0;
                    renderList.RemoveAt(i--);
                }
            }
        }

        /// <summary>
        /// Recomputes the spacing for the current camera; existing hexes stay where they are, and
        /// only later toggles use the new value.
        /// </summary>
        void OnEnable()
        {
            Vector3 origin = Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 15f));
            Vector3 leftBorder = Camera.main.ViewportToWorldPoint(new Vector3(0f, 0.5f, 15f));
            Vector3 rightBorder = Camera.main.ViewportToWorldPoint(new Vector3(1f, 0.5f, 15f));

            distanceOffset = (rightBorder - origin) * 0.5f;

            // DeactivateMobileCircles here and ActivateMobileCircles in OnDisable are paired calls
            // on PlayerMovement.
            _playerMovement.DeactivateMobileCircles();
            if (shipList != null)
            {
                for (int i = 0; i < shipList.Count; i++)
                {
                    // Ownership comes from ImmortalGameManager.ownedShips keyed by
                    // ShipContainer.shipID; owned ships are queued so their hologram animates into
                    // the real material, and others are left unchanged.
                    if (ImmortalGameManager.ownedShips[shipList[i].GetComponent<ShipContainer>().shipID].owned)
                    {
                        shopItemList[i].container.owned = true;
                        shopItemList[i].renderResetCounter = resetCounter;
                        shopItemList[i].Render();
                        shopItemList[i].renderUpdate++;
                        if (!renderList.Contains(shopItemList[i]))
                        {
                            renderList.Add(shopItemList[i]);
                        }
                    }
                }
                SetUpColorPallete();
            }
        }

        /// <summary>
        /// Re-equips the exhaust for the saved ship when the shop closes.
        /// </summary>
        public void OnDisable()
        {
            _playerMovement.ActivateMobileCircles();

            int listIndex = 0;

            // Unity reports a destroyed object as false, so a lost exhaust container is fetched
            // again from the player if the player is active.
            if(!exhaustList && _playerBase.gameObject.activeInHierarchy)
            {
                exhaustList = _playerBase.transform.GetChild(1).gameObject;
            }

            // Turns children off up to and including the one named like the saved ship and stops
            // there, leaving later children unchanged; with no match all are off and child 0 is
            // switched back on.
            for (int i = 0; i < exhaustList.transform.childCount; i++)
            {
                exhaustList.transform.GetChild(i).gameObject.SetActive(false);
                // The saved currentShip is used as an index into shopItemList, so it must be below
                // the ship count.
                if (exhaustList.transform.GetChild(i).name == shopItemList[(_playerBase.ownedShipsInfo.currentShip)].name)
                {
                    listIndex = i;
                    break;
                }
            }
            exhaustList.transform.GetChild(listIndex).gameObject.SetActive(true);

            AudioSource temp = exhaustList.transform.GetChild(listIndex).GetComponent<AudioSource>();
            if (temp != null)
            {
                // The chosen exhaust's sound is registered with the SoundManager on the
                // ScoreManager's object.
                _scoreManager.GetComponent<SoundManager>().AddToSFX(temp);
            }

            _playerMovement.exhaustParticles = exhaustList.transform.GetChild(listIndex).GetComponent<ParticleSystem>();

        }

        /// <summary>
        /// Does nothing at the last item; otherwise moves the selection one to the right.
        /// </summary>
        public void ToggleNext()
        {
            
            if (current < shopItemList.Count - 1)
            {
                shopItemList[current].active = false;
                current++;
                shopItemList[current].active = true;

                // Child 7 is shown only when the newly centred ship is owned.
                transform.GetChild(7).gameObject.SetActive(shopItemList[current].container.owned);

                // Shifting every hex left by one spacing keeps hex current at screen centre; each
                // item is queued with a fresh counter so its scale and blend changes animate.
                for (int i = 0; i < shopItemList.Count; i++)
                {
                    Vector3 newPos = hexList[i].transform.position;
                    newPos -= distanceOffset;
                    hexList[i].transform.position = newPos;

                    shopItemList[i].renderResetCounter = resetCounter;
                    shopItemList[i].Render();
                    shopItemList[i].renderUpdate++;
                    if (!renderList.Contains(shopItemList[i]))
                    {
                        renderList.Add(shopItemList[i]);
                    }
                }
                if (current >= shopItemList.Count -1)
                {
                    transform.GetChild(3).gameObject.SetActive(false);
                }
                else
                {
                    transform.GetChild(2).gameObject.SetActive(true);
                }
                SetUpColorPallete();
            }
            
        }

        /// <summary>
        /// Mirror of ToggleNext: does nothing at index 0 and otherwise moves every hex right by one
        /// spacing.
        /// </summary>
        public void TogglePrevious()
        {
            
            if (current > 0)
            {
                shopItemList[current].active = false;
                current--;
                shopItemList[current].active = true;

                transform.GetChild(7).gameObject.SetActive(shopItemList[current].container.owned);

                for (int i = 0; i < shopItemList.Count; i++)
                {
                    Vector3 newPos = hexList[i].transform.position;
                    newPos += distanceOffset;
                    hexList[i].transform.position = newPos;

                    shopItemList[i].renderResetCounter = resetCounter;
                    shopItemList[i].Render();
                    shopItemList[i].renderUpdate++;
                    if (!renderList.Contains(shopItemList[i]))
                    {
                        renderList.Add(shopItemList[i]);
                    }
                }
                if (current > 0)
                {
                    transform.GetChild(3).gameObject.SetActive(true);
                }
                else
                {
                    transform.GetChild(2).gameObject.SetActive(false);
                }
                SetUpColorPallete();
            }
        }

        /// <summary>
        /// Child 6 holds the palette buttons and is shown only for an owned ship.
        /// </summary>
        public void SetUpColorPallete()
        {
            if (shopItemList[current].container.owned)
            {
                transform.GetChild(6).gameObject.SetActive(true);
                // Selects button nextPalleteIndex - 1, so with the starting palette 1 child 0 is
                // selected.
                transform.GetChild(6).GetChild(shopItemList[current].nextPalleteIndex - 1).GetComponent<Button>().Select();
                string tempString = shipList[current].GetComponent<ShipContainer>().shipID;
                // shipVariants is the number of unlocked variants stored for this ship ID.
                int index = ImmortalGameManager.ownedShips[tempString].shipVariants;
                // Child 0 is skipped; child i is enabled only when shipVariants is greater than i,
                // so with 3 variants children 1 and 2 are enabled and 3 onward are disabled.
                for (int i = 1; i < transform.GetChild(6).childCount; i++)
                {
                    if (debug)
                    {
                        index = i;
                    }
                    if (index > i)
                    {
                        transform.GetChild(6).GetChild(i).GetComponent<Image>().fillAmount = index;
                        transform.GetChild(6).GetChild(i).GetComponent<Button>().enabled = true;
                    }
                    else
                    {
                        transform.GetChild(6).GetChild(i).GetComponent<Image>().fillAmount = 0;
                        transform.GetChild(6).GetChild(i).GetComponent<Button>().enabled = false;
                    }
                }
            }
            else
            {
                transform.GetChild(6).gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Clears the current item's animation state before SwitchPallete starts a dissolve, then
        /// queues the item so FixedUpdate plays the dissolve.
        /// </summary>
        public void SwitchColorPallete(int index)
        {
            transform.GetChild(6).gameObject.SetActive(true);
            shopItemList[current].ResetRenderUpdate(resetCounter);
            shopItemList[current].SwitchPallete(index);
            if (!renderList.Contains(shopItemList[current]))
            {
                renderList.Add(shopItemList[current]);
            }
        }

        //Reset the swiping position back to 0
        public void Reset()
        {
            // Moving every hex right by current spacings undoes all toggles; with current 3 each
            // hex moves 3 * distanceOffset. Items are rendered once here but not queued, and the
            // child 2, 3 and 7 controls are not updated.
            shopItemList[current].active = false;
            shopItemList[0].active = true;
            for (int i = 0; i < shopItemList.Count; i++)
            {
                Vector3 newPos = hexList[i].transform.position;
                newPos += distanceOffset * current;
                hexList[i].transform.position = newPos;
                shopItemList[i].Render();
            }
            current = 0;
        }

        public void ResetFeatureList(bool value)
        {
            for (int i = 0; i < exhaustList.transform.childCount; i++)
            {
                exhaustList.transform.GetChild(i).gameObject.SetActive(value);
            }
        }

        /// <summary>
        /// Runs three checks in order: too little currency shows child 4; a purchase branch, which
        /// also needs debug, marks the ship owned and raises its ownership data in
        /// ImmortalGameManager; then any owned ship, including one bought in this same call, is
        /// equipped.
        /// </summary>
        public void ShipButtonPressed()
        {
            if (!shopItemList[current].container.owned && _playerBase.currency < shopItemList[current].cost)
            {
                transform.GetChild(4).gameObject.SetActive(true);
            }
            if (!shopItemList[current].container.owned && debug && _playerBase.currency >= shopItemList[current].cost)
            {
                shopItemList[current].container.owned = true;
                shopItemList[current].renderUpdate++;
                if (!renderList.Contains(shopItemList[current]))
                {
                    renderList.Add(shopItemList[current]);
                }
                shopItemList[current].renderResetCounter = resetCounter;
                string tempString = shipList[current].GetComponent<ShipContainer>().shipID;
                ImmortalGameManager.ownedShips[tempString].owned = true;
                ImmortalGameManager.ownedShips[tempString].shipVariants++;
                _scoreManager.UpdateShipCount();
            }
            if (shopItemList[current].container.owned)
            {

                // Makes the palette previewed in the shop the ship's committed palette.
                shopItemList[current].currentPalleteIndex = shopItemList[current].nextPalleteIndex;
                int index = _playerBase.ownedShipsInfo.currentShip;
                // The old exhaust is found by ship index here, while the loop below finds the new
                // one by name.
                exhaustList.transform.GetChild(index).gameObject.SetActive(false);
                activeShip = current;
                // OnDisable later reads this value as an index into shopItemList.
                _playerBase.ownedShipsInfo.currentShip = current;
                shopItemList[current].Render();
                shopItemList[current].renderResetCounter = resetCounter;
                _playerBase.myShipModel = shopItemList[current].ship.GetComponent<MeshFilter>().mesh;
                // Renderer.material gives an instance, so the player's material is separate from
                // the shop copy's. While the copy still shows the hologram, the ship's own material
                // is taken.
                Material shown = shopItemList[current].ship.GetComponent<Renderer>().material;
                _playerBase.myShipMat = shown.name == holoMaterial.name + " (Instance)" ? shopItemList[current].shipMaterial : shown;
                _playerBase.transform.GetChild(0).GetComponent<MeshFilter>().mesh = _playerBase.myShipModel;


                _playerBase.transform.GetChild(0).GetComponent<Renderer>().material = _playerBase.myShipMat;

                // Render uses _BlendValue 0 for the centred ship, so the player model gets the
                // same look.
                _playerBase.transform.GetChild(0).GetComponent<Renderer>().material.SetFloat("_BlendValue", 0);

                int listIndex = 0;
                // Same name match as in OnDisable: children up to the match are turned off and the
                // match, or child 0 if none, is turned on.
                for (int i = 0; i < exhaustList.transform.childCount; i++)
                {
                    exhaustList.transform.GetChild(i).gameObject.SetActive(false);
                    if (exhaustList.transform.GetChild(i).name == shopItemList[current].name)
                    {
                        listIndex = i;
                        break;
                    }
                }
                exhaustList.transform.GetChild(listIndex).gameObject.SetActive(true);

                _playerMovement.exhaustParticles = exhaustList.transform.GetChild(listIndex).GetComponent<ParticleSystem>();

                // Saves after every equip, with the new currentShip and palette included.
                ImmortalGameManager.SaveToPlayerFile(_playerBase);
            }

        }

        public List<int> shipRequirement;
        /// <summary>
        /// Gates the purchase branch of ShipButtonPressed and replaces the variant count inside the
        /// SetUpColorPallete loop.
        /// </summary>
        public bool debug;
        [Range(0, 20)]
        public int debugShipCount;
        /// <summary>
        /// Pairs a hex with a display copy of one ship and animates that copy: each Render call
        /// steps its scale, hologram fade, blend and palette dissolve, and renderUpdate counts
        /// pending transitions, which ShopUIManager uses to decide when to stop rendering it.
        /// </summary>
        public class ShopItem
        {
            public string name;
            public GameObject ship;
            public ShipContainer container;
            public int cost;
            public Vector3 position;
            public GameObject hex;
            public bool active;
            public ShopUIManager shopUIManager;
            public int renderUpdate;

            public Material shipMaterial;
            public Material holoMaterial;
            public ShopItem(GameObject ship, int cost, GameObject hex, Material holo)
            {
                name = ship.name;

                // container belongs to the source ship under shipListRef, not to the copy, so
                // owned is set on the source's component.
                container = ship.GetComponent<ShipContainer>();
                
                // The copy is placed under the hex at local z 50 and is the object Render changes.
                this.ship = Instantiate(ship);
                this.cost = cost;
                this.hex = hex;
                this.hex.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = ship.name;
                this.ship.transform.SetParent(this.hex.transform);
                this.ship.transform.position = this.hex.transform.position;
                this.ship.transform.localPosition = new Vector3(0, 0, 50);
                this.ship.SetActive(true);

                // The source's own material is kept so Render can swap it back in after the
                // hologram.
                shipMaterial = ship.GetComponent<Renderer>().material;
                holoMaterial = holo;

                active = false;

                // The hex was instantiated under ShopUIManager's transform, so the copy's
                // grandparent is the manager.
                shopUIManager = this.ship.transform.parent.parent.GetComponent<ShopUIManager>();


                renderUpdate = 0;
                // Starts fully blended; Render then moves blendValue toward 0 or 0.6.
                blendValue = 1;
                Render();
            }

            public float blendValue;
            public float targetValue = 1;
            public int currentPalleteIndex = 1;
            public int nextPalleteIndex = 1;
            public float renderResetCounter = 10;
            /// <summary>
            /// One animation step, also used as a refresh; FixedUpdate calls it once per physics
            /// step while the item is queued.
            /// </summary>
            public void Render()
            {
                renderResetCounter -= Time.deltaTime;
                ChangeUIFormat();

                if (renderResetCounter <= 0)
                {
                    // When the queue time runs out, ResetRenderUpdate snaps the shader values and
                    // sets renderUpdate to 0 so FixedUpdate drops the item.
                    ResetRenderUpdate(5);
                }
                if (!container.owned)
                {
                    // Ships not owned are given the hologram on every call.
                    ship.GetComponent<Renderer>().material = holoMaterial;
                }
                else
                {
                    // Reading Renderer.material makes an instance whose name gains " (Instance)",
                    // so this tells whether the copy still shows the hologram.
                    if (ship.GetComponent<Renderer>().material.name == holoMaterial.name + " (Instance)")
                    {
                        // _AlphaMulti rises by 1 per call, and on the first call it goes above 10
                        // the copy switches to its real material and one pending transition ends.
                        ship.GetComponent<Renderer>().material.SetFloat("_AlphaMulti", ship.GetComponent<Renderer>().material.GetFloat("_AlphaMulti") + 1);

                        if (ship.GetComponent<Renderer>().material.GetFloat("_AlphaMulti") > 10)
                        {
                            ship.GetComponent<Renderer>().material = shipMaterial;
                            ship.GetComponent<Renderer>().material.SetFloat("_BlendValue", 1);
                            renderUpdate--;
                        }
                        
                    }
                    else
                    {
                        // The centred ship aims for blend 0 and the others for 0.6.
                        targetValue = 0;
                        if (!active)
                        {
                            targetValue = 0.6f;
                        }

                        // Steps of 0.03 mean 1 to 0 takes 34 calls and 1 to 0.6 takes 14; landing
                        // on the target ends one pending transition.
                        if (blendValue > targetValue)
                        {
                            blendValue -= 0.03f;
                            if(blendValue <= targetValue)
                            {
                                blendValue = targetValue;
                                renderUpdate--;
                            }
                        }
                            
                        else if(blendValue < targetValue)
                        {
                            blendValue += 0.03f;
                            if (blendValue >= targetValue)
                            {
                                blendValue = targetValue;
                                renderUpdate--;
                            }
                        }
                            

                        ship.GetComponent<Renderer>().material.SetFloat("_BlendValue", blendValue);
                        // Also advances any palette dissolve, so palette changes only progress
                        // while owned ships render.
                        SwitchColorPallete();
                    }
                }

            }

            /// <summary>
            /// The centred copy is 15 times the hex scale and others are 6 times, so with hex scale
            /// 1.75 that is 26.25 against 10.5.
            /// </summary>
            public void ChangeUIFormat()
            {
                if (active)
                {
                    ship.transform.localScale = hex.transform.localScale * 15;
                    ship.transform.localPosition = new Vector3(0, 0, 50);
                    hex.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = name;
                }
                else
                {
                    ship.transform.localScale = hex.transform.localScale * 6;
                    ship.transform.localPosition = new Vector3(0, 0, 50);
                }
            }

            /// <summary>
            /// Does nothing if the shader already holds this palette index.
            /// </summary>
            public void SwitchPallete(int index)
            {
                if(index == ship.GetComponent<Renderer>().material.GetFloat("_ColorPalleteIndex"))
                {
                    return;
                }
                // _BaseColor is set to the texture of the palette being left, since
                // nextPalleteIndex is not updated yet, and the dissolve starts at 1;
                // SwitchColorPallete swaps in the new texture when it reaches 0.
                Texture tempTexture = ship.GetComponent<Renderer>().material.GetTexture("_ColorPallete" + nextPalleteIndex);
                ship.GetComponent<Renderer>().material.SetTexture("_BaseColor", tempTexture);
                ship.GetComponent<Renderer>().material.SetFloat("_ColorPalleteIndex", index);
                ship.GetComponent<Renderer>().material.SetFloat("_DisolveValue", 1);
                nextPalleteIndex = index;
                Render();
                renderUpdate++;
            }

            /// <summary>
            /// Snaps to a resting state: dissolve 0, blend at its target for owned ships, and no
            /// pending transitions.
            /// </summary>
            public void ResetRenderUpdate(float resetTime)
            {
                renderResetCounter = resetTime;
                renderUpdate = 0;
                ship.GetComponent<Renderer>().material.SetFloat("_DisolveValue", 0);
                if (container.owned)
                {
                    ship.GetComponent<Renderer>().material.SetFloat("_BlendValue", targetValue);
                }
            }

            /// <summary>
            /// Lowers _DisolveValue by 0.02 per call; going from palette 1 to 2 takes about 50
            /// calls before _BaseColor becomes _ColorPallete2 and one pending transition ends.
            /// </summary>
            public void SwitchColorPallete()
            {
                float disolveValue = ship.GetComponent<Renderer>().material.GetFloat("_DisolveValue");

                if (disolveValue > 0)
                {
                    disolveValue -= 0.02f;
                    ship.GetComponent<Renderer>().material.SetFloat("_DisolveValue", disolveValue);
                    if (disolveValue <= 0)
                    {
                        Texture tempTexture = ship.GetComponent<Renderer>().material.GetTexture("_ColorPallete" + nextPalleteIndex);
                        ship.GetComponent<Renderer>().material.SetTexture("_BaseColor", tempTexture);

                        renderUpdate--;
                    }
                }
                else
                {
                    ship.GetComponent<Renderer>().material.SetFloat("_DisolveValue", 0);
                }
                
            }
        }
    }
}
