/*
 * Drives the map's orders on the shipped scenario with kingdom 3 as the player. Most tests go
 * straight through Command, with the Order helper calling Init, the panel fields, Prepare and
 * Perform in that order. Others open the main scene and click the panels as a player would, then
 * clear SecurityHelper.Session in a finally block, because the session is static and would
 * otherwise reach later tests. Tests that change SAVE_PATH, BetrayLevel or Mode put the old value
 * back in the same way. Assertions count the command books, which NewGame fills and performed
 * orders spend.
 */
using Game.Core;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Tests;

// J11: each order of the map as DominationController runs it (Init, the panels' fields, Prepare,
// Perform), on the shipped scenario with the player as kingdom 3 (cities 4 and 5).
public class MapOrderTests
{
    /// <summary>
    /// Makes the player's kingdom the current one and fills the command books with the kingdom's
    /// full count, so that orders can run and the tests can check that one book is spent.
    /// </summary>
    static GamePlay NewGame()
    {
        var play = TestGame.Start(3);
        play.CurrentKingdom = play.PlayerKingdom;
        play.CommandCount = play.PlayerKingdom.GetCommandCount();
        return play;
    }

    static City City(short id) => GameData.GetCityById(id);
    static General General(short id) => GameData.GetGeneralById(id);

    /// <summary>
    /// Runs an order in the sequence Command needs. Init may throw a GameException when the city
    /// cannot carry the order out. The optional callback then stands in for the panels by setting
    /// targets and amounts, Prepare checks them, and Perform applies them. Every exception reaches
    /// the test.
    /// </summary>
    static Command Order(short cityId, short orderId, Action<Command> panels = null)
    {
        var c = new Command(City(cityId), GameData.GetOrderById(orderId));
        c.Init();
        panels?.Invoke(c);
        c.Prepare();
        c.Perform();
        return c;
    }

    [Theory]
    [InlineData(2, "Farm")]
    [InlineData(3, "Commerce")]
    [InlineData(4, "Population")]
    [InlineData(5, "AntiDisaster")]
    public void DevelopmentRaisesItsValueForItsFee(short orderId, string property)
    {
        var play = NewGame();
        var city = City(4);
        // Reflection lets one test cover the four development values. The ! asserts that the
        // property exists, and Convert.ToInt32 reads whichever numeric type the property has.
        var value = typeof(City).GetProperty(property)!;
        var (gold, before, books) = (city.Gold, Convert.ToInt32(value.GetValue(city)), play.CommandCount);

        var c = Order(4, orderId);

        Assert.True(Convert.ToInt32(value.GetValue(city)) > before);
        // The fee read back from the command after Perform must be exactly what the city paid.
        Assert.Equal(gold - c.NeedGold, city.Gold);
        Assert.Equal(books - 1, play.CommandCount);
    }

    [Fact]
    public void SearchFindsTheHiddenGeneralAndRecruitsHim()
    {
        var play = NewGame();
        foreach (var e in play.StartMonth())
            e.Perform();
        var hermit = General(8);
        Command c = null;
        // Order 6 is retried up to 100 times and stops at the first command whose Result is a
        // GeneralResource, leaving c on that command.
        for (var i = 0; i < 100 && c?.Result is not GeneralResource; i++)
            c = Order(5, 6);
        var books = play.CommandCount;

        // A second Perform of the found command recruits general 8 into city 5 and spends no
        // further book.
        c.Perform();

        Assert.Equal((GeneralStatus.Employed, (short)5), (hermit.Status, hermit.CityId));
        Assert.Same(hermit, c.CurrentGeneral);
        Assert.Equal(books, play.CommandCount);
    }

