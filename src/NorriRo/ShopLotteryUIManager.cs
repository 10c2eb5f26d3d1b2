/*
 * Runs the ship lottery screen: spending lottery tickets unlocks a random ship, or one more colour
 * palette for a ship already owned. A button press resets the display and plays the lotto effect.
 * Update waits for that effect to reach its end state and then runs the draw after a short delay.
 * The draw updates the shared ImmortalGameManager.ownedShips table and the player's owned count,
 * refreshes ScoreManager's ship counter and saves the player file. Enabling and disabling the
 * screen swap the currency icon and the number shown in lottoText.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using TMPro;
using UnityEngine.UI;

namespace NorriRo
{
    public class ShopLotteryUIManager : MonoBehaviour
    {
        public GameObject shopLotteryUI;
        public GameObject shipListRef;
        public ShopUIManager shopUIManager; 
      
        List<GameObject> shipList;

        public GameObject playerRef;
        PlayerBase _playerBase;
        public GameObject currencyObj;
        private GameObject display;

        public int cost;
        public TextMeshProUGUI costText;
        public TextMeshProUGUI lottoText;
        public Image currencyIcon;
        public Sprite lottoIconTexture;
        public Sprite starsIconTexture;
        private bool update;
        public bool debug;

        private ScoreManager _scoreManager;

        public AnimationClip animClip;
        private Animation anim;
        private int totalShips;
        private int oldNumStore;

        private float delayCount = 1f;
        private float waitTime = 1f;

        private LottoEffect lottoEffect;

        int numColorPalletes = 2;

        private void Awake()
        {
            // Turning the shop UI on and then off lets Unity run its Awake and OnEnable once, and
            // it ends up hidden.
            shopUIManager.gameObject.SetActive(true);
            shopUIManager.gameObject.SetActive(false);
            _playerBase = playerRef.GetComponent<PlayerBase>();

            shipList = new List<GameObject>();
            totalShips = 0;

            // With includeInactive true, the result holds shipListRef's own Transform at index 0
            // and then every descendant. So the loop starts at 1 and reads shipIDList at i - 1,
            // which pairs each child with an ID in order.
            Transform[] ships = shipListRef.GetComponentsInChildren<Transform>(true);

            for (int i = 1; i < ships.Length; i++)
            {
                shipList.Add(ships[i].gameObject);

                var ship = ImmortalGameManager.ownedShips[ImmortalGameManager.shipIDList[i - 1]];

                // totalShips counts every palette already unlocked across all ships. RandomShip
                // compares it with the number of ships times numColorPalletes to tell when nothing
                // is left to win.
                totalShips += ship.shipVariants;
            }

            Camera cam = Camera.main;

            Vector3 center = cam.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 15));
            Vector3 left = cam.ViewportToWorldPoint(new Vector3(0, 0.5f, 15));
            Vector3 right = cam.ViewportToWorldPoint(new Vector3(1f, 0.5f, 15));

            // The child indices below are fixed. 0 is a fill image, 2 is the rotating ship model,
            // 3 is a particle system, 4 is the result label, 5 is shown for a new ship and 6
            // carries the _AlphaBlend material.
            display = shopLotteryUI.transform.GetChild(0).gameObject;
            display.transform.position = center;
            display.transform.LookAt(cam.transform.position);
            display.transform.Rotate(0, 180, 0);
            float width = (right.x - center.x) * 0.66f;
            display.transform.localScale = new Vector3(1.75f, 1.75f, 1.75f);
            display.transform.GetChild(0).GetComponent<Image>().fillAmount = 0;
            display.transform.GetChild(3).GetComponent<ParticleSystem>().Stop();
            display.transform.GetChild(4).GetComponent<TextMeshProUGUI>().text = string.Empty;

            costText.text = string.Empty + cost;
            display.transform.GetChild(6).GetComponent<Renderer>().materials[0].SetFloat("_AlphaBlend", 0);

            _scoreManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<ScoreManager>();
            _scoreManager.UpdateShipCount();

            if (display.transform.GetChild(2).gameObject.GetComponent<Animation>() == null)
            {
                display.transform.GetChild(2).gameObject.AddComponent<Animation>();
            }

            anim = display.transform.GetChild(2).gameObject.GetComponent<Animation>();
            // The legacy Animation component plays only clips marked legacy, so the flag is set
            // before the clip is added and looped.
            animClip.legacy = true;
            anim.AddClip(animClip, "Rotate");
            anim["Rotate"].wrapMode = WrapMode.Loop;
            anim.Play("Rotate");


            lottoEffect = transform.GetChild(0).GetChild(7).GetComponent<LottoEffect>();
        }

        public void Update()
        {
            lottoText.text = string.Empty + _playerBase.lottoTicket;

            // The update flag is set only by ShipButtonPressed and cleared here, so each purchase
            // leads to one draw once the effect ends.
            if (lottoEffect.currentState == LottoEffect.State.end && update == true)
            {
                StartCoroutine(RandomShip(0.15f));
                update = false;
                display.transform.GetChild(1).gameObject.SetActive(true);
                display.transform.GetChild(4).gameObject.SetActive(true);
            }
        }
        
        /// <summary>
        /// Draws a ship, unlocks it or its next palette, and saves the result.
        /// </summary>
        public void RandomShip()
        {
            int random = UnityEngine.Random.Range(0, shipList.Count);
            string id = shipList[random].GetComponent<ShipContainer>().shipID;

            if (ImmortalGameManager.ownedShips[id].owned == true)
            {
                // The more ships are owned, the fewer extra rolls are made to find an unowned one.
                // With 1 owned it gives (5-1)/1 = 4 retries; with 2 owned, 3/2 truncates to 1;
                // with 5 or more it gives 0 or less, so the loop does not run.
                int retries = (int)((float)(5 - _playerBase.ownedShipsInfo.ownedShipCount) / _playerBase.ownedShipsInfo.ownedShipCount);

                for (int i = 0; i < retries; i++)
                {
                    random = UnityEngine.Random.Range(0, shipList.Count);
                    id = shipList[random].GetComponent<ShipContainer>().shipID;

                    if (ImmortalGameManager.ownedShips[id].owned == false)
                        break;
                }

                // When every palette is counted as unlocked, the ticket cost that
                // ShipButtonPressed took is given back and no draw happens.
                if (totalShips >= ImmortalGameManager.ownedShips.Count * numColorPalletes)
                {
                    _playerBase.lottoTicket += cost;
                    display.transform.GetChild(4).GetComponent<TextMeshProUGUI>().text = "Lottery Empty :(";
                    return;
                }

                // Re-rolls until the ship has fewer than numColorPalletes variants. This check
                // only runs when the first pick was already owned.
                while (ImmortalGameManager.ownedShips[id].shipVariants >= numColorPalletes)
                {
                    random = UnityEngine.Random.Range(0, shipList.Count);
                    id = shipList[random].GetComponent<ShipContainer>().shipID;
                }
            }

            GameObject selectedShip = shipList[random];
            totalShips++;

            if (ImmortalGameManager.ownedShips[id].owned == false)
            {
                 display.transform.GetChild(5).gameObject.SetActive(true);
                ImmortalGameManager.ownedShips[id].owned = true;
                // A newly won ship starts at variant 1, so later wins of the same ship move on to
                // palette 2.
                ImmortalGameManager.ownedShips[id].shipVariants = 1;
                _playerBase.ownedShipsInfo.ownedShipCount++;
                display.transform.GetChild(2).GetComponent<MeshFilter>().mesh = selectedShip.GetComponent<MeshFilter>().mesh;
                display.transform.GetChild(2).GetComponent<Renderer>().material = selectedShip.GetComponent<Renderer>().material;
                display.transform.GetChild(4).GetComponent<TextMeshProUGUI>().text = selectedShip.name;
                
                display.transform.GetChild(4).gameObject.SetActive(true);
                _scoreManager.UpdateShipCount();
            }
            else
            {
                display.transform.GetChild(2).GetComponent<MeshFilter>().mesh = selectedShip.GetComponent<MeshFilter>().mesh;
                display.transform.GetChild(2).GetComponent<Renderer>().material = selectedShip.GetComponent<Renderer>().material;
                // The variant count goes up first, so a ship at 1 reads "_ColorPallete2" and shows
                // it as the base colour. Reading .material gives this renderer its own material
                // instance, so the listed ship's material is left alone.
                int newVariant = ++ImmortalGameManager.ownedShips[id].shipVariants;

                var pallete = display.transform.GetChild(2).GetComponent<Renderer>().material.GetTexture("_ColorPallete" + newVariant);

                display.transform.GetChild(2).GetComponent<Renderer>().material.SetTexture("_BaseColor", pallete);
                display.transform.GetChild(2).GetComponent<Renderer>().material.SetFloat("_DisolveValue", 1);
                display.transform.GetChild(4).gameObject.SetActive(true);

                display.transform.GetChild(4).GetComponent<TextMeshProUGUI>().text = "New Skin Unlock ";
            }

            ImmortalGameManager.SaveToPlayerFile(_playerBase);
            
        }

        IEnumerator RandomShip(float time)
        {
            // Waits the given seconds, then runs the draw.
            yield return new WaitForSeconds(time);
            RandomShip();
        }

        public void ShipButtonPressed()
        {
            // With debug on, the draw is allowed without funds, but the cost is still taken off
            // and the count is clamped at zero.
            if (debug == true || _playerBase.lottoTicket >= cost)
            {
                // ClearLot runs before the cost is taken off, so it sees the ticket count from
                // before this purchase when it decides whether to enable the lotto effect.
                ClearLot();
                lottoEffect.Play();
                display.transform.GetChild(1).gameObject.SetActive(false);
                update = true;
                _playerBase.lottoTicket -= cost;
                if (_playerBase.lottoTicket <= 0)
                    _playerBase.lottoTicket = 0;

                _scoreManager.UpdateShipCount();
                delayCount = waitTime;
            }
            else
            {
                display.transform.GetChild(4).GetComponent<TextMeshProUGUI>().text = "Not Enough Funds";
            }
        }

        /// <summary>
        /// Puts the display back to its empty state. The lotto effect object stays active only
        /// while tickets remain or debug is on.
        /// </summary>
        private void ClearLot()
        {
            display.transform.GetChild(3).GetComponent<ParticleSystem>().gameObject.SetActive(false);
            display.transform.GetChild(2).GetComponent<MeshFilter>().mesh = null;
            display.transform.GetChild(4).GetComponent<TextMeshProUGUI>().text = string.Empty;
            display.transform.GetChild(0).GetComponent<Image>().fillAmount = 0;
            display.transform.GetChild(5).gameObject.SetActive(false);
            display.transform.GetChild(6).GetComponent<Renderer>().material.SetFloat("_AlphaBlend", 0);
            if (_playerBase.lottoTicket > 0 || debug == true)
            {
                lottoEffect.gameObject.SetActive(true);
            }
            else
            {
                lottoEffect.gameObject.SetActive(false);
            }
        }

        private void OnDisable()
        {
            ClearLot();

            currencyIcon.sprite = starsIconTexture;
            // Restores the number that OnEnable read from lottoText, since Update overwrote it
            // with the ticket count.
            lottoText.text = string.Empty + oldNumStore;
        }

        private void OnEnable()
        {
            display.transform.GetChild(2).GetComponent<Animation>().Play("Rotate");

            ClearLot();
            // Saves the number shown before this screen took over the label. If the text is not a
            // number, oldNumStore becomes 0.
            int.TryParse(lottoText.text, out oldNumStore);

            currencyIcon.sprite = lottoIconTexture;

        }
    }
}
