/*
 * Runs the main strategy screen's monthly turn loop. StartTurn checks for a win or loss and swaps
 * the season map. It then either resumes a loaded game, continues after a battle, or starts a new
 * month whose events run one at a time. PlayTurn walks the month's kingdom queue by the GamePlay's
 * CurrentKingdomIndex: the player's kingdom gets city input, running AI kingdoms get events that
 * _performKingdomEvents plays, and other kingdoms are skipped. Each step passes the next step as
 * the callback of a result-panel message, so the chain waits for the message to be dismissed, or
 * goes straight on when an event needs no report. The steps share _events, _currentEventIndex,
 * _kingdoms and the GamePlay's index and CommandCount.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Linq;

using Game;
using Game.Core;
using Game.Data;
using Game.AI;
using Game.Logic;

public class Main : MonoBehaviour
{
    /// <summary>
    /// Last city given to SelectCity. It may be null or belong to another kingdom; the header, the
    /// help text and the debug cheats all read it.
    /// </summary>
    Game.Data.City SelectedCity;

    GamePlay? _gamePlay;
    /// <summary>
    /// Kingdoms in this month's turn order, rebuilt by GetCurrentKingdomQueue; PlayTurn indexes it
    /// with CurrentKingdomIndex.
    /// </summary>
    Kingdom[]? _kingdoms;

    /// <summary>
    /// Month events and one kingdom's events both use this array; _currentEventIndex is the next
    /// one to perform, and each chain resets it to 0 before it starts.
    /// </summary>
    GameEvent[]? _events;
    int _currentEventIndex;

    Transform _imgHeader;
    Transform _imgHelp;
    Transform _palDomination;
    Transform _palResult;

    Transform _palBack;


    DominationController? _domination;
    ResultController? _result;

    GeneralSelectController? _generalList;

    GameBaseController? _baseCtrl;

    Button _allTasks;

    /// <summary>
    /// True while cities should take no player input: from Start, through each PlayTurn, and when
    /// fading to another scene. StartMyTurn is the only place that clears it.
    /// </summary>
    public bool DisableCities { get; private set; }

    void Awake()
    {
        if (SecurityHelper.Session == null)
        {
            // Outside the editor the component then disables itself and stops here; in the editor
            // setup goes on.
            AlleriaScene.ToScene("Title");
            // Only the editor goes on, with the demo game below; elsewhere there is no game to show.
            if (Application.platform != RuntimePlatform.WindowsEditor)
            {
                enabled = false;
                return;
            }
        }
        if(Application.platform == RuntimePlatform.WindowsEditor)
        {
            // Runs in the editor whether or not a session exists, so editor runs have a game to
            // show even after the title scene was requested above.
            GameData.StartDemoGamePlay(3, 1);
        }


        // -1 is Unity's SleepTimeout.NeverSleep, so the screen stays on during long turns.
        Screen.sleepTimeout = -1;

        GameInstance.RecyleResource();

        _gamePlay = GameData.CurrentPlay;

        var audioSource = GetComponent<AudioSource>();
        audioSource.clip = ResourceHelper.GetMusicByScenario(_gamePlay!.ScenarioId, "Main");
        audioSource.Play();

        _imgHeader = transform.Find("imgHeader")!;
        _imgHelp = transform.Find("imgHelp")!;

        _palDomination = transform.Find("palDomination")!;
        _palResult = transform.Find("palResult")!;
        _palBack = transform.Find("palBack")!;

        _domination = transform.GetComponentInChildren<DominationController>()!;
        _result = transform.GetComponentInChildren<ResultController>()!;
        _baseCtrl = GetComponent<GameBaseController>()!;

        _generalList = transform.Find("imgGeneralSelect")!.GetComponent<GeneralSelectController>()!;

        _allTasks = transform.Find("AllTasks").GetComponent<Button>();
        
        transform.Find("Setting").GetComponent<Button>()!.onClick.AddListener(delegate {

            // The second argument is true only while the result panel is not showing.
            UIHelper.ShowSetting("Main", !_result!.Showing);

        });

        transform.Find("AllGenerals").GetComponent<Button>()!.onClick.AddListener(delegate {

            UIHelper.ShowAllGenerals();

        });
      
        transform.Find("AllCities").GetComponent<Button>()!.onClick.AddListener(delegate {

            UIHelper.ShowAllCities();

        });

        _allTasks!.onClick.AddListener(delegate {

            UIHelper.ShowAllTasks();

        });


    }

    void Start()
    {
        _palDomination.gameObject.SetActive(false);
        _palResult.gameObject.SetActive(false);
        // StartTurn is handed to ObneLix.Invoke with 0.5 while the fade-in begins.
        ObneLix.Invoke(this, StartTurn, .5f, false);
        UIHelper.FadeIn();

        transform.Find("Version").GetComponent<Text>()!.text = Application.version;

        DisableCities = true;
        // Starting at 1 makes the first LateUpdate refresh the play time and task count at once.
        _updateTimer = 1F;
    }

    void LateUpdate()
    {
        // Debug keys R and L apply cheats to SelectedCity, which can still be null here.
        if(GameInstance.DebugMode)
        {
            if (Input.GetKeyDown(KeyCode.R))
            {
                CheatLogic.CityFullResource(SelectedCity);
            }
            if (Input.GetKeyDown(KeyCode.L))
            {
                CheatLogic.CityFullLevel(SelectedCity);
            }

        }

        _updateTimer += Time.deltaTime;
        // Refreshes about once a second. The timer is reset to 0 rather than reduced by 1, so any
        // overshoot past a second is dropped.
        if (_updateTimer >= 1F)
        {
            _imgHeader.Find("txtPlayTime")!.GetComponent<Text>()!.text = UIHelper.FormatTime(_gamePlay!.PlayTime);

            var taskCount = _gamePlay.Tasks.Count;
            _allTasks.transform.Find("Number/Text")!.GetComponent<Text>()!.text = taskCount.ToString();
            // The tasks button is disabled when there are no tasks.
            _allTasks.interactable = taskCount> 0;

            _updateTimer = 0;
        }
    }

    public void StartTurn()
    {
        UpdateHeader();

        // 检查是否为唯一 势力
        if(GameData.GetAllActiveKingdoms().Length == 1)
        {
            // If only one active kingdom remains, that kingdom wins and no further turn runs.
            _win(GameData.GetAllActiveKingdoms()[0]);
            return;
        }

        // 检查是否失败
        if (_gamePlay!.PlayerKingdom.Status != KingdomStatus.Running)
        {
            // The lose message leads back to the title scene.
            _lose();
            return;
        }

        // 按季节更改地图
        _toggleSeasonMap();

        // Resuming a saved game: the saved queue is reused because the refresh flag is false, and
        // play resumes in the player's turn at the saved CurrentKingdomIndex.
        if (_gamePlay!.Status == GamePlayStatus.LoadingGame)
        {
            // 检查并转换老化状态
            GamePlayLogic.CheckAndAdapt(_gamePlay);

            _gamePlay!.Status = GamePlayStatus.Running;
            GetCurrentKingdomQueue(false);
            _gamePlay!.CurrentKingdom = _gamePlay!.PlayerKingdom;

            PlayMyTurn();

        }
        else if (_gamePlay!.Status == GamePlayStatus.BattleToMain)
        {
            // Returning from the battle scene. The queue is reused, so the turn order of the month
            // survives the scene change.
            GetCurrentKingdomQueue(false);

            System.Action nextAction = null!;

            // 如果是进攻方
            if (BattleLogic.Current!.PlayerSide == BattleSide.Attack)
            {
                // The player attacked during its own turn, so that turn continues with its
                // remaining commands.
                nextAction = PlayMyTurn;
            }
            // 如果是防守方 显示战斗结果
            else if (BattleLogic.Current.PlayerSide == BattleSide.Defence)
            {
                // The player defended, so the event list becomes this single battle-result event.
                // Once it is done, _performKingdomEvents moves CurrentKingdomIndex on to the next
                // kingdom.
                _events = new[] { GameEventLogic.GetBattleResultEvent(BattleLogic.Current) };
                _currentEventIndex = 0;

                nextAction = _performKingdomEvents;
            }
            // Status returns to Running only inside this delayed action. If the battle's target
            // kingdom became extinct, its farewell message is shown first and then leads into
            // nextAction.
            ObneLix.Invoke(this, () =>
            {
                _gamePlay.Status = GamePlayStatus.Running;
                // 检查是否势力灭亡
                if (BattleLogic.Current.TargetKingdom.Status == KingdomStatus.Extinct)
                {
                    _result!.ShowEventMessage(new GameEvent(GameEventType.Extinct, "势力灭亡")
                    {
                        Description = string.Format("{0}退出历史舞台,永远消逝在历史的长河中!", UIHelper.Danger(BattleLogic.Current.TargetKingdom.Name))
                    }, nextAction);
                }
                else
                {
                    nextAction!();
                }

            }, 1, false);

            
        }

        else
        {
            // 强制刷新 势力队列
            GetCurrentKingdomQueue(true);

            // New month: the queue is rebuilt from the currently active kingdoms and both indexes
            // restart at 0.
            _gamePlay.CurrentKingdomIndex = 0;
            _currentEventIndex = 0;
            _events = GamePlayLogic.StartMonth(_gamePlay);

            // 简单模式 不查看 战略执行结果 和 各地事件发生结果
            if(GameInstance.EventDetailLevel == 0)
            {
                // Relies on the enum order, where every type from GainGold to AttackPlayerCity
                // counts as a strategy or local event. Such an event is silenced when none of its
                // related cities belongs to the player.
                var ignoreEvents = _events.Where(e => e.Type >= GameEventType.GainGold && e.Type <= GameEventType.AttackPlayerCity
                && !e.RelatedCities!.Any(c=>c.KingdomId == _gamePlay.PlayerKingdom.Id));
                foreach(var item in ignoreEvents)
                {
                    item.NeedReport = false;
                }
            }

            if (_gamePlay.Month == 1)
            {
                // Month 1 opens with a year banner. Ordering by Score descending makes First the
                // strongest kingdom and Last the weakest.
                _result!.ShowMessage(string.Format("公元{0}年开始了,各地群雄并起|当前国内最大势力是:{2} 最弱势力是:{3}",
                  UIHelper.Warning(_gamePlay.Year), UIHelper.Warning(_gamePlay.Month), 
                  UIHelper.Success(_kingdoms!.OrderByDescending(k => k.Score).First().Name), UIHelper.Danger(_kingdoms!.OrderByDescending(k => k.Score).Last().Name)), _performMonthEvents);

            }
            else
            {
                _performMonthEvents();
            }

            this.UpdateHelp("<color=lime>月度事件开始</color>");
        }
    }

    /// <summary>
    /// The queue is kept as kingdom ids on the GamePlay so it can be saved and can outlive the
    /// battle scene. Without a refresh the ids are mapped back to kingdoms, and dead kingdoms stay
    /// in the order for PlayTurn to skip.
    /// </summary>
    private void GetCurrentKingdomQueue(bool refresh)
    {
        // 没有 势力计数时 或 强制刷新
        if (_gamePlay!.CurrentKingdomQueue == null || refresh)
        {
            _kingdoms =GameData.GetAllActiveKingdoms();

            _gamePlay.CurrentKingdomQueue = _kingdoms.Select(k=>k.Id).ToArray();
        }
        else
        {
            _kingdoms = _gamePlay.CurrentKingdomQueue.Select(GameData.GetKingdomById).ToArray();
        }

    }

    void _performMonthEvents()
    {
        // When every month event is done, kingdom turns start at the current index.
        if (_currentEventIndex >= _events!.Length)
        {
            PlayTurn();
        }
        else
        {
            var currentEvent = _events![_currentEventIndex];
            // Each event takes effect before its report is shown. The index advances first, so the
            // callback picks up the next event.
            GameEventLogic.Perform(currentEvent);
            _currentEventIndex++;

            if (currentEvent!.NeedReport)
            {
                _result!.ShowEventMessage(currentEvent, _performMonthEvents);
            }
            else
            {
                // Unreported events recurse straight away, so a long run of them nests calls until
                // a reported event or the end.
                _performMonthEvents();
            }
        }
    }

    public void PlayTurn()
    {
        DisableCities = true;

        // Past the last kingdom the month ends: with 4 kingdoms, index 4 calls NextMonth and then
        // StartTurn.
        if (_gamePlay!.CurrentKingdomIndex >= _kingdoms!.Length)
        {
            GamePlayLogic.NextMonth(_gamePlay);

            StartTurn();
        }
        else
        {
            _gamePlay.CurrentKingdom = _kingdoms![_gamePlay.CurrentKingdomIndex];

            if (_gamePlay.CurrentKingdom == _gamePlay.PlayerKingdom)
            {
                // 玩家势力 计算 命令数
                _gamePlay.CommandCount = KingdomLogic.GetCommandCount(_gamePlay.PlayerKingdom);
                StartMyTurn();

            }
            else if (_gamePlay.CurrentKingdom.Status == KingdomStatus.Running)
            {
                _gamePlay.CommandCount = KingdomLogic.GetCommandCount(_gamePlay.CurrentKingdom);

                // The AI's whole turn is computed up front as a list of events, which then play
                // back one by one.
                _events = AIMethod.Kingdom_Domination(_gamePlay.CurrentKingdom, _gamePlay);

                // 简单模式 不查看 战略结果
                if (GameInstance.EventDetailLevel == 0)
                {
                    // At the lowest detail level, attacks between AI cities and their outcomes are
                    // not reported.
                    var ignoreEvents = _events.Where(e => e.Type == GameEventType.AttackOtherCity || e.Type == GameEventType.AttackSuccess || e.Type == GameEventType.AttackFail);
                    foreach (var item in ignoreEvents)
                    {
                        item.NeedReport = false;
                    }
                }
                
                this.UpdateHelp("<color=lime>" + _gamePlay!.CurrentKingdom.Name + "</color> 战略中...", null, true);

                // The kingdom banner shows first, and its callback starts this kingdom's events
                // from index 0.
                _result!.ShowKingdomMessage(_gamePlay.CurrentKingdom, delegate
                {
                    _currentEventIndex = 0;
                    _performKingdomEvents();
                });
            }
            // 势力已经不存在
            else
            {
                // A kingdom that is not Running gets no turn; the index moves on.
                _gamePlay.CurrentKingdomIndex++;

                PlayTurn();
            }
        }

    }

    void _performKingdomEvents()
    {
        // 本势力所有 事件执行完毕
        if (_currentEventIndex >= _events!.Length)
        {
            _gamePlay!.CurrentKingdomIndex++;

            // The delay scales with the detail level: level 2 waits 0.3 s, and level 0 waits none.
            Invoke("PlayTurn", 0.15F * GameInstance.EventDetailLevel);
        }
        else
        {
            // Stored in a field because StartPlayerDefendBattle reads it later, from the
            // general-selection callback.
            _currentEvent = _events![_currentEventIndex];
            _currentEventIndex++;

            // 玩家城市被 战斗(询问武将防御)
            if (_currentEvent.Type == GameEventType.AttackPlayerCity)
            {

                var myBattle = _currentEvent.RelatedBattle;

                _result!.ShowEventMessage(_currentEvent,delegate
                {
                    var city = myBattle!.TargetCity;
                    // The leader is left out because StartPlayerDefendBattle adds the city leader
                    // itself.
                    var otherGenerals = city.GetGenerals().Where(g => !g.IsLeader).ToArray();

                    // 没有武将
                    if(otherGenerals!.Length == 0)
                    {
                        StartPlayerDefendBattle(new General[0]);
                    }
                    // 有其他武将可以选择作战参数
                    else
                    {
                        _result?.Hide();

                        UpdateHelp(string.Format("请选择参加<color=orange>{0}</color>防御战的武将？", city.Name), null, false);

                        _generalList!.OrderProperty = "Military";
                        _generalList!.OrderDesc = true;
                        _generalList!.Filter = GeneralFilter.All;

                        // The list is ordered by Military, highest first; the chosen generals are
                        // passed to StartPlayerDefendBattle.
                        _generalList.ShowForSelect(otherGenerals, StartPlayerDefendBattle, GeneralSelectMode.Multiple, 9, 0);
                    }
                   
                });
            }
            else if (_currentEvent.NeedReport)
            {
                _result!.ShowEventMessage(_currentEvent, _performKingdomEvents);
            }
            else
            {
                _performKingdomEvents();
            }
        }
    }

    /// <summary>
    /// The city leader plus the chosen generals, possibly none, defend in the battle scene.
    /// </summary>
    void StartPlayerDefendBattle(General[] selectGenerals)
    {
        var myBattle = _currentEvent!.RelatedBattle;

        var leader = myBattle!.TargetCity.GetLeader();

        BattleLogic.StartMyDefenceBattle(myBattle!, leader, selectGenerals);

        ShowBattleScene();
    }

    public void StartMyTurn()
    {
        _result?.Hide();
      
        // Reselecting the same city refreshes the order panel, or the help prompt if no player
        // city is selected.
        SelectCity(SelectedCity);
        DisableCities = false;
    }

    // 进入玩家回合
    public void PlayMyTurn()
    {
        // 此时命令数已经没有了
        // 经过了 玩家的 战略输入 和 玩家战斗的 战略执行后 的处理
        if (_gamePlay!.CommandCount <= 0)
        {
            _result?.Hide();
            _domination!.Hide();

            _domination!.Enabled = false;

            // 自动保存
            GameData.AutoSaveGamePlay();

            _gamePlay.CurrentKingdomIndex++;
            PlayTurn();

        }
        else
        {
            StartMyTurn();
        }
    }

    /// <summary>
    /// With a null or foreign city, the order panel is hidden and the player is prompted to choose
    /// a city.
    /// </summary>
    public  void SelectCity(Game.Data.City city = null)
    {
        _domination!.Enabled = true;

        SelectedCity = city;

        // 城市存在 并且是我的城市
        if (SelectedCity != null && _gamePlay!.PlayerKingdom.HasCity(SelectedCity))
        {
            _domination.ShowOrder(SelectedCity);
        }
        // 取消选择
        else
        {
            _domination.Hide();
            UpdateHelp("<color=lime>请选择您管辖的城市</color>");
        }
        UpdateHeader();
    }

    public void ToggleHelp(bool show)
    {
        _imgHelp!.gameObject.SetActive(show);
    }

    /// <summary>
    /// The text comes from msg if given, otherwise from the selected city's ownership, otherwise
    /// from the command count. A click handler replaces earlier listeners only when one is passed;
    /// otherwise the previous listener stays.
    /// </summary>
    public void UpdateHelp(string msg = null, Action click = null, bool enabled = true)
    {
        ToggleHelp(true);

        var s = "您还有<color=lime>" + _gamePlay!.CommandCount + "</color>个命令书,请选择城市";
        if (!string.IsNullOrEmpty(msg))
            s = msg;
        else if (SelectedCity != null)
        {

            if (_gamePlay!.PlayerKingdom.HasCity( SelectedCity))
            {
                s = string.Format("<color=green>{0}</color> 等待您下达命令!", SelectedCity.Name);
            }
            else
            {
                s = string.Format("<color=brown>{0}</color> 不是您的城市!", SelectedCity.Name);
            }
        }

        _imgHelp!.Find("txtHelp")!.GetComponent<Text>()!.text = s;

        var btn = _imgHelp!.GetComponent<Button>()!;
        // enabled controls both whether the help bar can be clicked and whether its back image
        // shows.
        btn.interactable = enabled;

        _imgHelp.Find("imgBack")!.gameObject.SetActive(enabled);

        if (click != null)
        {
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(click.Invoke);
        }

    }

    public void UpdateHeader()
    {
        _imgHeader!.Find("txtYear")!.GetComponent<Text>()!.text = _gamePlay!.Year.ToString();
        _imgHeader.Find("txtMonth")!.GetComponent<Text>()!.text = _gamePlay!.Month.ToString();

        _imgHeader.Find("txtScenarioName")!.GetComponent<Text>()!.text = _gamePlay!.ScenarioName + "(" + _gamePlay!.Difficulty.GetDescription() + ")";

        if (SelectedCity != null)
        {
            _imgHeader.Find("txtCityName")!.GetComponent<Text>()!.text = SelectedCity.Name;
            var kingdom = SelectedCity.GetKingdom();
            _imgHeader.Find("txtKingName")!.GetComponent<Text>()!.text = (kingdom != null ? kingdom.Name: string.Empty);
        }
        else
        {
            _imgHeader.Find("txtCityName")!.GetComponent<Text>()!.text = string.Empty;
            _imgHeader.Find("txtKingName")!.GetComponent<Text>()!.text = string.Empty;
        }

        // Stays blank when no commands are left.
        _imgHeader.Find("txtCommandNum")!.GetComponent<Text>()!.text = (_gamePlay!.CommandCount > 0 ? _gamePlay.CommandCount.ToString() : string.Empty);
    }


    public void ShowTitleScene()
    {
        // Input is cut off before the fade, so no city can be clicked while the scene changes.
        DisableCities = true;
        UIHelper.FadeOut("Title");
    }

    public void ShowBattleScene()
    {
        DisableCities = true;
        UIHelper.FadeOut("Battle");
    }

    public void ToggleMusic(bool play)
    {

        _baseCtrl!.ToggleAudio(play);

    }

    void _toggleSeasonMap()
    {
        var season = GamePlayLogic.GetSeason(_gamePlay);

        // The world map sprite follows the season GamePlayLogic derives from the current GamePlay.
        _palBack.GetComponent<Image>().sprite = ResourceHelper.GetWorldMap(season);
    }

    private void _win(Kingdom winner)
    {
        var evt = new GameEvent(GameEventType.Win, "全国统一")
        {
            Description = string.Format("{0}于{1}年{2}月,扫荡群雄,统一华夏|当前统治度{3},总游戏时间 {4} !", UIHelper.Success(winner.Name), _gamePlay!.Year, _gamePlay.Month, UIHelper.Warning(CoreMethod.Kingdom_GetDominationRate(winner)), UIHelper.FormatTime(_gamePlay.PlayTime))

        };

        // Dismissing the victory message fades to the End scene.
        _result!.ShowEventMessage(evt, _ending);
    }
    private void _lose()
    {
        var evt = new GameEvent(GameEventType.Lose, "势力灭亡")
        {
            Description = string.Format("{0}于{1}年{2}月被其他势力灭亡,退出历史舞台!", UIHelper.Danger( _gamePlay!.PlayerKingdom.Name), _gamePlay.Year, _gamePlay.Month)

        };

        _result!.ShowEventMessage(evt, ShowTitleScene);
    }

    void _ending()
    {
        UIHelper.FadeOut("End");
    }

    /// <summary>
    /// Only the Setting and AllGenerals buttons are hidden; AllCities and AllTasks stay visible.
    /// </summary>
    public void LockScreen(bool isLock)
    {
        transform.Find("Setting")!.gameObject.SetActive(!isLock);
        transform.Find("AllGenerals")!.gameObject.SetActive(!isLock);
    }

    public void SceneCallback(string sceneName)
    {
        // After a duel, the domination panel shows an adventure for the winner's general.
        if (sceneName == "Duel")
        {
            _domination.ShowAdventure(Duel.Current.Winner.General.Data);
        }
    }
    float _updateTimer;
    GameEvent? _currentEvent;
}
