using Game.Data;
using Game.Logic;
using UIControls;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Game.Tests;

// The title-side jobs (JOBS.md J2-J5, J7-J9, J12, J18, J19, tasks, winning and losing), run from
// their controllers on the engine stand-in and the shipped data.
public class TitleJobsTests : IDisposable
{
    readonly string _saves = Directory.CreateTempSubdirectory().FullName;

    public TitleJobsTests()
    {
        PlayerLoop.Reset();
        GameData.SAVE_PATH = _saves;
        GameInstance.LoadSetting();
        GameData.InitGameData(true);
    }

    public void Dispose()
    {
        SecurityHelper.Session = null;
        PlayerLoop.Reset();
        Directory.Delete(_saves, true);
    }

    static string[] Rows(Transform list, string column)
    {
        return list.Cast<Transform>().Where(r => r.gameObject.activeSelf).Select(r => r.Find(column).GetComponent<Text>().text).Where(t => !string.IsNullOrEmpty(t)).ToArray();
    }

    static Title TitleScene()
    {
        TestGame.Load("Title");
        return GameObject.Find("Title").GetComponent<Title>();
    }

    // Select, after the title's scenario panel has started the game's scenario.
    static Select SelectScene()
    {
        GameData.StartGamePlay(GameData.GetScenarioById(1), Difficulty.Pawn);
        TestGame.Load("Select");
        return GameObject.Find("UI/Select").GetComponent<Select>();
    }

    static Transform UI => GameObject.Find("UI").transform;

    // J2: the phone sign-in that a refused device sign-in offers stops at the service's key, before
    // the code is sent.
    [Fact]
    public void PhoneSignInStopsAtTheKeyBeforeTheCodeIsSent()
    {
        TitleScene();

        MobileLogin.Current.Show();
        var box = UI.GetComponentInChildren<ConfirmBoxController>().transform;
        box.Find("Input").GetComponent<InputField>().text = "13800000000";
        PlayerLoop.RunFrame();

        Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(() => box.Find("Yes").GetComponent<Button>().onClick.Invoke());
        PlayerLoop.RunFor(1);
        Assert.Empty(UI.GetComponentsInChildren<ConfirmBoxController>());
        Assert.Null(SecurityHelper.Session);
    }

    // J19: the record order's save list on the map, which never offers the autosave slot; a slot
    // picked there without the save function (here the session lost) shows the sign-in service's
    // point-card products, each once however often a slot is picked, and nothing is saved.
    [Fact]
    public void SavingWithoutTheFunctionListsThePointCardProducts()
    {
        using var service = SignInService.Start();
        var play = TestGame.Start(3);
        play.CommandCount = play.PlayerKingdom.GetCommandCount();
        var main = TestGame.MainScene(GameData.GetCityById(4));
        foreach (var button in new[] { "palDomination/imgOrder/order15", "palDomination/imgOrder/order26", "palResult/btnOK" })
            TestGame.Click(main.Find(button));
        var save = main.GetComponentInChildren<SaveSelectController>().transform;
        Assert.False(save.Find("save8").GetComponent<Button>().interactable);
        SecurityHelper.Session = null;

        var list = AllProducts.Current.transform.Find("ListView/Viewport/Content");
        foreach (var slot in new[] { "save0", "save1" })
        {
            var rows = list.Cast<Transform>().ToList();
            save.Find(slot).GetComponent<Button>().onClick.Invoke();
            for (int frame = 0; frame < 500 && list.Cast<Transform>().All(rows.Contains); frame++)
            {
                PlayerLoop.RunFrame();
                Thread.Sleep(10);
            }
        }
        var message = MessageBox.Current.TextBox.text;

        Assert.Equal("你尚未拥有该项功能,请兑换相关产品", message);
        Assert.Equal(new[] { "Save games", "Save games of scenario 10" }, Rows(list, "Name/Text"));
        Assert.Equal(new[] { "10", "5" }, Rows(list, "Point/Text"));
        Assert.False(GameData.SaveExits(0) || GameData.SaveExits(1));
    }

    // J3: a kingdom row picked on Select starts the game with it and goes to Main.
    [Fact]
    public void NewGameWithAKingdomPickedOnSelect()
    {
        SecurityHelper.Session = new GameSession();
        var select = SelectScene();
        var west = select.GetComponentsInChildren<KingdomController>().Single(k => k.Kingdom?.Id == 3);

        west.SelectKingdom();
        select.StartGame();
        PlayerLoop.RunFor(1);

        Assert.Equal("Main", SceneManager.GetActiveScene().name);
        Assert.Equal(3, GameData.CurrentPlay.PlayerKingdom.Id);
        Assert.Equal(60, GameData.CurrentPlay.PlayerKingdom.Ambitious);
    }