    [Fact]
    public void AttackOnANeutralCityTakesIt()
    {
        NewGame();
        var (source, target) = (City(5), City(3));
        var before = (source.Gold, source.Food, target.Gold, target.Food);
        // The callback stands in for the attack panels: general 7 leads the attack on city 3,
        // carrying 100 gold and 500 food. The command's Result is the Battle, which FinalizeBattle
        // settles.
        var c = Order(5, 8, c =>
        {
            c.TargetGenerals = new[] { General(7) };
            c.CurrentGeneral = General(7);
            c.TargetCity = City(3);
            c.NeedGold = 100;
            c.NeedFood = 500;
        });

        BattleLogic.FinalizeBattle((Battle)c.Result);

        Assert.Equal((3, (short)7), (target.KingdomId, target.LeaderId));
        Assert.Equal((short)3, General(7).CityId);
        // The carried goods move with the attack: the source loses 100 gold and 500 food, and the
        // taken city gains the same.
        Assert.Equal((before.Item1 - 100, before.Item2 - 500, before.Item3 + 100, before.Item4 + 500), (source.Gold, source.Food, target.Gold, target.Food));
    }

    // Recruit, then transport, through the map's panels as a player gives them, a second apart: the
    // city clicked, the orders, the resource panel's slider dragged and confirmed, the order
    // confirmed, its result read and clicked away. Each opening of the panel builds fresh sliders.
    [Fact]
    public void RecruitThenTransportThroughTheMapsPanels()
    {
        NewGame();
        var (city, to) = (City(5), City(4));
        var (gold, redif, toGold) = (city.Gold, city.Redif, to.Gold);
        try
        {
            var main = TestGame.MainScene(City(5));
            var panel = main.Find("palDomination/imgResourceSelect");
            // Shadows the static Order. It clicks the order buttons, clicks the target city if
            // there is one, sets the slider to a number of steps, confirms the resources, and then
            // clicks the result away.
            void Order(int steps, City target, params string[] buttons)
            {
                foreach (var button in buttons)
                    TestGame.Click(main.Find(button));
                if (target != null)
                    TestGame.Click(Cities(main).GetCityControllerByData(target).transform);
                // A second of play after setting the slider lets the panel react before
                // ConfirmSelect reads the value.
                panel.GetComponentInChildren<Slider>().value = steps; // a drag
                PlayerLoop.RunFor(1);
                panel.GetComponent<ResourceSelectController>().ConfirmSelect();
                PlayerLoop.RunFor(1);
                TestGame.Click(main.Find("palResult/btnOK"), 8); // the processing picture for its sound, then the result typed
                TestGame.Press(KeyCode.Mouse0);
            }

            Order(5, null, "palDomination/imgOrder/order7", "palDomination/imgOrder/order9"); // 5 steps of 100 men
            // Five steps of 100 men cost 100 gold in all and add 500 men to the reserve.
            Assert.Equal((gold - 100, redif + 500), (city.Gold, city.Redif));
            // Confirm closes the general selection, and the click on city 5 selects it again
            // before the transport order.
            TestGame.Click(main.Find("imgGeneralSelect/Confirm"));
            TestGame.Click(Cities(main).GetCityControllerByData(city).transform);
            Order(3, to, "palDomination/imgOrder/order7", "palDomination/imgOrder/order14"); // 3 steps of gold

            Assert.True(to.Gold > toGold);
            // The gold that reached city 4 must have left city 5, on top of the 100 gold the
            // recruit cost.
            Assert.Equal(gold - 100 - (to.Gold - toGold), city.Gold);
        }
        finally
        {
            SecurityHelper.Session = null;
        }
    }

    [Fact]
    public void GovernorReplacesTheLeader()
    {
        NewGame();
        // Order 11, with general 7 picked, makes him the leader of city 5.
        Order(5, 11, c => c.CurrentGeneral = General(7));
        Assert.Equal((short)7, City(5).LeaderId);
    }

    [Fact]
    public void MoveGeneralsSendsThemToTheTargetCity()
    {
        NewGame();
        // Order 12 moves general 6 from city 4 to city 5.
        Order(4, 12, c => { c.TargetGenerals = new[] { General(6) }; c.TargetCity = City(5); });
        Assert.Equal((short)5, General(6).CityId);
    }

    [Fact]
    public void TransportMovesTheGoods()
    {
        NewGame();
        var (from, to) = (City(4), City(5));
        var (gold, food, treasure) = (to.Gold, to.Food, to.Treasure);

        // Transports 100 gold, 200 food and 1 treasure from city 4 to city 5.
        Order(4, 14, c => { c.TargetCity = to; c.NeedGold = 100; c.NeedFood = 200; c.NeedTreasure = 1; });

        Assert.Equal((gold + 100, food + 200, treasure + 1), (to.Gold, to.Food, to.Treasure));
        Assert.Equal((1400, 2800, 1), (from.Gold, from.Food, from.Treasure));
    }

