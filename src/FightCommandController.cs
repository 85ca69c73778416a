/*
 * Drives the fight command panel. Awake hides every child panel and wires the general portraits
 * and the strategy button, and Show later turns the panels back on and fills the static general
 * details. Each frame, LateUpdate reads the current fight to enable command and strategy buttons
 * and update gold, and about every half second it refreshes unit counts, tactic icons and general
 * stats for both sides. SendCommand, ShowStrategy and ShowGeneral pause the fight through
 * FightScene.FightCtrl, while SendStrategy resumes it. _currentCommands keeps the last command per
 * unit type so LateUpdate can highlight it.
 */
using Game;
using Game.Data;
using Game.Logic;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// FightCommand界面控制器
/// </summary>
public class FightCommandController : MonoBehaviour
{
    /// <summary>
    /// Local position the strategy panel is placed at when shown; ShowStrategy slides it in from
    /// 200 units to the left of this point.
    /// </summary>
    public Vector2 StrategyShowPosition = new Vector2(-295, 201);

    private Transform _strategy;             //战术界面对象
    private Transform _generalLeft;          //左方主将信息对象  
    private Transform _generalRight;         //右方主将信息对象

    void Awake()
    {
        // Every child panel starts hidden; Show turns them all back on once the formation is
        // chosen.
        foreach (Transform t in transform)
        {
            t.gameObject.SetActive(false);
        }

        // Seeds every unit type with Wait so the highlight lookup in LateUpdate finds a key for
        // each type before the first SendCommand.
        _currentCommands = new Dictionary<FightUnitType, FightCommand>();
        // Walks the unit types from General through Infantry by enum value, so they must stay
        // contiguous with General first.
        for (FightUnitType type = FightUnitType.General; type <= FightUnitType.Infantry; type += 1)
        {
            _currentCommands[type] = FightCommand.Wait;
        }

        _strategy = transform.Find("Strategy");
        _generalLeft = transform.Find("GeneralLeft");
        _generalRight = transform.Find("GeneralRight");

        // The portrait handlers read the current fight at click time, so they open whichever
        // general leads each army when clicked.
        _generalLeft.Find("General").GetComponent<Button>().onClick.AddListener(() =>
        {
            ShowGeneral(FightLogic.Current.PlayerArmy.BattleArmy.General.Data);
        });
        _generalRight.Find("General").GetComponent<Button>().onClick.AddListener(() =>
        {
            ShowGeneral(FightLogic.Current.AIArmy.BattleArmy.General.Data);
        });

        transform.Find("StrategyButton").GetComponent<Button>().onClick.AddListener(ShowStrategy);
    }

    void Start()
    {
        _generalLeft.Find("Talk").gameObject.SetActive(false);
        _generalRight.Find("Talk").gameObject.SetActive(false);

        _refreshTimer = 0;
    }

    void LateUpdate()
    {
        FightArmy myArmy = FightLogic.Current.PlayerArmy;
        Transform myArmyInfo = transform.Find("ArmyInfoLeft");
        FightArmy aiArmy = FightLogic.Current.AIArmy;
        Transform aiArmyInfo = transform.Find("ArmyInfoRight");

        Transform armyControl = transform.Find("ArmyControl");
        // Child indexes are the enum value minus one, so General and Wait must have value 1:
        // General with Wait is child 0 of child 0. Buttons of a type with no player units are
        // disabled, and only the current command's button shows its Border.
        for (var type = FightUnitType.General; type <= FightUnitType.Infantry; type += 1)
        {
            int unitAmount = FightArmyLogic.GetUnitAmountByType(FightLogic.Current.PlayerArmy, type, false);

            for (var command = FightCommand.Wait; command <= FightCommand.Flee; command += 1)
            {
                var button = armyControl.GetChild((int)type - 1).GetChild((int)command - 1).GetComponent<Button>();
                button.interactable = unitAmount > 0;
                button.transform.Find("Border").gameObject.SetActive(button.interactable && _currentCommands[type] == command);
            }
        }
        var generalRetreat = armyControl.Find("General/Back").GetComponent<Button>();
        // The &= keeps the retreat button disabled when the general type has no units, and also
        // until the turn count reaches GameParams.FIGHT_FLEE_TURNS.
        generalRetreat.interactable &= FightLogic.Current.Turn >= GameParams.FIGHT_FLEE_TURNS;


        //战术点
        _strategy.Find("TotalPoint").GetComponent<Text>().text = "战术值 " + FightLogic.Current.PlayerArmy.StrategyPoint;
        // Each strategy button is enabled only while the player's strategy points cover its cost;
        // with 5 points and a cost of 8 the button is disabled. Labels show the description with
        // the cost in brackets.
        for (var stg = FightStrategy.Stop; stg <= FightStrategy.Bomb; stg += 1)
        {
            var strategyButton = _strategy.Find("Skill" + (int)stg);
            var cost = SkillLogic.ApplyFightStrategyCost(myArmy, stg);
            var available = myArmy.StrategyPoint >= cost;
            //高于简单难度时,守城战中【万箭齐发】 废掉
            if (GameDifficulty.HigherThanPawn && FightLogic.Current.InCastle && stg == FightStrategy.LongBow)
            {
                available = false;
            }

            strategyButton.Find("Text").GetComponent<Text>().text = stg.GetDescription() + "(" + cost + ")";
            strategyButton.GetComponent<Button>().interactable = available;
        }

        //ゴールド
        _generalLeft.Find("Gold").GetComponent<Text>().text = "金 " + myArmy.BattleArmy.Corps.Gold;

        _generalRight.Find("Gold").GetComponent<Text>().text = aiArmy.BattleArmy.Corps.Gold + " 金";

        // Counts, icons and stats are throttled: at 60 frames per second each frame adds about
        // 0.0167, so the refresh runs on about the 31st frame, when the total first exceeds 0.5,
        // and then the timer restarts at zero.
        _refreshTimer += Time.deltaTime;
        if (_refreshTimer > 0.5f)
        {
            RefreshArmyInfo(myArmy, myArmyInfo);
            RefreshArmyInfo(aiArmy, aiArmyInfo);
            RefreshGeneralInfo(_generalLeft, true, false);
            RefreshGeneralInfo(_generalRight, false, false);

            _refreshTimer = 0;
        }
    }