    // J4: the random row, then the custom ruler dialog, opened with one click, founds a kingdom of
    // the named ruler, and the game goes to Main with it.
    [Fact]
    public void NewGameWithACustomRuler()
    {
        SecurityHelper.Session = new GameSession();
        var select = SelectScene();
        select.GetComponentsInChildren<KingdomController>().Single(k => k.Kingdom == null).SelectKingdom();
        TestGame.Click(select.transform.Find("CustomKing"));
        var make = select.transform.parent.Find("KingMake");
        var weapons = new HashSet<string>();
        for (int i = 0; i < 20; i++)
        {
            make.Find("Refresh").GetComponent<Button>().onClick.Invoke();
            weapons.Add(make.Find("WeaponType/Amount").GetComponent<Text>().text);
        }
        make.Find("Name/Input").GetComponent<InputField>().text = "曹孟德";
        PlayerLoop.RunFrame();
        var helpers = CustomKingdomLogic.AssitantGenerals;
        var city = CustomKingdomLogic.MainCity;

        TestGame.Click(make.Find("Confirm"));
        select.StartGame();
        PlayerLoop.RunFor(1);

        Assert.Equal("Main", SceneManager.GetActiveScene().name);
        var king = GameData.CurrentPlay.PlayerKingdom.GetKing();
        Assert.Equal(("曹孟德", 1000, city.Id), (king.Name, (int)king.Id, king.CityId));
        Assert.Equal(2, helpers.Count(g => g.Status == GeneralStatus.Employed && g.CityId == city.Id));
        Assert.Subset(new HashSet<string> { "剑", "刀", "枪" }, weapons);
        Assert.True(weapons.Count > 1);
    }

    // J5: the title's load list deletes one save and loads another, whose player turn goes on in Main.
    [Fact]
    public void LoadAndDeleteASaveFromTheTitle()
    {
        SecurityHelper.Session = new GameSession();
        TestGame.Start(3);
        GameData.SaveGamePlay(0);
        (GameData.CurrentPlay.Month, GameData.CurrentPlay.CommandCount) = (7, 2);
        GameData.SaveGamePlay(1);
        var title = TitleScene();

        title.LoadGame();
        var list = UI.GetComponentInChildren<SaveSelectController>().transform;
        TestGame.Click(list.Find("save0/Delete"));
        TestGame.Click(UI.GetComponentInChildren<ConfirmBoxController>().transform.Find("Yes"));
        TestGame.Click(list.Find("save1"), 2);

        Assert.False(GameData.SaveExits(0));
        Assert.Equal("Main", SceneManager.GetActiveScene().name);
        var play = GameData.CurrentPlay;
        Assert.Equal((7, 2, GamePlayStatus.Running, false), (play.Month, play.CommandCount, play.Status, GameObject.Find("Main").GetComponent<Main>().DisableCities));
        Assert.Same(play.PlayerKingdom, play.CurrentKingdom);
    }

    // J7: what the settings panel shows (music, volume, the governors' betrayal, the game mode and
    // the event detail) is saved when it closes and read back by the next title.
    [Fact]
    public void SettingsAreKeptAcrossARestart()
    {
        (bool, float, int, GameMode, int) Settings() => (GameInstance.Music, GameInstance.Volumn, GameInstance.BetrayLevel, GameInstance.Mode, GameInstance.EventDetailLevel);
        void Restore((bool, float, int, GameMode, int) s) => (GameInstance.Music, GameInstance.Volumn, GameInstance.BetrayLevel, GameInstance.Mode, GameInstance.EventDetailLevel) = s;
        var before = Settings();
        TitleScene().ShowSetting();
        PlayerLoop.RunFrame();
        var setting = UI.GetComponentInChildren<SettingController>();
        var options = setting.transform.Find("Options");
        // A click on a toggle of a group turns the group's others off.
        void Pick(string group, int index)
        {
            var toggles = options.Find(group).GetComponentsInChildren<Toggle>();
            for (int i = 0; i < toggles.Length; i++) toggles[i].isOn = i == index;
        }
        options.Find("Music").GetComponent<Toggle>().isOn = !before.Item1;
        options.Find("Volumn/Silder").GetComponent<SliderBar>().CurrentValue = 30;
        var changed = (!before.Item1, 0.3f, (before.Item3 + 1) % 4, (GameMode)(((int)before.Item4 + 1) % 3), 1 - before.Item5);
        Pick("BetrayLevel", changed.Item3);
        Pick("GameMode", (int)changed.Item4);
        Pick("EventDetail", changed.Item5);
        PlayerLoop.RunFrame();
        setting.Close();

        Restore(before);
        TitleScene();
        var kept = Settings();
        Restore(before);
        GameInstance.SaveSetting();

        Assert.Equal(changed, kept);
    }

