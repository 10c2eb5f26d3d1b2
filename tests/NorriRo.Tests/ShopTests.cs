/*
 * Exercises the ship shop carousel and the lottery from the menu: browsing by buttons and swipes,
 * equipping ships and palettes, rolling tickets, and seeing the results saved and restored after a
 * restart. A plain launch owns only the first of six ships and has no tickets. Saved instead
 * writes a player.sav that sets each ship's variant count and the ticket count. Helpers find live
 * objects by name to read their text, materials and scales, and ImmortalGameManager's owned-ship
 * table, indexed through shipIDList, shows what the game holds.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace NorriRo.Tests
{
    /// <summary>Ship shop (SH1-SH4) and lottery (LO1-LO3), from the menu of a launch.</summary>
    public class ShopTests
    {
        static ShopUIManager Shop => TestGame.Find<ShopUIManager>();
        static ShopLotteryUIManager Lottery => TestGame.Find<ShopLotteryUIManager>();
        /// <summary>
        /// Looks ship i up through shipIDList, so indices 0 to 5 follow the save's ship order.
        /// </summary>
        static ShipContainer Owned(int ship) => ImmortalGameManager.ownedShips[ImmortalGameManager.shipIDList[ship]];
        /// <summary>
        /// Takes the first active object with that name; First throws if none is shown, which also
        /// fails the test.
        /// </summary>
        static GameObject Live(string name) => EngineHost.AllObjects().First(g => g.name == name && g.activeInHierarchy);
        static string Text(string name) => Live(name).GetComponent<TextMeshProUGUI>().text;
        static string SaveFile(TestGame game) => File.ReadAllText(game.SaveFile);
        /// <summary>
        /// The first renderer under a ship's hex, whose local scale shows which ship is drawn
        /// large.
        /// </summary>
        static Transform Ship(string name) => Live("Hex: " + name).GetComponentsInChildren<Renderer>()[0].transform;

        /// <summary>A launch on a save where ship i is held at variants[i] (0: not owned), with the given tickets.</summary>
        static TestGame Saved(int tickets, params int[] variants) =>
            Play.Launch(new[] { "TutorialOn=False", "PlayerLvl=1", "LottoTicket=" + tickets, "OwnedShipCount=" + variants.Count(v => v > 0), "TotalShipCount=6" }
                .Concat(variants.Select((v, i) => "Ship=" + ImmortalGameManager.shipIDList[i] + "\t" + (v > 0) + "\t" + v)));

        [Fact]
        public void SH1_ShopOpensOnTheShipCarouselAndClosingBringsBackTheMenuAndExhaust()
        {
            using var game = new TestGame();
            game.Run("click UIManager.ToggleUIElement ShipShopUI", "wait 0.5");
            string screen = game.Screen();
            Assert.Contains("shipShopUI", screen);
            Assert.DoesNotContain("MenuUI", screen);
            foreach (string ship in new[] { "Falcon", "Viper", "Raven", "Comet", "Nova", "Wasp" }) Assert.Contains("ShipName: " + ship, screen);
            // A plain launch owns one ship of six.
            Assert.Contains("ShopShipCountText: 1/6", screen);
            // An owned ship's material is named after the ship, and a locked ship uses the shop's
            // holo material.
            Assert.StartsWith("Falcon", Live("Hex: Falcon").GetComponentsInChildren<Renderer>()[0].material.name);      // owned: in colour
            Assert.StartsWith(Shop.holoMaterial.name, Live("Hex: Viper").GetComponentsInChildren<Renderer>()[0].material.name);  // locked: hologram

            game.Run("click UIManager.ToggleUIElement ShipShopUI", "wait 1");
            Assert.DoesNotContain("shipShopUI", game.Screen());
            Assert.Contains("MenuUI", game.Screen());
            // The player's child 1 holds the exhausts, and its first child (the Falcon's) is
            // active again once the shop closes.
            Assert.True(game.Player.transform.GetChild(1).GetChild(0).gameObject.activeSelf);    // Falcon's exhaust
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void SH2_ArrowsAndSwipesBrowseOneShipAtATimeAndStopAtTheEnds()
        {
            using var game = new TestGame();
            game.Run("click UIManager.ToggleUIElement ShipShopUI", "wait 0.5");
            // At ship 0 the previous button is hidden; one ToggleNext moves to 1 and shows it.
            Assert.False(Play.Shown("PreviousButton"));
            game.Run("click ShopUIManager.ToggleNext", "wait 0.1");
            Assert.Equal(1, Shop.current);
            Assert.True(Play.Shown("PreviousButton"));
            Assert.False(Play.Shown("EquipButton"));                             // Viper is not owned

            // A 300 pixel drag left moves one ship forward, and the same drag right moves one
            // back.
            game.Run("touch 800 500", "wait 0.1", "drag 500 500", "wait 0.1", "lift");     // swipe left: next
            Assert.Equal(2, Shop.current);
            game.Run("touch 500 500", "wait 0.1", "drag 800 500", "wait 0.1", "lift");     // swipe right: previous
            Assert.Equal(1, Shop.current);

            // Eight presses from ship 1 stop at 5, the last of six, and hide the next button;
            // eight presses back stop at 0.
            for (int i = 0; i < 8; i++) game.Run("click ShopUIManager.ToggleNext");
            Assert.Equal(5, Shop.current);
            Assert.False(Play.Shown("NextButton"));
            for (int i = 0; i < 8; i++) game.Run("click ShopUIManager.TogglePrevious");
            game.Run("wait 0.1");
            Assert.Equal(0, Shop.current);
            Assert.False(Play.Shown("PreviousButton"));
            Assert.True(Play.Shown("EquipButton"));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void SH2_EverySwipeTogglesOnceWhicheverFrameItStartsOn()
        {
            using var game = new TestGame();
            game.Run("click UIManager.ToggleUIElement ShipShopUI", "wait 0.5", "click ShopUIManager.ToggleNext");
            for (int i = 0; i < 6; i++)     // 17 frames a round, so the touch lands on each frame around the 0.02 s step
            {
                // Each round must move from ship 1 to exactly 2, then TogglePrevious and the 0.033
                // s wait move the next touch's start within the fixed step.
                game.Run("touch 800 500", "wait 0.1", "drag 500 500", "wait 0.1", "lift");
                Assert.Equal(2, Shop.current);
                game.Run("click ShopUIManager.TogglePrevious", "wait 0.033");
            }
        }

        [Fact]
        public void SH2_ResetRecentresOnTheFirstShipDrawnLarge()
        {
            using var game = new TestGame();
            // Moves on to ship 2, then Reset brings the carousel back.
            game.Run("click UIManager.ToggleUIElement ShipShopUI", "wait 0.5", "click ShopUIManager.ToggleNext",
                "click ShopUIManager.ToggleNext", "wait 0.5", "click ShopUIManager.Reset", "wait 0.5");
            Assert.Equal(0, Shop.current);
            // After the reset, the Falcon is drawn larger than the Raven it had moved to.
            Assert.True(Ship("Falcon").localScale.x > Ship("Raven").localScale.x);
        }

        [Fact]
        public void SH3_EquippingAnOwnedShipChangesModelAndExhaustAndIsSavedButANotOwnedShipIsRefused()
        {
            // Falcon and Raven are owned with one variant each; the other ships are not owned.
            using var game = Saved(0, 1, 0, 1, 0, 0, 0);
            game.Run("click UIManager.ToggleUIElement ShipShopUI", "wait 0.5", "click ShopUIManager.ToggleNext");
            // Pressing equip on Viper, which is not owned, leaves currentShip at 0 and the Falcon
            // model in place.
            game.Run("click ShopUIManager.ShipButtonPressed", "wait 0.1");     // Viper: not owned
            Assert.Equal(0, game.Player.ownedShipsInfo.currentShip);
            Assert.StartsWith("Falcon", game.Player.transform.GetChild(0).GetComponent<Renderer>().material.name);

            // A second ToggleNext reaches Raven at index 2, which is owned, so equip switches to
            // it before the shop closes.
            game.Run("click ShopUIManager.ToggleNext", "click ShopUIManager.ShipButtonPressed",
                "click UIManager.ToggleUIElement ShipShopUI", "wait 1");        // Raven: owned
            Assert.Equal(2, game.Player.ownedShipsInfo.currentShip);
            Assert.StartsWith("Raven", game.Player.transform.GetChild(0).GetComponent<Renderer>().material.name);
            Transform exhausts = game.Player.transform.GetChild(1);
            // Exactly one exhaust is active, and it is Raven's.
            Assert.Equal(new[] { "Raven" }, Enumerable.Range(0, exhausts.childCount).Select(exhausts.GetChild)
                .Where(t => t.gameObject.activeSelf).Select(t => t.name));
            Assert.Contains("CurrentShip=2", SaveFile(game));

            using var again = game.Restart();
            Assert.StartsWith("Raven", again.Player.transform.GetChild(0).GetComponent<Renderer>().material.name);
            GameManager gm = again.GameManager;
            // GetComponentsInChildren skips inactive objects, so after the restart the only active
            // exhaust must carry ship 2's name.
            Assert.Equal(new[] { gm.shipListRef.transform.GetChild(2).name },
                gm.exhaustList.GetComponentsInChildren<ParticleSystem>().Select(p => p.name));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void SH4_AnUnlockedPaletteIsPreviewedWithADissolveAndEquippedWithTheShip()
        {
            // Falcon is held at 2 variants and every other ship is not owned.
            using var game = Saved(0, 2, 0, 0, 0, 0, 0);
            game.Run("click UIManager.ToggleUIElement ShipShopUI", "wait 0.5");
            // Child 6 of the shop holds the palette buttons; their fill is 1 when unlocked and 0
            // when locked.
            Transform palette = Shop.transform.GetChild(6);
            Assert.Equal(1f, palette.GetChild(1).GetComponent<Image>().fillAmount);   // second palette unlocked
            Assert.Equal(0f, palette.GetChild(2).GetComponent<Image>().fillAmount);

            // Switching the palette sets the preview's palette index at once and starts a dissolve
            // that has ended 1.5 s later.
            game.Run("click ShopUIManager.SwitchColorPallete 2", "wait 0.2");
            Material preview = Live("Hex: Falcon").GetComponentsInChildren<Renderer>()[0].material;
            Assert.Equal(2f, preview.GetFloat("_ColorPalleteIndex"));
            Assert.True(preview.GetFloat("_DisolveValue") > 0);
            game.Run("wait 1.5");
            Assert.True(preview.GetFloat("_DisolveValue") <= 0);

            // Equip then applies the previewed palette index to the player's model.
            game.Run("click ShopUIManager.ShipButtonPressed");
            Assert.Equal(2f, game.Player.transform.GetChild(0).GetComponent<Renderer>().material.GetFloat("_ColorPalleteIndex"));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void SH4_BrowsingToAShipWithFewerPalettesLocksTheOnesItLacks()
        {
            // Falcon holds 2 variants and Viper 1, so browsing to Viper disables the second
            // palette button.
            using var game = Saved(0, 2, 1, 0, 0, 0, 0);
            game.Run("click UIManager.ToggleUIElement ShipShopUI", "wait 0.5");
            Button second = Shop.transform.GetChild(6).GetChild(1).GetComponent<Button>();
            Assert.True(second.enabled);
            game.Run("click ShopUIManager.ToggleNext", "wait 0.1");
            Assert.False(second.enabled);
        }

        [Fact]
        public void LO1_LotteryShowsTheTicketCountAndClosingRestoresTheMenu()
        {
            // With three tickets, the lottery shows the count, a cost of 1 and the ticket icon;
            // closing swaps the icon back to stars.
            using var game = Saved(3, 1, 0, 0, 0, 0, 0);
            game.Run("click UIManager.ToggleLottoShop", "wait 0.5");
            Assert.Contains("shipLotteryUI", game.Screen());
            Assert.Equal("3", Text("LottoText"));
            Assert.Equal("1", Text("CostText"));
            Assert.Same(Lottery.lottoIconTexture, Lottery.currencyIcon.sprite);

            game.Run("click UIManager.ToggleLottoShop", "wait 1");
            Assert.DoesNotContain("shipLotteryUI", game.Screen());
            Assert.Contains("MenuUI", game.Screen());
            Assert.Same(Lottery.starsIconTexture, Lottery.currencyIcon.sprite);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void LO2_SpendingATicketRevealsANewShipThatIsOwnedCountedAndSaved()
        {
            using var game = Saved(1, 1, 0, 0, 0, 0, 0);
            // One roll spends the only ticket and moves the reveal effect off its start state
            // within 0.3 s.
            game.Run("click UIManager.ToggleLottoShop", "wait 0.5", "click ShopLotteryUIManager.ShipButtonPressed", "wait 0.3");
            Assert.Equal(0, game.Player.lottoTicket);
            Assert.NotEqual(LottoEffect.State.start, TestGame.Find<LottoEffect>().currentState);
            game.Run("wait 1.5");
            Assert.True(Play.Shown("NewShipBadge"));
            // Exactly one of ships 1 to 5 has become owned; Single throws if there are none or
            // several.
            int won = Enumerable.Range(1, 5).Single(i => Owned(i).owned);
            Assert.Equal(1, Owned(won).shipVariants);
            Assert.Equal(game.GameManager.shipListRef.transform.GetChild(won).name, Text("PrizeText"));
            Assert.Equal(2, game.Player.ownedShipsInfo.ownedShipCount);
            game.Run("click UIManager.ToggleLottoShop", "wait 1");
            Assert.Contains("ShipCountText: 2/6", game.Screen());
            // The won ship's save line holds its id, True and one variant, separated by tabs.
            Assert.Contains("Ship=" + ImmortalGameManager.shipIDList[won] + "\tTrue\t1", SaveFile(game));

            // After the restart the won ship is still owned and the count still reads 2/6.
            using var again = game.Restart();
            Assert.True(Owned(won).owned);
            Assert.Contains("ShipCountText: 2/6", again.Screen());
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void LO2_TheRevealPixelsEachShowTheirOwnColour()
        {
            using var game = Saved(1, 1, 0, 0, 0, 0, 0);
            game.Run("click UIManager.ToggleLottoShop", "wait 0.5");
            // The pixel cubes' materials must show more than one distinct colour.
            Assert.True(Live("PixelCubes").GetComponentsInChildren<Renderer>().Select(r => r.material.color).Distinct().Count() > 1);
        }

        [Fact]
        public void LO2_ARollWithNoTicketsIsRefusedAndSpendsNothing()
        {
            using var game = new TestGame();
            game.Run("click UIManager.ToggleLottoShop", "wait 0.5", "click ShopLotteryUIManager.ShipButtonPressed", "wait 1.5");
            // With no tickets the roll is refused: the count stays at 0, the effect stays at its
            // start state, and only one ship is owned.
            Assert.Equal("Not Enough Funds", Text("PrizeText"));
            Assert.Equal(0, game.Player.lottoTicket);
            Assert.Equal(LottoEffect.State.start, TestGame.Find<LottoEffect>().currentState);
            Assert.Equal(1, ImmortalGameManager.ownedShips.Values.Count(s => s.owned));
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>
        /// The roll's branches by what is held: the one ship still locked is found by the reroll, a
        /// held ship short of its palettes gets the next one, and with everything held the ticket
        /// comes back and nothing is saved.
        /// </summary>
        [Theory]
        [InlineData(new[] { 2, 2, 2, 2, 2, 0 }, "Wasp", 0, 6, 1)]
        [InlineData(new[] { 2, 2, 2, 2, 2, 1 }, "New Skin Unlock ", 0, 6, 2)]
        [InlineData(new[] { 2, 2, 2, 2, 2, 2 }, "Lottery Empty :(", 1, 6, 2)]
        public void LotteryRollBranchesAndTheAllOwnedRefund(int[] variants, string prize, int ticketsLeft, int ownedCount, int waspVariants)
        {
            // Rows: with only Wasp locked, the roll wins Wasp at 1 variant; with Wasp at 1, it
            // unlocks Wasp's second skin; with all six at 2, the ticket is refunded. Every row
            // ends with six ships owned.
            using var game = Saved(1, variants);
            // The save text is read before the roll so that a refunded roll can be shown to have
            // left the file unchanged.
            string before = SaveFile(game);
            game.Run("click UIManager.ToggleLottoShop", "wait 0.5", "click ShopLotteryUIManager.ShipButtonPressed", "wait 1.8");
            // Child 4 of the Display object holds the prize text.
            Assert.Equal(prize, Live("Display").transform.GetChild(4).GetComponent<TextMeshProUGUI>().text);
            Assert.Equal(ticketsLeft, game.Player.lottoTicket);
            Assert.Equal(ownedCount, game.Player.ownedShipsInfo.ownedShipCount);
            Assert.Equal(waspVariants, Owned(5).shipVariants);
            if (ticketsLeft > 0) Assert.Equal(before, SaveFile(game));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void LO3_TicketBadgeShowsTheUnusedCountOnlyWhileThereAreTickets()
        {
            using var game = new TestGame();
            game.Run("wait 0.1");
            // A plain launch has no tickets, so the badge is hidden; after setting two tickets,
            // the notification reads 2 within 0.1 s.
            Assert.False(Play.Shown("Badge"));
            game.Player.lottoTicket = 2;
            game.Run("wait 0.1");
            Assert.Equal("2", Text("LottoNotification"));
            Assert.Empty(EngineHost.Exceptions);
        }
    }
}