    [Fact]
    public void ReliefRaisesTheRule()
    {
        NewGame();
        var city = City(5);
        var (gold, rule) = (city.Gold, city.Rule);

        // Relief spends the 300 gold set on the panel to raise the rule.
        Order(5, 16, c => c.NeedGold = 300);

        Assert.Equal(gold - 300, city.Gold);
        Assert.True(city.Rule > rule);
    }

    [Fact]
    public void StudyRaisesIntelligenceForItsFee()
    {
        NewGame();
        var (city, student) = (City(4), General(6));
        var (gold, intelligence) = (city.Gold, student.Intelligence);

        // Study is paid from the city's gold, at the fee the command holds after Perform.
        var c = Order(4, 18, c => c.CurrentGeneral = student);

        Assert.True(student.Intelligence > intelligence);
        Assert.Equal(gold - c.NeedGold, city.Gold);
    }

    [Fact]
    public void CureRestoresStaminaForItsFee()
    {
        NewGame();
        var (city, patient) = (City(5), General(7));
        // Lowering stamina to 10 first gives the cure something to restore; it must bring stamina
        // back to the general's full Stamina.
        patient.CurrentStamina = 10;
        var gold = city.Gold;

        var c = Order(5, 19, c => c.CurrentGeneral = patient);

        Assert.Equal(patient.Stamina, patient.CurrentStamina);
        Assert.Equal(gold - c.NeedGold, city.Gold);
    }

    [Fact]
    public void AllianceIsSignedForTheTribute()
    {
        var play = NewGame();
        var city = City(4);
        Command c = null;
        // Alliance with kingdom 1 is retried while its Result is null. A non-null Result is the
        // tribute asked, a CityResource, which the second Perform pays.
        for (var i = 0; i < 100 && c?.Result == null; i++)
            c = Order(4, 23, c => c.TargetKingdom = GameData.GetKingdomById(1));
        var (gold, offer) = (city.Gold, (CityResource)c.Result);

        c.Perform();

        Assert.True(play.PlayerKingdom.IsAlliance(GameData.GetKingdomById(1)));
        Assert.Equal(gold - offer.Gold, city.Gold);
    }

    [Fact]
    public void SowDiscordLowersTheTargetsLoyalty()
    {
        NewGame();
        var target = General(9);
        var loyal = target.Loyal;
        // General 4 sows discord from city 5 against general 9 of city 2, retried up to 100 times
        // until his loyalty drops.
        for (var i = 0; i < 100 && target.Loyal == loyal; i++)
            Order(5, 24, c => { c.CurrentGeneral = General(4); c.TargetCity = City(2); c.TargetGeneral = target; });
        Assert.True(target.Loyal < loyal);
    }

    [Fact]
    public void LureBringsTheTargetOver()
    {
        NewGame();
        var target = General(9);
        // The lure must succeed on the first try: general 9 moves to city 5 and arrives with no
        // troops.
        Order(5, 25, c => { c.CurrentGeneral = General(4); c.TargetCity = City(2); c.TargetGeneral = target; });
        Assert.Equal((short)5, target.CityId);
        Assert.Equal(0, target.Army);
    }

    [Fact]
    public void RecordSavesTheGameBehindTheSession()
    {
        var play = NewGame();
        var path = GameData.SAVE_PATH;
        // Saves go to a fresh temporary directory, which is deleted in finally before the old path
        // is put back.
        GameData.SAVE_PATH = Directory.CreateTempSubdirectory().FullName;
        SecurityHelper.Session = new GameSession();
        try
        {
            // Order 26 runs first, then slot 1 is saved and loaded again. Loading replaces
            // CurrentPlay with a new instance that keeps the same player kingdom.
            Order(4, 26);
            GameData.SaveGamePlay(1);

            GameData.LoadGamePlay(1);
            Assert.NotSame(play, GameData.CurrentPlay);
            Assert.Equal(play.PlayerKingdom.Id, GameData.CurrentPlay.PlayerKingdom.Id);
        }
        finally
        {
            SecurityHelper.Session = null;
            Directory.Delete(GameData.SAVE_PATH, true);
            GameData.SAVE_PATH = path;
        }
    }

