/*
 * Runs one fight scene from setup to exit. Awake checks the session, sets up the FightScene
 * references and starts the music, and Start either applies the castle formation or shows the
 * formation picker. Choosing a formation spawns a unit object for each attacker and defender unit
 * and puts the fight in Prepare; the Resume button then moves the status on. While the status is
 * Fight, Update advances time, checks for the end, polls the AI command and watches for a duel or
 * a dead acting unit. A duel deactivates this object and opens the Duel scene, and SceneCallback
 * brings the result back into the fight.
 */
using Game;
using Game.AI;
using Game.Data;
using Game.Logic;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fight界面的控制器
/// </summary>
public class FightController : MonoBehaviour
{
    /// <summary>
    /// Last AI command announced, starting at None so the first poll announces any other command;
    /// _aiTimer paces the polling.
    /// </summary>
    private FightCommand _aiCurrentCommand;
    private float _aiTimer;

    /// <summary>
    /// Maps each spawned unit to its controller so Update can tell when the acting unit's object is
    /// dead.
    /// </summary>
    private Dictionary<FightUnit, FightUnitController> _fightUnitList;

    void Awake()
    {
        // Without a session, control goes back to Title, and this script does nothing more.
        if (SecurityHelper.Session == null)
        {
            AlleriaScene.ToScene("Title");
            enabled = false;
            return;
        }

        // FightScene.Init fills the static references that Start and every handler below read.
        FightScene.Init();

        _fightUnitList = new Dictionary<FightUnit, FightUnitController>();

        //BGM
        AudioSource audio = GetComponent<AudioSource>();
        audio.clip = ResourceHelper.GetMusicByScenario(GameData.CurrentPlay.ScenarioId, "Fight");
        audio.Play();

        InitSpeedSelect();
    }

    void Start()
    {
        FightScene.HideFightInfo();

        //战场背景
        Transform field = FightScene.FightField.Find("Background");
        field.GetComponent<Image>().sprite = ResourceHelper.GetFightFieldImage(FightLogic.Current.Field);

        FightScene.FightField.GetComponent<Button>().onClick.AddListener(Pause);

        FightScene.FightInfo.Find("Resume").GetComponent<Button>().onClick.AddListener(Resume);
        FightScene.FightInfo.Find("Resign").GetComponent<Button>().onClick.AddListener(Resign);

        // When the player defends, the background is mirrored horizontally.
        if (FightLogic.Current.PlayerSide == FightSide.Defender)
        {
            Vector3 scale = field.localScale;
            scale.x *= -1;
            field.localScale = scale;
        }

        _aiCurrentCommand = FightCommand.None;

        //特殊场合阵形选择
        if (FightLogic.Current.PlayerSide == FightSide.Defender && FightLogic.Current.InCastle)
        {
            SelectFormat((int)FightFormat.Castle);
        }
        else
        {
            FightScene.FightFormat.localPosition = Vector2.zero;
            FightScene.FightFormat.gameObject.SetActive(true);
        }
    }

