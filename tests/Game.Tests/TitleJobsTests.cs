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

    static GamePlay Play(Difficulty difficulty = Difficulty.Pawn, short kingdom = 3)
    {
        GameData.StartGamePlay(GameData.GetScenarioById(1), difficulty);
        GameData.CurrentPlay.NewGame(GameData.GetKingdomById(kingdom));
        return GameData.CurrentPlay;
    }

    static T Under<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    static string[] Rows(Transform list, string column)
    {
        return list.Cast<Transform>().Where(r => r.gameObject.activeSelf).Select(r => r.Find(column).GetComponent<Text>().text).Where(t => !string.IsNullOrEmpty(t)).ToArray();
    }

    static Main MainScene()
    {
        var main = new GameObject("Main");
        main.SetActive(false);
        main.AddComponent<GameBaseController>();
        Under<DominationController>(main, "palDomination");
        Under<ResultController>(main, "palResult");
        Under<CitiesController>(main, "Cities");
        var script = main.AddComponent<Main>();
        main.SetActive(true);
        return script;
    }

    static Title TitleScene()
    {
        var ui = new GameObject("UI");
        Under<MessageBox>(ui, "MessageBox");
        Under<AllProducts>(ui, "AllProducts");
        return Under<Title>(ui, "Title");
    }

    static Select SelectScene()
    {
        GameData.StartGamePlay(GameData.GetScenarioById(1), Difficulty.Pawn);
        SceneManager.Register("Main");
        var ui = new GameObject("UI");
        ui.SetActive(false);
        var select = Under<Select>(ui, "Select");
        select.Difficulty = new Sprite[5];
        Under<KingMakeController>(ui, "KingMake");
        ui.SetActive(true);
        PlayerLoop.RunFrame();
        return select;
    }

    // J2: the phone sign-in that a refused device sign-in offers stops at the service's key, before
    // the code is sent.
    [Fact]
    public void PhoneSignInStopsAtTheKeyBeforeTheCodeIsSent()
    {
        var ui = new GameObject("UI");
        Under<MessageBox>(ui, "MessageBox");
        Under<MobileLogin>(ui, "MobileLogin");

        MobileLogin.Current.Show();
        var box = ui.GetComponentInChildren<ConfirmBoxController>().transform;
        box.Find("Input").GetComponent<InputField>().text = "13800000000";
        PlayerLoop.RunFrame();

        Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(() => box.Find("Yes").GetComponent<Button>().onClick.Invoke());
        PlayerLoop.RunFor(1);
        Assert.Empty(ui.transform.GetComponentsInChildren<ConfirmBoxController>());
        Assert.Null(SecurityHelper.Session);
    }

    // J19: saving on the map without the save function shows the sign-in service's point-card products,
    // each once however often a slot is picked.
    [Fact]
    public void SavingWithoutTheFunctionListsThePointCardProducts()
    {
        using var service = SignInService.Start();
        var saved = new List<int>();
        Play();
        var ui = new GameObject("UI");
        Under<MessageBox>(ui, "MessageBox");
        Under<AllProducts>(ui, "AllProducts");
        var save = Under<SaveSelectController>(ui, "Save");
        save.Show(SaveSelectController.Usage.Save, saved.Add);

        var list = AllProducts.Current.transform.Find("ListView/Viewport/Content");
        foreach (var slot in new[] { "save0", "save1" })
        {
            var rows = list.Cast<Transform>().ToList();
            save.transform.Find(slot).GetComponent<Button>().onClick.Invoke();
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
        Assert.Empty(saved);
    }

    // J3: a kingdom row picked on Select starts the game with it and goes to Main.
    [Fact]
    public void NewGameWithAKingdomPickedOnSelect()
    {
        var select = SelectScene();
        var west = select.GetComponentsInChildren<KingdomController>().Single(k => k.Kingdom?.Id == 3);

        west.SelectKingdom();
        select.StartGame();
        PlayerLoop.RunFor(1);

        Assert.Equal("Main", SceneManager.GetActiveScene().name);
        Assert.Equal(3, GameData.CurrentPlay.PlayerKingdom.Id);
        Assert.Equal(60, GameData.CurrentPlay.PlayerKingdom.Ambitious);
    }

    // J4: the random row, then the custom ruler dialog, founds a kingdom of the named ruler.
    [Fact]
    public void NewGameWithACustomRuler()
    {
        var select = SelectScene();
        select.GetComponentsInChildren<KingdomController>().Single(k => k.Kingdom == null).SelectKingdom();
        select.transform.Find("CustomKing").GetComponent<Button>().onClick.Invoke();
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

        make.Find("Confirm").GetComponent<Button>().onClick.Invoke();
        select.StartGame();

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
        SceneManager.Register("Main");
        Play();
        GameData.SaveGamePlay(0);
        (GameData.CurrentPlay.Month, GameData.CurrentPlay.CommandCount) = (7, 2);
        GameData.SaveGamePlay(1);
        var title = TitleScene();
        PlayerLoop.RunFrame();

        title.LoadGame();
        var list = GameObject.Find("UI").GetComponentInChildren<SaveSelectController>().transform;
        list.Find("save0/Delete").GetComponent<Button>().onClick.Invoke();
        MessageBox.Current.transform.parent.GetComponentInChildren<ConfirmBoxController>().transform.Find("Yes").GetComponent<Button>().onClick.Invoke();
        list.Find("save1").GetComponent<Button>().onClick.Invoke();
        PlayerLoop.RunFor(1);

        Assert.False(GameData.SaveExits(0));
        Assert.Equal("Main", SceneManager.GetActiveScene().name);
        var main = MainScene();
        PlayerLoop.RunFor(1);
        var play = GameData.CurrentPlay;
        Assert.Equal((7, 2, GamePlayStatus.Running, false), (play.Month, play.CommandCount, play.Status, main.DisableCities));
        Assert.Same(play.PlayerKingdom, play.CurrentKingdom);
    }

    // J7: what the settings panel shows is saved when it closes and read back by the next title.
    [Fact]
    public void SettingsAreKeptAcrossARestart()
    {
        var (music, volume) = (GameInstance.Music, GameInstance.Volumn);
        new GameObject("UI");
        UIHelper.ShowSetting("Title");
        var setting = GameObject.Find("UI").GetComponentInChildren<SettingController>();
        PlayerLoop.RunFrame();
        setting.transform.Find("Options/Music").GetComponent<Toggle>().isOn = !music;
        setting.transform.Find("Options/Volumn/Silder").GetComponent<SliderBar>().CurrentValue = 30;
        PlayerLoop.RunFrame();
        setting.Close();

        (GameInstance.Music, GameInstance.Volumn) = (music, volume);
        PlayerLoop.Reset();
        TitleScene();
        var kept = (GameInstance.Music, GameInstance.Volumn);
        (GameInstance.Music, GameInstance.Volumn) = (music, volume);
        GameInstance.SaveSetting();

        Assert.Equal((!music, 0.3f), kept);
    }

    // J8: no notice is stored, so its button stays off; device info shows the session; Exit quits.
    [Fact]
    public void NoticeDeviceInfoAndExitOnTheTitle()
    {
        SecurityHelper.Session = new GameSession { Mobile = "13800000000" };
        var title = TitleScene();
        PlayerLoop.RunFrame();

        title.transform.Find("palBack/Device").GetComponent<Button>().onClick.Invoke();
        title.ExitGame();

        Assert.False(title.transform.Find("palBack/Notification").GetComponent<Button>().interactable);
        var note = GameObject.Find("UI").GetComponentInChildren<NotificationController>().transform;
        Assert.Contains("登录手机号:13800000000", note.Find("Content").GetComponent<Text>().text);
        Assert.True(PlayerLoop.QuitRequested);
    }

    // J9: each cheat console command.
    [Fact]
    public void CheatCommandsGiveCityGeneralLevelSkillAndCareer()
    {
        var play = Play();
        var hermit = GameData.GetGeneralById(8);

        foreach (var command in new[] { "getcity 3", "getgeneral 8", "getlevel 8 6", "getskill 8 44", "getcareer 8  DW 5" })
            CheatLogic.PerformCommand(command);

        Assert.Equal(3, GameData.GetCityById(3).KingdomId);
        Assert.Equal((GeneralStatus.Employed, play.PlayerKingdom.GetMainCity().Id), (hermit.Status, hermit.CityId));
        Assert.Equal(6, hermit.Level);
        Assert.Contains(hermit.Skills, s => s.Id == 44);
        Assert.Equal(5, hermit.Career.DuelWin);
    }

    // J12: the map's browse panels list the generals, cities and tasks, and a city's generals.
    [Fact]
    public void BrowsePanelsListGeneralsCitiesTasksAndACitysGenerals()
    {
        var play = Play();
        play.StartMonth();
        var ui = new GameObject("UI");

        UIHelper.ShowAllGenerals();
        UIHelper.ShowAllCities();
        UIHelper.ShowAllTasks();
        var details = Under<GeneralDetailsController>(ui, "Details");
        details.Show(GameData.GetCityById(5));

        var generals = Rows(ui.GetComponentInChildren<AllGenerals>().transform.Find("List"), "Name");
        Assert.Equal(GameData.GetAllGenerals().Count(g => !g.IsAdvanced), generals.Length);
        Assert.Equal(5, Rows(ui.GetComponentInChildren<AllCities>().transform.Find("List"), "Kingdom").Length);
        Assert.Contains("豪杰", Assert.Single(Rows(ui.GetComponentInChildren<AllTasks>().transform.Find("ListView/Viewport/Content"), "Name/Text")));
        Assert.Equal(GameData.GetCityById(5).GetGenerals().Length, Rows(details.transform, "txtName").Length);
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
        SceneManager.Register("End", typeof(EndController));
        SceneManager.Register("Title");
        var play = Play();
        GameData.GetKingdomById(1).ExtinctBy(play.PlayerKingdom);
        MainScene();

        Assert.Equal(new[] { "End", "Title" }, ScenesAfter(2));
    }

    // Losing (Main.StartTurn): a random ruler's fallen kingdom, beside two standing, goes back to the title.
    [Fact]
    public void AFallenPlayerKingdomGoesBackToTheTitle()
    {
        SecurityHelper.Session = new GameSession();
        SceneManager.Register("End", typeof(EndController));
        SceneManager.Register("Title");
        GameData.StartGamePlay(GameData.GetScenarioById(1), Difficulty.Pawn);
        CustomKingdomLogic.ClearAll();
        CustomKingdomLogic.Generate();
        GameData.CurrentPlay.NewGame(null);
        GameData.CurrentPlay.PlayerKingdom.ExtinctBy(GameData.GetKingdomById(1));
        MainScene();

        Assert.Equal(new[] { "Title" }, ScenesAfter(2));
    }

    // Tasks: a battlefield hero's search task ends the month after its end, and the unfound hero
    // comes back the next year.
    [Fact]
    public void AnUnfoundHerosSearchTaskEndsAndTheHeroComesBackNextYear()
    {
        var play = Play();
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
        Play();
        GameData.AutoSaveGamePlay();
        var auto = File.ReadAllText(GameData.GetSaveIndexFilePath(GameData.AUTO_SAVE_INDEX));
        Play(Difficulty.King);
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
        SceneManager.Register("Main");
        Play(Difficulty.God);
        GameData.SaveGamePlay(0);
        File.WriteAllText(GameData.GetSaveFilePath(1), "not a save");
        File.WriteAllText(GameData.GetSaveIndexFilePath(1), "2.");
        TitleScene().LoadGame();
        var list = GameObject.Find("UI").GetComponentInChildren<SaveSelectController>().transform;

        foreach (var slot in new[] { "save0", "save1" })
        {
            list.Find(slot).GetComponent<Button>().onClick.Invoke();
            Assert.Null(GameData.CurrentPlay);
            Assert.Equal("老存档不兼容或者尚未获取存档功能", MessageBox.Current.TextBox.text);
        }
        PlayerLoop.RunFor(1);
        Assert.Equal("", SceneManager.GetActiveScene().name);
    }

    // The save list: only filled slots load, the autosave slot is never saved over nor deleted.
    [Fact]
    public void TheAutoSaveSlotLoadsButIsNeverSavedOverOrDeleted()
    {
        SecurityHelper.Session = new GameSession();
        Play();
        GameData.AutoSaveGamePlay();
        var ui = new GameObject("UI");
        UIHelper.ShowGameLoad();
        var load = ui.GetComponentInChildren<SaveSelectController>().transform;
        var save = Under<SaveSelectController>(ui, "Save");
        save.Show(SaveSelectController.Usage.Save, i => { });

        Assert.Equal((true, false, false), (load.Find("save8").GetComponent<Button>().interactable, load.Find("save8/Delete").gameObject.activeSelf, load.Find("save0").GetComponent<Button>().interactable));
        Assert.Equal((false, true), (save.transform.Find("save8").GetComponent<Button>().interactable, save.transform.Find("save0").GetComponent<Button>().interactable));
    }

    // The custom ruler's name must be Chinese before it can be confirmed.
    [Fact]
    public void ACustomRulerNeedsAChineseName()
    {
        var select = SelectScene();
        select.transform.Find("CustomKing").GetComponent<Button>().onClick.Invoke();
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
        var play = Play();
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