    [Theory]
    [InlineData(27, 100, 0)]
    public void RewardRaisesLoyaltyForItsCost(short orderId, int gold, int treasure)
    {
        NewGame();
        var (city, officer) = (City(4), General(6));
        var (cityGold, cityTreasure, loyal) = (city.Gold, city.Treasure, officer.Loyal);

        // The reward's gold and treasure come out of city 4, and the officer's loyalty must rise.
        Order(4, orderId, c => { c.CurrentGeneral = officer; c.NeedGold = gold; c.NeedTreasure = treasure; });

        Assert.True(officer.Loyal > loyal);
        Assert.Equal((cityGold - gold, cityTreasure - treasure), (city.Gold, city.Treasure));
    }

    [Theory]
    [InlineData(29, 0, 200, 0, 100, -200, 0)]
    [InlineData(30, 100, 0, 0, -100, 150, 0)]
    [InlineData(31, 0, 0, 1, 7878, 0, -1)]
    public void MarketTradesAtTheCitysPrices(short orderId, int gold, int food, int treasure, int goldGain, int foodGain, int treasureGain)
    {
        NewGame();
        var city = City(4);
        var before = (city.Gold, city.Food, city.Treasure);

        Order(4, orderId, c => { c.NeedGold = gold; c.NeedFood = food; c.NeedTreasure = treasure; });

        Assert.Equal((before.Gold + goldGain, before.Food + foodGain, before.Treasure + treasureGain), (city.Gold, city.Food, city.Treasure));
    }

    [Theory]
    [InlineData(32)]
    [InlineData(35)]
    public void ShopSellsEquipmentOfItsType(short orderId)
    {
        NewGame();
        var (city, buyer) = (City(5), General(4));
        var gold = city.Gold;
        Equipment bought = null;

        Order(5, orderId, c =>
        {
            c.CurrentGeneral = buyer;
            // Buys the first equipment the city shop offers for the order's equipment type and
            // this buyer. Order 35 must put it in the armour slot and order 32 in the weapon slot.
            bought = c.TargetEquipment = EquipmentLogic.GetAvailableEquipments(EquipmentGainMethod.CityShop, c.TargetEquipmentType, city, buyer).First();
        });

        Assert.Equal(orderId == 35 ? buyer.ArmorId : buyer.WeaponId, bought.Id);
        Assert.Equal(gold - bought.PlayerPrice, city.Gold);
    }

    [Fact]
    public void DelegateSpendsEveryBookOnTheSetDevelopment()
    {
        var play = NewGame();
        var city = City(4);
        var farm = city.Farm;
        // The attorney spends every book on farming, none on commerce, with general 6 as operator.
        // Order 36 must then use up all the books.
        var attorney = play.Attornery;
        attorney.TotalCommand = play.CommandCount;
        attorney.CommerialCommand = 0;
        attorney.FarmCommand = play.CommandCount;
        attorney.OperatorId = 6;

        Order(4, 36);

        Assert.Equal(0, play.CommandCount);
        Assert.True(city.Farm > farm);
    }

    [Fact]
    public void ExchangeSwapsTheWeapons()
    {
        NewGame();
        var (king, officer) = (General(3), General(6));
        var (kingWeapon, officerWeapon) = (king.WeaponId, officer.WeaponId);

        // Order 37 in weapon mode swaps the king's and the officer's weapons.
        Order(4, 37, c => { c.CurrentGeneral = king; c.TargetGeneral = officer; c.ExchangeEquipment = EquipmentExchangeMode.Weapon; });

        Assert.Equal((officerWeapon, kingWeapon), (king.WeaponId, officer.WeaponId));
    }

    [Theory]
    [InlineData(39, GeneralStatus.Dismissed)]
    [InlineData(40, GeneralStatus.Dead)]
    public void ExileAndExecuteRemoveTheGeneral(short orderId, GeneralStatus status)
    {
        NewGame();
        var officer = General(7);

        // Order 39 dismisses and order 40 kills general 7. Either way he is no longer among city
        // 5's generals.
        Order(5, orderId, c => c.TargetGeneral = officer);

        Assert.Equal(status, officer.Status);
        Assert.DoesNotContain(officer, City(5).GetGenerals());
    }