    void Update()
    {
        // Nothing advances unless the status is Fight, so Pause, Prepare, Duel and End all stop
        // time, AI polling and duel checks.
        if (FightLogic.Current.Status == FightStatus.Fight)
        {
            //更新战斗时间
            FightLogic.Current.Time += Time.deltaTime;

            //检查战斗是否结束
            string summary;
            // The end check runs first, so a finished fight returns before any AI command or duel
            // check in the same frame.
            if (FightLogic.TestEndFight(out summary))
            {
                FightScene.ShowFightInfo(summary, "结束战斗");
                return;
            }

            //检查指挥变更
            _aiTimer += Time.deltaTime;
            // The AI command is polled about ten times a second, and a talk line is shown only
            // when it differs from the last one.
            if (_aiTimer > 0.1f)
            {
                var newCommand = AIMethod.FIght_AICommand();

                if (_aiCurrentCommand != newCommand)
                {
                    ShowAICommandChange(newCommand);
                    _aiCurrentCommand = newCommand;
                }

                _aiTimer = 0;
            }

            //检查单挑
            bool isDuelDefence = FightArmyLogic.HasStrategy(FightLogic.Current.Defender, FightStrategy.Challenge);
            bool isDuelAttack = FightArmyLogic.HasStrategy(FightLogic.Current.Attacker, FightStrategy.Challenge);
            // A Challenge strategy on either side switches to Duel status and shows the info
            // screen; its button calls Resume, which starts the duel.
            if (isDuelDefence || isDuelAttack)
            {
                FightLogic.Current.Status = FightStatus.Duel;
                ObneLix.PlaySound(gameObject, "Sound/Enter", 1);
                FightScene.ShowFightInfo("武将单挑", "开始单挑");
                return;
            }

            //检查士兵死亡
            foreach (var p in _fightUnitList)
            {
                var unit = p.Key;
                var unitCtrl = p.Value;

                if (unit.InAction && unitCtrl.IsDead)
                {
                    unit.InAction = false;
                    FightLogic.ActionNextUnit();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// 选择阵形
    /// </summary>
    /// <param name="format"></param>
    public void SelectFormat(int format)
    {
        // The AI picks its formation after the player's is set, with the current fight passed in.
        FightScene.FightFormat.gameObject.SetActive(false);

        FightLogic.Current.PlayerArmy.Format = (FightFormat)format;
        FightLogic.Current.AIArmy.Format = AIMethod.Fight_AI_SelectFormat(FightLogic.Current);

        FightScene.CommandCtrl.Show();
        StartFight();
    }

    /// <summary>
    /// 暂停战斗
    /// </summary>
    public void Pause()
    {
        if (FightLogic.Current.Status == FightStatus.Fight)
        {
            FightLogic.Current.Status = FightStatus.Pause;
            FightScene.ShowFightInfo("战斗暂停", "继续战斗", false);
        }
    }

    /// <summary>
    /// 继续战斗
    /// </summary>
    public void Resume()
    {
        // Resume is the info screen button's handler and acts on the status: End closes the fight,
        // Duel opens the duel, Pause returns to Fight and lets the next unit act, and Prepare
        // returns to Fight and starts the turn. In Fight status it does nothing.
        if (FightLogic.Current.Status == FightStatus.End)
        {
            _endFight();
        }
        else if (FightLogic.Current.Status == FightStatus.Duel)
        {
            StartDuel();
        }
        else if (FightLogic.Current.Status == FightStatus.Pause)
        {
            FightScene.HideFightInfo();
            FightScene.CommandCtrl.HideStrategy();
            FightLogic.Current.Status = FightStatus.Fight;
            FightLogic.ActionNextUnit();
        }
        else if (FightLogic.Current.Status == FightStatus.Prepare)
        {
            FightScene.HideFightInfo();
            FightLogic.Current.Status = FightStatus.Fight;
            FightLogic.StartTurn();
        }
    }
    #region on Resign
    private void Resign()
    {
        // On confirmation the player's leader is marked captured and Resume continues from the
        // current status.
        UIHelper.ShowConfirmBox("是否投降敌军,成为敌军的俘虏?", () =>
        {
            FightLogic.Current.PlayerArmy.Leader.Status = FightUnitStatus.Capture;
            Resume();
        });
    }
    #endregion

    /// <summary>
    /// 战斗开始前处理
    /// </summary>
    private void StartFight()
    {
        // Each side generates its units before they are spawned; Dictionary.Add throws if the same
        // unit appears twice.
        FightLogic.Current.Attacker.GenerateUnits();
        foreach (var unit in FightLogic.Current.Attacker.Units)
        {
            var createdUnit = ObneLix.Instantiate<GameObject>("Fight/FightUnit", FightScene.FightField);
            var unitCtrl = createdUnit.GetComponent<FightUnitController>();
            unitCtrl.Show(unit);
            _fightUnitList.Add(unit, unitCtrl);
        }

        FightLogic.Current.Defender.GenerateUnits();
        foreach (var unit in FightLogic.Current.Defender.Units)
        {
            var createdUnit = ObneLix.Instantiate<GameObject>("Fight/FightUnit", FightScene.FightField);
            var unitCtrl = createdUnit.GetComponent<FightUnitController>();
            unitCtrl.Show(unit);
            _fightUnitList.Add(unit, unitCtrl);
        }

        AIMethod.FIght_AIPrepare();

        FightScene.Talk(FightSide.Attacker, "各位将士,准备战斗!");

        // Prepare makes the next Resume call StartTurn.
        FightLogic.Current.Status = FightStatus.Prepare;
        FightScene.ShowFightInfo("准备战斗", "开始战斗");
    }

    /// <summary>
    /// 战斗结束
    /// </summary>
    private void _endFight()
    {
        // The fight is finalised before the Fight scene is unloaded.
        FightLogic.FinalizeFight();

        AlleriaScene.Unload("Fight");
    }

    /// <summary>
    /// 单挑开始
    /// </summary>
    private void StartDuel()
    {
        var playerArmy = FightLogic.Current.PlayerArmy;
        var aiArmy = FightLogic.Current.AIArmy;

        var playerGeneral = playerArmy.BattleArmy.General;
        var aiGeneral = aiArmy.BattleArmy.General;

        Duel.CreateDuel(playerGeneral, aiGeneral);

        // Audio is muted and this object deactivated while the Duel scene runs, and this object is
        // passed to AlleriaScene.AddScene.
        FightScene.BaseCtrl.ToggleAudio(false);

        gameObject.SetActive(false);
        AlleriaScene.AddScene("Duel", gameObject);
    }

    /// <summary>
    /// 显示AI指令变更的对白
    /// </summary>
    /// <param name="newAICommand">AI的新指令</param>
    private void ShowAICommandChange(FightCommand newAICommand)
    {
        FightSide aiSide = FightLogic.Current.AiSide;
        // Default line for any command other than Defence, Flee or Forward, such as Wait.
        string comment = "全军扎住阵脚，静观其变！";
        switch (newAICommand)
        {
            case FightCommand.Defence:
                comment = "主将陷入包围，全军回援！";
                break;
            case FightCommand.Flee:
                comment = "今日恐非你对手，走为上！";
                break;
            case FightCommand.Forward:
                comment = "进攻时机已到，全军出击！";
                break;
        }
        FightScene.Talk(aiSide, comment);
    }

    /// <summary>
    /// Scene 切换回调
    /// </summary>
    /// <param name="sceneName">场景名称</param>
    public void SceneCallback(string sceneName)
    {
        // Applies the duel result and restores audio, then either shows the end screen or sets
        // Pause so that Resume takes its Pause branch and the fight goes on.
        FightLogic.EndDuel(Duel.Current);

        FightScene.BaseCtrl.ToggleAudio(true);

        string summary;
        if (FightLogic.TestEndFight(out summary))
        {
            FightScene.ShowFightInfo(summary, "结束战斗");
        }
        else
        {
            FightLogic.Current.Status = FightStatus.Pause;
            FightScene.ShowFightInfo("单挑结束", "继续战斗");
        }

        Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    /// <summary>
    /// 显示设定界面
    /// </summary>
    private void ShowSetting()
    {
        UIHelper.ShowSetting("Fight", true);
    }

    private void InitSpeedSelect()
    {
        Transform speedSelect = transform.Find("Speed");
        for (int i = 0; i < speedSelect.childCount; i++)
        {
            var toggle = speedSelect.GetChild(i).GetComponent<Toggle>();
            // Each toggle's lambda needs its own copy of the index: child i selects speed i, so
            // the third toggle sets FightSpeed 2, and only a toggle turning on writes the value.
            int currentSpeed = i;
            toggle.isOn = GameInstance.FightSpeed == currentSpeed;
            toggle.onValueChanged.AddListener(on =>
            {
                if (on)
                {
                    GameInstance.FightSpeed = currentSpeed;
                }
            });
        }


    }
}