    /// <summary>
    /// 刷新兵种状态一覧
    /// </summary>
    /// <param name="army">陆军</param>
    /// <param name="armyInfo">兵种状态一览父组件</param>
    private void RefreshArmyInfo(FightArmy army, Transform armyInfo)
    {
        // Uses the same enum-minus-one child index as LateUpdate, one info child per unit type.
        for (FightUnitType type = FightUnitType.General; type <= FightUnitType.Infantry; type += 1)
        {
            Transform info = armyInfo.GetChild((int)type - 1);
            //兵种人数
            info.Find("Amount").GetComponent<Text>().text = FightArmyLogic.GetUnitAmountByType(army, type, false).ToString();

            //状态
            var strategies = army.Strategies.Where(s => s.UnitType == type).ToArray();
            // Each type has two status slots: with three tactics of that type only the first two
            // are shown, and with none both slots are hidden.
            for (int i = 0; i < 2; i++)
            {
                Transform status = info.Find("Status" + (i + 1));
                if (strategies.Length > i)
                {
                    // The sprite is set on every refresh, so a tactic that moves up into a visible
                    // slot shows its own icon.
                    if (!status.gameObject.activeSelf)
                    {
                        status.gameObject.SetActive(true);
                    }
                    status.GetComponent<Image>().sprite = ResourceHelper.GetFightStrategyImage(strategies[i].Strategy);

                }
                else
                {
                    status.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Hides every status slot so no earlier icon shows before the first half-second refresh.
    /// </summary>
    void InitArmyInfo(Transform armyInfo)
    {
        for (FightUnitType type = FightUnitType.General; type <= FightUnitType.Infantry; type += 1)
        {
            Transform info = armyInfo.GetChild((int)type - 1);

            //状态
            for (int i = 0; i < 2; i++)
            {
                Transform status = info.Find("Status" + (i + 1));
                status.gameObject.SetActive(false);
            }
        }
    }
    //刷新主将状态
    private void RefreshGeneralInfo(Transform genenalInfo, bool isLeft, bool init)
    {
        // Left always means the player's army. Force, intelligence and loyalty are rewritten on
        // every call; portrait, name, level and skill only when init is true, which Show passes
        // while LateUpdate passes false.
        FightArmy army = isLeft ? FightLogic.Current.PlayerArmy : FightLogic.Current.AIArmy;

        genenalInfo.Find("Force").GetComponent<Text>().text = "武 " + army.General.Force;
        genenalInfo.Find("Intelligence").GetComponent<Text>().text = "智 " + army.General.Intelligence;
        genenalInfo.Find("Loyal").GetComponent<Text>().text = "忠 " + army.General.Loyal;

        if (init)
        {
            General g = army.BattleArmy.General.Data;
            genenalInfo.Find("General").GetComponent<Image>().sprite = ResourceHelper.GetGeneralImage(g);
            genenalInfo.Find("Name").GetComponent<Text>().text = g.Name;
            genenalInfo.Find("Level").GetComponent<Text>().text = "Lv " + army.General.Level;


            // Only the first available fight skill is shown, coloured yellow when it is a super
            // skill; with no skills the Skill label is hidden.
            var skills = SkillLogic.GetAvailableSkillsByType(g, SkillType.Fight);
            genenalInfo.Find("Skill").gameObject.SetActive(skills.Length > 0);
            if (skills.Length > 0)
            {
                genenalInfo.Find("Skill/Text").GetComponent<Text>().text = skills[0].Name;
                genenalInfo.Find("Skill/Text").GetComponent<Text>().color = skills[0].IsSuper ? Color.yellow : Color.white;
            }

            // The Bomb button is shown only for the player's side and only when the general's
            // intelligence reaches GameParams.FIGHT_BOMB_INTERLLIGENCE; LateUpdate still sets its
            // interactable state either way.
            if (isLeft)
            {
                //爆炎标签
                _strategy.Find("Skill" + (int)FightStrategy.Bomb).gameObject.SetActive(army.General.Intelligence >= GameParams.FIGHT_BOMB_INTERLLIGENCE);
            }
        }
    }

    /// <summary>
    /// 显示Command界面
    /// </summary>
    public void Show()
    {
        // Reverses the hiding done in Awake, then fills the static general details and clears the
        // status slots of both sides.
        foreach (Transform t in transform)
        {
            t.gameObject.SetActive(true);
        }

        RefreshGeneralInfo(_generalLeft, true, true);
        RefreshGeneralInfo(_generalRight, false, true);
        InitArmyInfo(transform.Find("ArmyInfoLeft"));
        InitArmyInfo(transform.Find("ArmyInfoRight"));
    }

    /// <summary>
    /// 发送`指令`消息
    /// </summary>
    /// <param name="commandStr">兵种:指令</param>
    public void SendCommand(string commandStr)
    {
        // commandStr holds two integers, unit type then command, such as "2:3" for type value 2
        // with command value 3; a non-number makes int.Parse throw, and a missing colon makes
        // split[1] throw.
        string[] split = commandStr.Split(':');
        FightUnitType unitType = (FightUnitType)int.Parse(split[0]);
        FightCommand command = (FightCommand)int.Parse(split[1]);

        // The fight is paused first; the new command is then set on every player unit of that type
        // and stored so LateUpdate moves the Border highlight to it.
        FightScene.FightCtrl.Pause();

        var units = FightLogic.Current.PlayerArmy.Units.Where(u => u.Type == unitType);
        foreach (var unit in units)
        {
            unit.Command = command;
        }

        _currentCommands[unitType] = command;
    }


    /// <summary>
    /// 显示战术界面
    /// </summary>
    public void ShowStrategy()
    {
        // Pause only acts while the status is Fight, so opening the panel in another status leaves
        // that status as it is.
        FightScene.FightCtrl.Pause();

        _strategy.gameObject.SetActive(true);
        // Setting the final position first and then tweening from 200 units to the left makes the
        // panel slide in to StrategyShowPosition over 0.3 seconds.
        _strategy.localPosition = StrategyShowPosition;
        iTweenHelper.LocalMoveFrom(_strategy.gameObject, StrategyShowPosition + Vector2.left * 200, 0.3f);
    }

    /// <summary>
    /// 发送`战术`消息
    /// </summary>
    /// <param name="strategy">战术</param>
    public void SendStrategy(string strategy)
    {
        // The panel is hidden before the strategy is applied; Resume from the Pause status hides
        // the pause screen and lets the next unit act.
        HideStrategy();

        var stg = (FightStrategy)int.Parse(strategy);
        FightArmyLogic.UseStrategy(FightLogic.Current.PlayerArmy, stg);

        FightScene.FightCtrl.Resume();
    }

    /// <summary>
    /// 隐藏战术界面
    /// </summary>
    public void HideStrategy()
    {
        _strategy.gameObject.SetActive(false);
    }

    /// <summary>
    /// 会话
    /// </summary>
    /// <param name="side">阵营</param>
    /// <param name="message">会话内容</param>
    /// <param name="delay">会话时刻</param>
    public void Talk(FightSide side, string message, float delay = 0)
    {
        // The bubble is shown through ObneLix.Invoke with the given delay, so the side and message
        // are captured now and used when it runs.
        ObneLix.Invoke(this, () =>
        {
            _talk(side, message);
        }, delay);
    }

    private void _talk(FightSide side, string message)
    {
        // The left panel belongs to the player, so the player's side talks there and the other
        // side talks on the right.
        var generalInfo = FightLogic.Current.PlayerSide == side ? _generalLeft : _generalRight;
        var talk = generalInfo.Find("Talk");

        talk.gameObject.SetActive(true);
        // Scale is reset to one before tweening from zero, so the bubble grows to full size even
        // if an earlier tween left it smaller.
        talk.localScale = Vector3.one;
        iTweenHelper.ScaleFrom(talk.gameObject, Vector3.zero, 0.2f);
        talk.GetComponentInChildren<MessageController>().ShowMessage(message);
    }

    #region 主将们
    private void ShowGeneral(General general)
    {
        // Pauses the fight before opening the general panel with just this one general.
        FightScene.FightCtrl.Pause();
        UIHelper.ShowGeneralPanel(new General[] { general }, null);
    }
    #endregion

    #region 指令
    /// <summary>
    /// Last command sent per unit type, read by LateUpdate to draw the Border; _refreshTimer sums
    /// frame time for the half-second refresh.
    /// </summary>
    private Dictionary<FightUnitType, FightCommand> _currentCommands;
    private float _refreshTimer;
    #endregion
}