    static CitiesController Cities(Transform main) => main.Find("Cities").GetComponent<CitiesController>();

    /// <summary>
    /// Clicks each path under root, in the order given.
    /// </summary>
    static void Click(Transform root, params string[] paths)
    {
        foreach (var path in paths)
            TestGame.Click(root.Find(path));
    }

    // Scout (order 10) lives in CitiesController: its last step opens the map on the other
    // kingdoms' cities, a pick shows the city, and the help line leaves.
    [Fact]
    public void ScoutChargesABookAndShowsTheOtherKingdomsCities()
    {
        var play = NewGame();
        try
        {
            var main = TestGame.MainScene(City(4));
            var cities = main.Find("Cities").GetComponent<CitiesController>();
            var books = play.CommandCount;

            // Opens the order menu and then scout, and clicks through the processing picture and
            // the typed result.
            Click(main, "palDomination/imgOrder/order7", "palDomination/imgOrder/order10");
            TestGame.Click(main.Find("palResult/btnOK"), 8); // the processing picture for its sound, then the result typed
            TestGame.Press(KeyCode.Mouse0);
            var enemy = cities.GetCityControllerByData(City(2));
            Assert.True(enemy.IsSelectable);
            // Only other kingdoms' cities become selectable: city 2 is offered, and neutral city 3
            // is not.
            Assert.False(cities.GetCityControllerByData(City(3)).IsSelectable);
            enemy.GetComponent<Button>().onClick.Invoke();
            // The help line is clicked twice after the pick; afterwards city 2 is no longer
            // selectable and one book has been spent.
            Click(main, "imgHelp", "imgHelp");

            Assert.Equal(books - 1, play.CommandCount);
            Assert.False(enemy.IsSelectable);
        }
        finally
        {
            SecurityHelper.Session = null;
        }
    }

    // DominationController shows Prepare's refusal and steps back, so the shop stays open for
    // another pick.
    [Fact]
    public void ShopRefusesEquipmentTheCityCannotPay()
    {
        var play = NewGame();
        // With 299 gold, picking equipment 5 is refused. The command stays on SelectEquipment, and
        // neither the gold nor general 4's weapon changes.
        City(5).Gold = 299;
        try
        {
            var main = TestGame.MainScene(City(5));
            Click(main, "palDomination/imgOrder/order17", "palDomination/imgOrder/order21", "palDomination/imgOrder/order32",
                "imgGeneralSelect/general4", "palDomination/imgEquipmentSelect/equipment5");

            var command = main.Find("palDomination").GetComponent<DominationController>().TargetCommand;
            Assert.Equal(CommandStep.SelectEquipment, command.CurrentStep);
            Assert.Contains("该城市无法支付购置费用", main.Find("imgHelp/txtHelp").GetComponent<Text>().text);
            Assert.Equal((299, (short)3), (City(5).Gold, General(4).WeaponId));
        }
        finally
        {
            SecurityHelper.Session = null;
        }
    }

    // One attack a month on a city: the target step no longer offers a city attacked this month.
    [Fact]
    public void AttackOffersNoCityAlreadyAttackedThisMonth()
    {
        var play = NewGame();
        // Marking city 2 as attacked this month must remove it from the attack's targets while
        // city 3 stays offered.
        play.CurrentMonthAttackCityIDs.Add(2);
        try
        {
            var main = TestGame.MainScene(City(5));
            Click(main, "palDomination/imgOrder/order7", "palDomination/imgOrder/order8", "imgGeneralSelect/general7", "imgGeneralSelect/Confirm");

            var cities = main.Find("Cities").GetComponent<CitiesController>();
            Assert.Equal((false, true), (cities.GetCityControllerByData(City(2)).IsSelectable, cities.GetCityControllerByData(City(3)).IsSelectable));
        }
        finally
        {
            SecurityHelper.Session = null;
        }
    }