    // J8: no notice is stored, so its button stays off; device info shows the session; Exit quits.
    [Fact]
    public void NoticeDeviceInfoAndExitOnTheTitle()
    {
        SecurityHelper.Session = new GameSession { Mobile = "13800000000" };
        var title = TitleScene();

        TestGame.Click(title.transform.Find("palBack/Device"));
        title.ExitGame();

        Assert.False(title.transform.Find("palBack/Notification").GetComponent<Button>().interactable);
        var note = UI.GetComponentInChildren<NotificationController>().transform;
        Assert.Contains("登录手机号:13800000000", note.Find("Content").GetComponent<Text>().text);
        Assert.True(PlayerLoop.QuitRequested);
    }

    // J12: the map's browse buttons list the generals, the cities and the task the month's events
    // made, and a city's details list its generals.
    [Fact]
    public void BrowsePanelsListGeneralsCitiesTasksAndACitysGenerals()
    {
        var play = TestGame.Start(3);
        play.StartMonth();
        play.CommandCount = play.PlayerKingdom.GetCommandCount();
        var main = TestGame.MainScene(GameData.GetCityById(5));

        foreach (var button in new[] { "AllGenerals", "AllCities", "AllTasks" })
            TestGame.Click(main.Find(button));

        var generals = Rows(UI.GetComponentInChildren<AllGenerals>().transform.Find("List"), "Name");
        Assert.Equal(GameData.GetAllGenerals().Count(g => !g.IsAdvanced), generals.Length);
        Assert.Equal(5, Rows(UI.GetComponentInChildren<AllCities>().transform.Find("List"), "Kingdom").Length);
        Assert.Contains("豪杰", Assert.Single(Rows(UI.GetComponentInChildren<AllTasks>().transform.Find("ListView/Viewport/Content"), "Name/Text")));
        Assert.Equal(GameData.GetCityById(5).GetGenerals().Length, Rows(main.Find("palDomination/imgGeneralDetails"), "txtName").Length);
    }

    static List<string> ScenesAfter(int count)
    {
        var scenes = new List<string>();
        for (int i = 0; i < 3000 && scenes.Count < count; i++)
        {
            PlayerLoop.RunFrame();
            if (SceneManager.GetActiveScene().name is var name && name != "" && scenes.LastOrDefault() != name)
                scenes.Add(name);
        }
        return scenes;
    }

    // Winning (Main.StartTurn, J18): the last kingdom standing sees the ending, whose credits go to the title.
    [Fact]
    public void TheLastKingdomWinsAndTheCreditsGoToTheTitle()
    {
        SecurityHelper.Session = new GameSession();
        var play = TestGame.Start(3);
        GameData.GetKingdomById(1).ExtinctBy(play.PlayerKingdom);
        TestGame.Load("Main");

        Assert.Equal(new[] { "Main", "End", "Title" }, ScenesAfter(3));
    }

    // A kingdom's fall dismisses the generals waiting to join it (their loyalty halved), not those
    // waiting for another.
    [Fact]
    public void AFallenKingdomDismissesOnlyItsOwnJoiners()
    {
        var play = TestGame.Start(3);
        var joiner = TestGame.AddGeneral(13, 0, GeneralStatus.NotStart, GeneralStartMethod.Join, 3);
        play.StartMonth();

        GameData.GetKingdomById(1).ExtinctBy(play.PlayerKingdom);

        Assert.Equal((GeneralStatus.Started, 80), (joiner.Status, joiner.Loyal));
    }

    // Losing (Main.StartTurn): a random ruler's fallen kingdom, beside two standing, goes back to the title.
    [Fact]
    public void AFallenPlayerKingdomGoesBackToTheTitle()
    {
        SecurityHelper.Session = new GameSession();
        GameData.StartGamePlay(GameData.GetScenarioById(1), Difficulty.Pawn);
        CustomKingdomLogic.ClearAll();
        CustomKingdomLogic.Generate();
        GameData.CurrentPlay.NewGame(null);
        GameData.CurrentPlay.PlayerKingdom.ExtinctBy(GameData.GetKingdomById(1));
        TestGame.Load("Main");

        Assert.Equal(new[] { "Main", "Title" }, ScenesAfter(3));
    }

    // Tasks: a battlefield hero's search task ends the month after its end, and the unfound hero
    // comes back the next year.
    [Fact]
    public void AnUnfoundHerosSearchTaskEndsAndTheHeroComesBackNextYear()
    {
        var play = TestGame.Start(3);
        var hero = GameData.GetGeneralById(12);

        play.StartMonth();
        var task = play.Tasks.Single();
        for (int month = 0; month < 3; month++) { play.NextMonth(); play.StartMonth(); }
        var open = play.Tasks.Contains(task);
        play.NextMonth();
        play.StartMonth();

        Assert.Equal((TaskType.SearchGeneral, (short)12, true), (task.Type, task.RelatedGeneralId, open));
        Assert.Empty(play.Tasks);
        Assert.Equal((GeneralStatus.NotStart, play.Year + 1), (hero.Status, (int)hero.StartYear));
    }