    // J10 and J13 through Main: the player's last book ends the turn with an autosave, the month
    // turns with its events (governors' betrayal set off), the AI kingdom attacks the player's
    // city, and the picked general defends it with its leader.
    [Fact]
    public void TheMonthTurnsAndThePickedGeneralsDefendAgainstTheAIsAttack()
    {
        var play = NewGame();
        play.Year += 200; // so many years on, the AI's attack roll always passes
        General(9).Army = 5000;
        var betray = GameInstance.BetrayLevel;
        // Betrayal is switched off for the month, so no governor changes sides before the attack.
        // The old level is restored in finally.
        GameInstance.BetrayLevel = GameLevelBetray.No;
        var path = GameData.SAVE_PATH;
        GameData.SAVE_PATH = Directory.CreateTempSubdirectory().FullName;
        try
        {
            var main = TestGame.MainScene();
            PlayerLoop.RunFor(1);
            // With no books left, PlayMyTurn ends the player's turn, which starts the month's
            // turn.
            play.CommandCount = 0;
            main.GetComponent<Main>().PlayMyTurn();
            // Up to 3600 frames for the month to turn and the AI's attack to reach the general
            // selection.
            for (var i = 0; i < 3600 && !main.Find("imgGeneralSelect").gameObject.activeSelf; i++)
                PlayerLoop.RunFrame();
            Click(main, "imgGeneralSelect/general7", "imgGeneralSelect/Confirm");

            Assert.Equal(2, play.Month);
            // Slot 8 holds the autosave written when the turn ended.
            Assert.True(GameData.SaveExits(8));
            var battle = BattleLogic.Current;
            Assert.Equal((BattleSide.Defence, City(5)), (battle.PlayerSide, battle.TargetCity));
            // The defending corps is city 5's leader, general 4, followed by the picked general 7.
            Assert.Equal(new short[] { 4, 7 }, battle.DefendCorps.Generals.Select(g => g.Data.Id));
        }
        finally
        {
            SecurityHelper.Session = null;
            GameInstance.BetrayLevel = betray;
            Directory.Delete(GameData.SAVE_PATH, true);
            GameData.SAVE_PATH = path;
        }
    }

    // The AI's turn pools its kingdom's troops and hands them out again, up to 1000 a general:
    // three generals of 500 in its front city and nothing pooled end with 1000, 500 and 0.
    [Fact]
    public void TheAIsArmyAdjustmentKeepsItsTroops()
    {
        NewGame();
        (City(1).Redif, City(2).Redif, General(1).Army, General(5).CityId) = (0, 0, 0, 2);
        // General 5 moves to city 2, and both reserves and general 1's troops are zeroed, so the
        // three generals of 500 in city 2 make the kingdom's whole 1500.
        foreach (var id in new short[] { 2, 5, 9 })
            General(id).Army = 500;

        Game.AI.AIMethod.Kingdom_AdjustArmy(GameData.GetKingdomById(1));

        // Whatever the adjustment pools and hands out, the sum over city 2's generals, both
        // reserves and general 1 must stay 1500.
        Assert.Equal(1500, City(2).GetGenerals().Sum(g => g.Army) + City(2).Redif + City(1).Redif + General(1).Army);
    }

    // The month's events. A general who comes out takes his setup mark (S) at once; a battle-strategy
    // mark (STR) waits for its trigger, and a setup mark's effects wait for its conditions.
    [Theory]
    [InlineData("STR?NG;:I+10")]
    [InlineData("S?F>90;:I+10")]
    public void ANewGeneralsSetupMarkKeepsToItsPrefixAndConditions(string mark)
    {
        var play = NewGame();
        var general = TestGame.AddGeneral(13, 3, GeneralStatus.NotStart, mark: mark);

        play.StartMonth();

        // After the month starts, the new general keeps human form and intelligence 60, so neither
        // mark's +10 to intelligence has applied yet.
        Assert.Equal((GeneralForm.Human, 60), (general.Form, general.Intelligence));
    }