    // The save gate: without the save function a save deletes its slot; from King up the autosave
    // slot is deleted instead of written.
    [Fact]
    public void SavingWithoutTheSaveFunctionOrAboveMarshalDeletesTheSlot()
    {
        SecurityHelper.Session = new GameSession();
        TestGame.Start(3);
        GameData.AutoSaveGamePlay();
        var auto = File.ReadAllText(GameData.GetSaveIndexFilePath(GameData.AUTO_SAVE_INDEX));
        TestGame.Start(3, Difficulty.King);
        GameData.SaveGamePlay(0);
        GameData.AutoSaveGamePlay();
        SecurityHelper.Session = null;
        GameData.SaveGamePlay(0);

        Assert.EndsWith("自动存档", auto);
        Assert.False(GameData.SaveExits(GameData.AUTO_SAVE_INDEX));
        Assert.False(GameData.SaveExits(0));
    }

    // A save of a difficulty this build has no function for, or a broken file, is refused on load.
    [Fact]
    public void SavesThisBuildCannotOpenAreRefused()
    {
        SecurityHelper.Session = new GameSession();
        TestGame.Start(3, Difficulty.God);
        GameData.SaveGamePlay(0);
        File.WriteAllText(GameData.GetSaveFilePath(1), "not a save");
        File.WriteAllText(GameData.GetSaveIndexFilePath(1), "2.");
        TitleScene().LoadGame();
        var list = UI.GetComponentInChildren<SaveSelectController>().transform;

        foreach (var slot in new[] { "save0", "save1" })
        {
            list.Find(slot).GetComponent<Button>().onClick.Invoke();
            Assert.Null(GameData.CurrentPlay);
            Assert.Equal("老存档不兼容或者尚未获取存档功能", MessageBox.Current.TextBox.text);
        }
        PlayerLoop.RunFor(1);
        Assert.Equal("Title", SceneManager.GetActiveScene().name);
    }

    // The title's load list: only filled slots load, the autosave slot is never deleted (the map's
    // save list never offers it: see the point-card products' test).
    [Fact]
    public void TheAutoSaveSlotLoadsButIsNeverDeleted()
    {
        SecurityHelper.Session = new GameSession();
        TestGame.Start(3);
        GameData.AutoSaveGamePlay();
        TitleScene().LoadGame();
        var load = UI.GetComponentInChildren<SaveSelectController>().transform;

        Assert.Equal((true, false, false), (load.Find("save8").GetComponent<Button>().interactable, load.Find("save8/Delete").gameObject.activeSelf, load.Find("save0").GetComponent<Button>().interactable));
    }

    // The custom ruler's name must be Chinese before it can be confirmed.
    [Fact]
    public void ACustomRulerNeedsAChineseName()
    {
        var select = SelectScene();
        select.GetComponentsInChildren<KingdomController>().Single(k => k.Kingdom == null).SelectKingdom();
        TestGame.Click(select.transform.Find("CustomKing"));
        var make = select.transform.parent.Find("KingMake");
        var confirm = make.Find("Confirm").GetComponent<Button>();

        var allowed = new[] { "Cao Cao", " ", "曹操" }.Select(name =>
        {
            make.Find("Name/Input").GetComponent<InputField>().text = name;
            PlayerLoop.RunFrame();
            return confirm.interactable;
        });

        Assert.Equal(new[] { false, false, true }, allowed);
    }

    // A task's reward goes only to who may take it: a general only to a king, equipment only to an
    // employed general.
    [Fact]
    public void ATaskRewardGoesOnlyToWhoMayTakeIt()
    {
        var play = TestGame.Start(3);
        var hero = GameData.GetGeneralById(12);
        var (king, officer, hermit) = (GameData.GetGeneralById(3), GameData.GetGeneralById(6), GameData.GetGeneralById(8));
        GameTask Task(TaskReward reward) => new GameTask("任务", TaskType.SearchGeneral, play.CurrentYearMonth) { Reward = reward };

        var results = new[]
        {
            Task(TaskReward.GainGeneral).CompleteTask(officer, hero),
            Task(TaskReward.GainEquipment).CompleteTask(hermit, GameData.GetEquipmentById(9)),
            Task(TaskReward.GainGeneral).CompleteTask(king, hero),
        };

        Assert.Equal(new[] { false, false, true }, results);
        Assert.Equal((GeneralStatus.Employed, king.CityId), (hero.Status, hero.CityId));
        Assert.NotEqual(9, hermit.ArmorId);
    }
}