    // A governor set on betrayal weighs a neighbour by his bond with it: 西将乙, at odds with his
    // king (of no virtue here) and close to the east, sooner or later takes 西乡 over to the east.
    [Fact]
    public void ABetrayingGovernorCanGoOverToTheNeighbourHeIsCloseTo()
    {
        var (betray, east) = (GameInstance.BetrayLevel, false);
        GameInstance.BetrayLevel = GameLevelBetray.VeryHard;
        try
        {
            for (var i = 0; i < 100 && !east; i++)
            {
                var play = TestGame.Start(3, Difficulty.God); // where ill will counts in full
                // The king's morality is zeroed, and general 4's bond is lowered by 10 with the
                // player's kingdom and raised by 10 with kingdom 1. The month is replayed on a new
                // game up to 100 times, until city 5 belongs to kingdom 1.
                General(3).Morality = 0;
                General(4).AddRelationshipWithKingdom(play.PlayerKingdom, -10);
                General(4).AddRelationshipWithKingdom(GameData.GetKingdomById(1), 10);
                play.StartMonth();
                east = City(5).KingdomId == 1;
            }
        }
        finally
        {
            GameInstance.BetrayLevel = betray;
        }

        Assert.True(east);
    }

    // The heroine's uprising (Fantics mode) from the player's top kingdom goes on in a scenario
    // without the emperor.
    [Fact]
    public void TheHeroinesUprisingNeedsNoEmperor()
    {
        var play = NewGame();
        TestGame.AddGeneral(998, 5, GeneralStatus.Employed);
        // The uprising starts from the top kingdom, so the player's kingdom must head the active
        // kingdoms.
        Assert.Equal(play.PlayerKingdom, GameData.GetAllActiveKingdoms().First());
        var (mode, betray) = (GameInstance.Mode, GameInstance.BetrayLevel);
        (GameInstance.Mode, GameInstance.BetrayLevel) = (GameMode.Fantics, GameLevelBetray.No);
        try
        {
            // The test passes if the month starts without throwing; the old mode and betrayal
            // level are restored in finally.
            play.StartMonth();
        }
        finally
        {
            (GameInstance.Mode, GameInstance.BetrayLevel) = (mode, betray);
        }
    }

    // A right click steps back: from the transport's goods to its target city, then out of the order.
    [Fact]
    public void ARightClickStepsBackThroughAnOrdersSteps()
    {
        NewGame();
        try
        {
            var main = TestGame.MainScene(City(5));
            var domination = main.Find("palDomination").GetComponent<DominationController>();
            TestGame.Click(main.Find("palDomination/imgOrder/order7"));
            TestGame.Click(main.Find("palDomination/imgOrder/order14"));
            // Order 14 has been picked and city 4 clicked, so the command stands on the resource
            // panel.
            TestGame.Click(Cities(main).GetCityControllerByData(City(4)).transform);

            TestGame.Press(KeyCode.Mouse1);
            // One right click goes back to the target city step: the resource panel closes and
            // city 4 can be picked again.
            Assert.Equal(CommandStep.SelectSelfConnectedCity, domination.TargetCommand.CurrentStep);
            Assert.False(main.Find("palDomination/imgResourceSelect").gameObject.activeSelf);
            Assert.True(Cities(main).GetCityControllerByData(City(4)).IsSelectable);
            TestGame.Press(KeyCode.Mouse1);
            // A second right click drops the command and leaves the controller back on order
            // selection.
            Assert.Null(domination.TargetCommand);
            Assert.Equal(CommandStep.SelectOrder, domination.CurrentStep);
        }
        finally
        {
            SecurityHelper.Session = null;
        }
    }

    // J3 into J10: a new game's Main waits on the year's message until the player clicks it; then
    // the month's events are reported, each readable while its sound lasts, and the player, first
    // in the queue, begins his turn.
    [Fact]
    public void ANewGamesFirstMonthBeginsWhenTheYearsMessageIsClicked()
    {
        var play = TestGame.Start(1);
        SecurityHelper.Session = new GameSession();
        try
        {
            TestGame.Load("Main");
            // Fifteen seconds of play bring Main to the year's message, which holds the turn, so
            // no kingdom is current yet.
            PlayerLoop.RunFor(15);
            var main = GameObject.Find("Main").transform;
            Assert.Contains("当前国内最大势力是", main.Find("palResult/imgMessage/txtMessage").GetComponent<Text>().text);
            Assert.Null(play.CurrentKingdom);

            TestGame.Press(KeyCode.Mouse0);
            Assert.True(TestGame.Shown(main.Find("palResult/imgMessage")));
            Assert.Equal("战场英雄", main.Find("palResult/imgMessage/txtGeneralName").GetComponent<Text>().text);
            Assert.StartsWith("传言在战场山林之中", main.Find("palResult/imgMessage/txtMessage").GetComponent<Text>().text);
            PlayerLoop.RunFor(6); // each event's report for its sound's length

            Assert.Same(play.PlayerKingdom, play.CurrentKingdom);
            // Once the reports are over, the player's turn has begun with the kingdom's full count
            // of books and the cities enabled.
            Assert.Equal(play.PlayerKingdom.GetCommandCount(), play.CommandCount);
            Assert.False(main.GetComponent<Main>().DisableCities);
        }
        finally
        {
            SecurityHelper.Session = null;
        }
    }

    // J9: F12 on the map opens the cheat console; each command is typed into it and confirmed.
    [Fact]
    public void TheCheatConsoleOnF12GivesCityGeneralLevelSkillAndCareer()
    {
        var play = NewGame();
        var hermit = General(8);
        try
        {
            TestGame.MainScene();
            foreach (var command in new[] { "getcity 3", "getgeneral 8", "getlevel 8 6", "getskill 8 44", "getcareer 8  DW 5" })
            {
                // Each command goes in by F12, typing into the confirm box's input, one frame for
                // the input to take it, and then Yes.
                TestGame.Press(KeyCode.F12);
                var box = GameObject.Find("UI").GetComponentInChildren<ConfirmBoxController>().transform;
                box.Find("Input").GetComponent<InputField>().text = command;
                PlayerLoop.RunFrame();
                TestGame.Click(box.Find("Yes"));
            }

            Assert.Equal(3, City(3).KingdomId);
            Assert.Equal((GeneralStatus.Employed, play.PlayerKingdom.GetMainCity().Id), (hermit.Status, hermit.CityId));
            Assert.Equal(6, hermit.Level);
            Assert.Contains(hermit.Skills, s => s.Id == 44);
            Assert.Equal(5, hermit.Career.DuelWin);
        }
        finally
        {
            SecurityHelper.Session = null;
        }
    }

    // Init refuses what the city cannot do; DominationController.StartOrder shows the message.
    [Theory]
    [InlineData(2, 4, 25)]
    [InlineData(11, 4, -1)]
    [InlineData(19, 5, -1)]
    [InlineData(27, 4, 0)]
    public void InitRefusesAnOrderTheCityCannotCarryOut(short orderId, short cityId, int gold)
    {
        NewGame();
        // A negative gold value keeps the city's own gold. The other rows set the gold low enough
        // for Init to refuse, for example 25 gold for order 2 in city 4.
        if (gold >= 0)
            City(cityId).Gold = gold;
        var c = new Command(City(cityId), GameData.GetOrderById(orderId));
        Assert.Throws<GameException>(c.Init);
    }

    // Search and alliance ask twice; the second pass checks again that the city can pay.
    [Theory]
    [InlineData(6, 5)]
    [InlineData(23, 4)]
    public void TheSecondPassRefusesWhenTheCityCanNoLongerPay(short orderId, short cityId)
    {
        var play = NewGame();
        foreach (var e in play.StartMonth())
            e.Perform();
        Command c = null;
        // Order 6 is repeated until it finds a general, and order 23 until it asks a tribute. Each
        // stops after 100 tries.
        for (var i = 0; i < 100 && (orderId == 6 ? c?.Result is not GeneralResource : c?.Result == null); i++)
            c = Order(cityId, orderId, c => c.TargetKingdom = GameData.GetKingdomById(1));
        // With the city's gold emptied before the second Perform, the order must throw without
        // spending a book, signing an alliance or employing general 8.
        City(cityId).Gold = 0;
        var books = play.CommandCount;

        Assert.Throws<GameException>(c.Perform);
        Assert.Equal(books, play.CommandCount);
        Assert.False(play.PlayerKingdom.IsAlliance(GameData.GetKingdomById(1)));
        Assert.NotEqual(GeneralStatus.Employed, General(8).Status);
    }
}
