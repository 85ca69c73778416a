/*
 * Keeps references to the battle scene's UI objects and routes battle flow calls to them.
 * InitInstance must run before any other member, because every method reads the transforms and
 * controllers it caches. StartFight hides the battle root and opens a separate fight scene.
 * EndFight reports the result, ends the battle when a corps leader falls, and otherwise goes on
 * through AfterFight and the task hooks. The task helpers (StartTask, ProcessTaskEachTurn,
 * ProcessTaskAfterFight, EndTask, SearchForTask) call their callback on every path, so the turn
 * sequence can continue. Strategy effects keep their caster, damages and callback in static fields
 * until the effect's finish callback runs, and a second call before that overwrites them.
 */
using System;
using System.Linq;
using UnityEngine;
using Game;
using Game.Data;
using Game.Core;
using Game.Logic;

internal static class BattleInstance
{
    /// <summary>
    /// Root of the battle UI, found by scene path in InitInstance. Every panel below is looked up
    /// as a child of it.
    /// </summary>
    private static Transform _battle;
    private static Transform _battleAnnounce;
    private static Transform _battleCommand;
    private static Transform _battleEvent;
    private static Transform _battleMessage;
    private static Transform _battleStrategy;
    private static Transform _equipmentSelect;
    private static Transform _battleResult;
    private static Transform _generalSelect;


    /// <summary>
    /// Panel controllers are fetched once in InitInstance and reused by every later call. Until
    /// InitInstance has run, they are null.
    /// </summary>
    private static BattleCommandController _battleCommandController;
    private static BattleMessageController _battleMessageController;
    private static BattleEventController _battleEventController;
    private static BattleFleeCitySelectController _fleeCitySelectController;
    private static EquipmentSelectController _equipmentSelectController;
    private static BattleResultController _battleResultController;
    private static GeneralSelectController _generalSelectController;
    private static GameBaseController _baseController;
    private static SkillSelect _skillSelectCtrl;
    /// <summary>
    /// Public so other code can reach it. In this class it is the parent for strategy effect
    /// objects spawned in ShowStrategyEffect and ShowStrategyDelayEffect.
    /// </summary>
    public static Transform BattleField;
    /// <summary>
    /// Set to true in InitInstance. Nothing in this class reads it.
    /// </summary>
    public static bool CanSelectArmy { get; set; }
    public static BattleController BattleController;
    public static BattleFieldController BattleFieldController;
    // cache variable for strategy damages
    private static BattleStrategyDamage[] _stragtegyDamages;
    /// <summary>
    /// Result of the success roll in ShowStrategyEffect. _finalizeStrategyEffect reads it later to
    /// pick the success or failure message.
    /// </summary>
    private static bool _stragtegySuccess;
    /// <summary>
    /// The strategy, caster and continuation of the effect now playing. They are held here because
    /// the finish callback passed to EffectController takes no arguments.
    /// </summary>
    private static BattleStrategy _currentStrategy;
    private static BattleArmy _currentStrategyArmy;
    private static Action _currentStrategyCallback;
    /// <summary>
    /// Same hand-off for delayed strategies: ShowStrategyDelayEffect stores the damage and
    /// callback, and _finalizeDelayStrategy reads them. _currentStrategyArmy is shared with the
    /// immediate strategy flow.
    /// </summary>
    private static BattleDelayStrategy _delayStrategyDamage;
    private static Action _delayStategyCallback;

    public static void InitInstance()
    {
        // GameObject.Find only finds active objects, so BattleRoot/Battle must be active when this
        // runs; otherwise .transform throws. The Transform.Find calls below are relative paths
        // under it and also find inactive children.
        _battle = GameObject.Find("BattleRoot/Battle").transform;
        BattleField = _battle.Find("Map/Viewport/BattleField");

        _battleAnnounce = _battle.Find("BattleAnnounce");
        _battleCommand = _battle.Find("BattleCommand");
        _battleEvent = _battle.Find("BattleEventResult");
        _battleMessage = _battle.Find("BattleMessage");
        _battleStrategy = _battle.Find("BattleStrategy");
        _equipmentSelect = _battle.Find("EquipmentSelect");
        _battleResult = _battle.Find("BattleResult");
        _generalSelect = _battle.Find("GeneralSelect");

        BattleController = _battle.GetComponent<BattleController>();
        BattleFieldController = BattleField.GetComponent<BattleFieldController>();

        _battleCommandController = _battleCommand.GetComponent<BattleCommandController>();
        _battleEventController = _battleEvent.GetComponent<BattleEventController>();
        _battleMessageController = _battleMessage.GetComponent<BattleMessageController>();
        // The flee-city and skill-select panels are looked up inline, with no cached transform,
        // since only their controllers are used later.
        _fleeCitySelectController = _battle.Find("BattleFleeCitySelect").GetComponent<BattleFleeCitySelectController>();
        _equipmentSelectController = _equipmentSelect.GetComponent<EquipmentSelectController>();
        _battleResultController = _battleResult.GetComponent<BattleResultController>();
        _generalSelectController = _generalSelect.GetComponent<GeneralSelectController>();

        _baseController = _battle.GetComponent<GameBaseController>();
        _skillSelectCtrl = _battle.Find("SkillSelect").GetComponent<SkillSelect>();

        // Army selection starts out enabled for each new battle instance.
        CanSelectArmy = true;
    }


    public static void ShowAnnounce()
    {
        _battleAnnounce.gameObject.SetActive(true);
    }


    /// <summary>
    /// Passing false mutes the battle music for a fight, and EndFight passes true to bring it back.
    /// </summary>
    public static void PlayMusic(bool play) { _baseController.ToggleAudio(play); }

    public static void StartFight(BattleArmy attacker, BattleArmy defender)
    {
        // Order matters here: music stops and the battle root is hidden before the fight scene is
        // added. FightLogic.Current is assigned before AlleriaScene.AddScene gets the battle root
        // object.
        PlayMusic(false);

        _battle.gameObject.SetActive(false);

        FightLogic.Current = new Fight(attacker, defender);
        AlleriaScene.AddScene("Fight", _battle.gameObject);
    }

    /// <summary>
    /// Reports a finished fight. If either leader fell, it ends the battle and returns early,
    /// before action points are spent. Otherwise it shows the casualty message and continues in
    /// AfterFight.
    /// </summary>
    public static void EndFight(Fight fight)
    {
        if (fight.InCastle)
        {
            // The castle-fight counter goes up before any result is checked, so it counts every
            // castle fight, whatever its outcome.
            BattleLogic.Current.CastleFight++;
        }
        PlayMusic(true);

        // The attacker can be on either side. Player and AI are taken from the fight's own side
        // mapping.
        var attack = fight.Attacker.BattleArmy;
        var player = fight.PlayerArmy.BattleArmy;
        var ai = fight.AIArmy.BattleArmy;
        //显示战果
        if (player.IsLeader)
        {
            // The player's leader is down (captured, dead or fled). All commands are hidden and
            // the battle ends. The status text defaults to the dead label and is replaced for
            // captured or fled, so a fled leader gets the third label.
            if (player.Status == BattleArmyStatus.Captured || player.Status == BattleArmyStatus.Dead || player.Status == BattleArmyStatus.Flee)
            {
                _battleCommandController.HideAllCommands();
                var status = "阵亡了";
                if (player.Status == BattleArmyStatus.Captured) status = "被俘虏";
                if (player.Status == BattleArmyStatus.Flee) status = "死里逃生";
                _battleMessageController.ShowGeneralMessage(player,
                        String.Format("我方主将{0}{1},战役结束!", UIHelper.Danger(player.General.Data.Name), UIHelper.Warning(status)));
                // A captured or dead king (not a fled one) needs a successor. The candidates are
                // the kingdom's generals, minus every general in this corps who is captured or
                // dead. The corps flee then happens in alterKingAfterKingFailForPlayer once a
                // choice is made, which is why this branch returns without fleeing.
                if (player.General.Data.IsKing)
                {
                    if (player.Status == BattleArmyStatus.Captured || player.Status == BattleArmyStatus.Dead)
                    {
                        _battleMessageController.ShowGeneralMessage(player, "君主已经" + status + ",请选择继任者继续我的梦想!");
                        var exceptGenerals = player.Corps.AllArmies.Where(a => a.Status == BattleArmyStatus.Captured || a.Status == BattleArmyStatus.Dead).Select(a => a.General.Data);
                        var generals = player.General.Data.GetKingdom().GetGenerals().Except(exceptGenerals).ToArray();
                        _generalSelectController.ShowForSelect(generals, alterKingAfterKingFailForPlayer, GeneralSelectMode.Single, 10, 1);
                        return;
                    }
                }
                // A non-king leader, or a king who fled, ends the battle at once by fleeing the
                // whole player corps.
                player.Corps.Flee(null);
                return;
            }
        }
        if (ai.IsLeader)
        {
            // Same handling for the AI leader, but with no succession step: the AI corps simply
            // flees.
            if (ai.Status == BattleArmyStatus.Captured || ai.Status == BattleArmyStatus.Dead || ai.Status == BattleArmyStatus.Flee)
            {
                _battleCommandController.HideAllCommands();
                var status = "阵亡了";
                if (ai.Status == BattleArmyStatus.Captured) status = "被俘虏";
                if (ai.Status == BattleArmyStatus.Flee) status = "死里逃生";
                _battleMessageController.ShowGeneralMessage(ai,
                        String.Format("敌方主将{0}{1},战役结束!", UIHelper.Success(ai.General.Data.Name), UIHelper.Warning(status)));
                ai.Corps.Flee(null);

                return;
            }
        }

        // Only reached when neither leader fell, so ending the battle costs the attacker no action
        // points.
        attack.SpendActionPoint(GameParams.BATTLE_ATTACK_COST);

        // The AI army's status is checked before the player's. If both armies fell, only the AI
        // message appears and AfterFight gets false. Player losses pass true so the view returns
        // to the player's leader, and they use a longer 1.5 s message delay.
        if (ai.Status == BattleArmyStatus.Captured)
        {
            _battleMessageController.ShowGeneralMessage(player, String.Format("生擒对方武将{0}", UIHelper.Success(ai.General.Data.Name)), () => AfterFight(fight, false), 1f);
        }
        else if (ai.Status == BattleArmyStatus.Dead)
        {
            _battleMessageController.ShowGeneralMessage(player, String.Format("对方武将{0}已经阵亡!", UIHelper.Success(ai.General.Data.Name)), () => AfterFight(fight, false), 1f);
        }
        else if (ai.Status == BattleArmyStatus.Flee)
        {
            _battleMessageController.ShowGeneralMessage(player, String.Format("对方武将{0}死里逃生!", UIHelper.Danger(ai.General.Data.Name)), () => AfterFight(fight, false), 1f);
        }
        else if (player.Status == BattleArmyStatus.Captured)
        {
            _battleMessageController.ShowGeneralMessage(player, String.Format("我方武将{0}被对方生擒", UIHelper.Danger(player.General.Data.Name)), () => AfterFight(fight, true), 1.5f);
        }
        else if (player.Status == BattleArmyStatus.Dead)
        {
            _battleMessageController.ShowGeneralMessage(player, String.Format("我方武将{0}已经阵亡!", UIHelper.Danger(player.General.Data.Name)), () => AfterFight(fight, true), 1.5f);
        }
        else if (player.Status == BattleArmyStatus.Flee)
        {
            _battleMessageController.ShowGeneralMessage(player, String.Format("我方武将{0}死里逃生!", UIHelper.Danger(player.General.Data.Name)), () => AfterFight(fight, true), 1.5f);
        }
        else
        {
            // No one was captured, killed or fled, so the flow goes on without a message.
            AfterFight(fight, false);
        }
    }

    /// <summary>
    /// Runs the after-fight task hook first. Then, if it is the AI side's turn, it hands control to
    /// the next AI army. Otherwise it optionally recenters on the player's leader.
    /// </summary>
    private static void AfterFight(Fight fight, bool toMyLeader)
    {
        ProcessTaskAfterFight(fight, delegate
        {
            if (BattleLogic.GetCurrentSide() == BattleLogic.Current.AISide)
            {
                BattleController.ToNextAIArmy();
                return;
            }
            if (toMyLeader)
            {
                MoveToMyLeader();
            }
        });
    }

    public static void ShowEventResult(BattleEvent eve, string message, Action callback)
    {
        _battleEventController.Show(eve, message, callback);
    }

    public static void CenterBattleField(Point position, bool forceCenter = true, Action callback = null)
    {
        BattleFieldController.CenterView(position, forceCenter, callback);
    }


    /// <summary>
    /// Ignored while an army is moving or when the army is not Active. In that case neither the UI
    /// nor BattleLogic's selection changes. In stages other than Deployment, AttackTurn and
    /// DefenceTurn, a player army gets no command panel but is still recorded as selected.
    /// </summary>
    public static void SelectBattleArmy(BattleArmy battleArmy)
    {
        if (BattleFieldController.IsArmyMoving || battleArmy.Status != BattleArmyStatus.Active) return;

        if (battleArmy.Corps.Side == BattleLogic.Current.PlayerSide)
        {
            switch (BattleLogic.Current.Stage)
            {
                case BattleStage.Deployment:
                    _battleCommandController.ShowForDeployment(battleArmy);
                    break;
                case BattleStage.AttackTurn:
                case BattleStage.DefenceTurn:
                    // Tile buttons and commands left over from the previous selection are cleared
                    // before the new army's commands are built.
                    BattleFieldController.ClearSelectTileButtons();
                    _battleCommandController.HideAllCommands();

                    var debuff = battleArmy.GetDelayStrategy(BattleDelayStrategyType.Debuff);
                    // This flag is true when a debuff stops the army. It is passed on so the
                    // command panel can restrict the turn, and the "cannot act" message is shown.
                    var isStopped = debuff != null && debuff.Stop;
                    if (isStopped) ShowArmyMessage(battleArmy, string.Format("{0}无法行动", UIHelper.Danger(battleArmy.General.Data.Name)));
                    _battleCommandController.ShowForGeneral(battleArmy, isStopped);
                    break;
            }
        }
        else
        {
            // Selecting an enemy army only announces that it is acting and hides the player's
            // commands.
            _battleMessageController.ShowGeneralMessage(battleArmy, string.Format("{0}行动中", UIHelper.Warning(battleArmy.General.Data.Name)));
            _battleCommandController.HideAllCommands();
        }

        // Runs after the UI update for every army that passed the guard above.
        BattleLogic.SelectBattleArmy(battleArmy);
    }

    public static void MoveToMyLeader() { ShowArmy(BattleLogic.Current.PlayerCorps.Leader, true); }

    public static void MoveToAILeader() { ShowArmy(BattleLogic.Current.AICorps.Leader, true); }
    public static void MoveToCurrentArmy()
    {
        var currentArmy = BattleLogic.GetSelectedBattleArmy();
        ShowArmy(currentArmy, true);
    }
    public static void ShowCurrentArmy()
    {
        var currentArmy = BattleLogic.GetSelectedBattleArmy();
        ShowArmy(currentArmy, false);
    }
    /// <summary>
    /// Selects, then centers. If the selection is ignored (army moving or inactive), the camera
    /// still centers on the army.
    /// </summary>
    public static void ShowArmy(BattleArmy army, bool forceCenter, Action callback = null)
    {
        SelectBattleArmy(army);
        BattleFieldController.CenterView(army.Location, forceCenter, callback);
    }

    /// <summary>
    /// Checks action points, then lays out target selection for the current strategy. Tile buttons
    /// cover the cast range minus the tiles of usable enemies, and those enemies are marked
    /// instead. The tile buttons are placed even when no target exists.
    /// </summary>
    public static void ShowStrategyRangeSelection()
    {
        var currentArmy = BattleLogic.GetSelectedBattleArmy();
        var strategy = BattleStrategyLogic.CurrentStrategy;

        //check action point first
        var cost = CoreMethod.Battle_GetStrategyCost(currentArmy, strategy);
        // Example: cost 6 with 4 action points left shows the warning and places no tile buttons.
        if (currentArmy.ActionPoint < cost)
        {
            ShowOnlyMessage(UIHelper.Warning("行动力不足以释放该计策!"));
            return;
        }

        //check whether there is any available enemy army nearby whom the strategy can be applied to 
        var enemies = BattleFieldLogic.GetDistanceEnemyAmies(currentArmy, CoreMethod.Battle_GetStrategyCastRange(currentArmy))
             .Where(e => BattleStrategyLogic.CheckStrategyUsable(currentArmy, e, strategy));

        // enemies is a deferred LINQ query, so the Except below, Count() and the foreach each run
        // the range lookup and CheckStrategyUsable again.
        var availablePoints = enemies.Select(e => e.Location);
        var points = BattleFieldLogic.GetRangePoints(currentArmy.Location, CoreMethod.Battle_GetStrategyCastRange(currentArmy));
        BattleFieldController.PlaceSelectTileButtons(points.Except(availablePoints).ToArray());

        if (enemies.Count() == 0)
        {
            ShowOnlyMessage(UIHelper.Warning("不存在可以使用该计策的目标!"));
        }
        else
        {
            // Marked flags are set here. This class never clears them.
            foreach (var enemy in enemies) enemy.Marked = true;
            ShowOnlyMessage(string.Format("请选择释放{0}的目标?", UIHelper.Warning(strategy.GetDescription())));
        }
    }

    /// <summary>
    /// Returns the field controller's result for the selected army unchanged.
    /// </summary>
    public static bool ShowPath()
    {
        var currentArmy = BattleLogic.GetSelectedBattleArmy();
        return BattleFieldController.ShowPathForCurrentArmy(currentArmy);
    }

    public static void StartMove(PathSpot startSpot = null, Action callback = null)
    {
        BattleFieldController.StartMoveArmy(startSpot, callback);
    }

    /// <summary>
    /// When hideCommand is true, commands are hidden before the message appears, so the player
    /// cannot issue orders while it plays.
    /// </summary>
    public static void ShowArmyMessage(BattleArmy army, string message = "", Action callback = null, float delay = 0f, bool hideCommand = false)
    {
        if (hideCommand) _battleCommandController.HideAllCommands();
        _battleMessageController.ShowGeneralMessage(army, message, callback, delay);
    }

    public static void ShowOnlyMessage(string message = "", Action callback = null, float delay = 0f)
    {
        _battleMessageController.ShowOnlyMessage(message, callback, delay);
    }

    public static void ShowFleeCitySelect(BattleArmy army, Action<City> callback)
    {
        _fleeCitySelectController.Show(army, callback);
    }

    public static void HideFleeCitySelect()
    {
        _fleeCitySelectController.Hide();
    }

    public static void ToggleBattleStrategy(bool show)
    {
        if (show) _battleStrategy.GetComponent<BattleStrategyController>().Show();
        else _battleStrategy.GetComponent<BattleStrategyController>().Hide();
    }

    /// <summary>
    /// The selection callback is assigned before Show, so it is in place when the panel opens. The
    /// list is the battle shop's equipment of all types for the battle's target city.
    /// </summary>
    public static void ShowEquipmentSelect(General general, Action<short> selectEquipment)
    {
        _equipmentSelectController.SelectEquipment = selectEquipment;
        _equipmentSelectController.Show(EquipmentGainMethod.BattleShop, EquipmentType.All, BattleLogic.Current.TargetCity, general);
    }

    public static void HideEquipmentSelect()
    {
        _equipmentSelectController.Hide();
    }


    public static void ShowSkillSelect(BattleArmy army, SkillSelect.SkillLevel level, int cost, System.Action<Skill> selectSkill)
    {
        // With useCost true, this deducts the cost only if the corps gold covers it. It then
        // returns whether the remaining gold still covers another purchase. Example: gold 1500 and
        // cost 1000 gives gold 500 and returns false. With useCost false, 1500 returns true and
        // nothing changes.
        Func<bool, bool> useMoney = (bool useCost) =>
        {
            if (useCost && army.Corps.Gold >= cost) army.Corps.Gold -= cost;
            return army.Corps.Gold >= cost;
        };
        _skillSelectCtrl.Show(level, cost, useMoney, selectSkill);
    }

    /// <summary>
    /// The confirm panel always acts on the army currently selected in BattleLogic. targetArmy may
    /// be null.
    /// </summary>
    public static void ShowCommandConfirm(BattleArmy targetArmy = null)
    {
        var army = BattleLogic.GetSelectedBattleArmy();
        _battleCommandController.ShowConfirm(army, targetArmy);
    }

    public static void ShowCommandBack(string message)
    {
        _battleCommandController.ShowBackOnly(message);
    }

    public static void HideAllCommands()
    {
        _battleCommandController.HideAllCommands();
    }

    public static void ShowResult()
    {
        _battleResultController.Show();
    }

    public static void ShowGeneralSelect(Game.Data.General[] generals, Action<Game.Data.General[]> selectGenerals)
    {
        _generalSelectController.ShowForSelect(generals, selectGenerals, GeneralSelectMode.Single, 10, 1);
    }

    /// <summary>
    /// Callback for the successor selection in EndFight. The player's kingdom is SourceKingdom when
    /// the player attacks and TargetKingdom otherwise, and only the first chosen general becomes
    /// king. The corps flees even if nothing was chosen, so the battle ends either way.
    /// </summary>
    private static void alterKingAfterKingFailForPlayer(Game.Data.General[] king)
    {
        if (king.Count() > 0)
        {
            var kingdom = BattleLogic.Current.PlayerSide == BattleSide.Attack ? BattleLogic.Current.SourceKingdom : BattleLogic.Current.TargetKingdom;
            KingdomLogic.AlterKing(kingdom, king[0]);
        }
        BattleLogic.Current.PlayerCorps.Flee(null);
    }

    public static void StartTask(System.Action callback)
    {
        // Clears tile buttons, then places the task army for this battle's task. With no task or
        // no task army, the callback runs immediately.
        BattleFieldController.ClearSelectTileButtons();
        var battle = BattleLogic.Current;
        var battleField = battle.BattleField;
        var task = battle.BattleTask;
        var army = battle.TaskArmy;
        if (task == null || army == null) { callback.Invoke(); return; }
        // Both placement rules below measure distance from the two leaders' current tiles.
        var attackLocation = battle.PlayerCorps.Leader.Location;
        var castleLocation = battle.AICorps.Leader.Location;
        switch (task.Type)
        {
            // The general to rescue appears on a random tile at least 27 from the player's leader
            // and at least 15 from the AI leader. The player's leader cannot flee until
            // ProcessTaskEachTurn resolves the task. Messages, centering and ShowArmy are chained,
            // and the callback runs only at the end.
            case TaskType.RescueGeneral:
                {
                    //put the general in a random location
                    var loc = GameMath.RandomItem(
                        BattleFieldLogic.GetAllPoints()
                        .Where(p => Point.Distance(p, attackLocation) >= 27
                             && Point.Distance(p, castleLocation) >= 15));
                    army.Location = loc;
                    army.SetActive();
                    BattleFieldController.PlaceArmy(army);
                    battle.PlayerCorps.Leader.CanFlee = false;
                    ShowArmyMessage(battle.PlayerCorps.Leader, task.StartComment, delegate
                    {
                        CenterBattleField(army.Location, true, delegate
                        {
                            ShowArmyMessage(army, "敌军好像发现我了，形势非常危急，哪位英雄前来救我!", () =>
                            {
                                ShowArmy(army, true);
                                callback.Invoke();
                            }, 2f, true);
                        });
                    }, 2f);
                } break;
            // The searched-for general gets a random forest or mountain tile. It is not activated
            // or placed on the field here. SearchForTask later compares tiles to decide whether it
            // was found.
            case TaskType.SearchGeneral:
                {
                    //put the general in a random forest or mountain location
                    var points = BattleFieldLogic.GetAllPoints().Where(p => battleField.GetTerrainByPoint(p) == TerrainType.Forest || battleField.GetTerrainByPoint(p) == TerrainType.Mounain);
                    army.Location = GameMath.RandomItem(points);
                    ShowArmyMessage(battle.PlayerCorps.Leader, task.StartComment, callback, 2f, true);
                } break;
            // Uses the same distance rule as a rescue, but the leader's CanFlee is left unchanged.
            // The camera centers on the target before the start comment plays.
            case TaskType.FightGeneral:
                {
                    var loc = GameMath.RandomItem(
                        BattleFieldLogic.GetAllPoints()
                        .Where(p => Point.Distance(p, attackLocation) >= 27
                             && Point.Distance(p, castleLocation) >= 15));
                    army.Location = loc;
                    army.SetActive();
                    BattleFieldController.PlaceArmy(army);

                    CenterBattleField(army.Location, true, delegate
                    {
                        ShowArmyMessage(battle.PlayerCorps.Leader, task.StartComment, () => callback.Invoke(), 2f, true);
                    });
                } break;
            default: callback.Invoke(); break;
        }
    }

    /// <summary>
    /// Acts only during AttackTurn and only for rescue tasks. Every other case goes straight to the
    /// callback.
    /// </summary>
    public static void ProcessTaskEachTurn(Action callback)
    {
        var battle = BattleLogic.Current;
        var task = battle.BattleTask;
        var army = battle.TaskArmy;
        if (task == null || army == null)
        {
            callback.Invoke();
            return;
        }

        if (battle.Stage == BattleStage.AttackTurn)
        {
            switch (task.Type)
            {
                case TaskType.RescueGeneral:
                    {
                        // The rescued general is no longer Active, so the task fails and the
                        // leader may flee again.
                        if (army.Status != BattleArmyStatus.Active)
                        {
                            ShowArmyMessage(battle.PlayerCorps.Leader, task.FailComment, () =>
                            {
                                task.Status = TaskStatus.Fail;
                                battle.PlayerCorps.Leader.CanFlee = true;
                                callback.Invoke();
                            }, 2f, true);
                        }
                        else if (battle.AICorps.ActiveArmies.Length == 1)//wins
                        {
                            // Success is when the AI corps has only one active army left. Example:
                            // with two active AI armies nothing happens, and once one falls the
                            // count is 1. Then the win event, the success comment, CompleteTask
                            // and the restored CanFlee flags follow in that order.
                            ShowEventResult(BattleEvent.Win, UIHelper.FormatTextToRich(task.Name), () =>
                            {
                                ShowArmyMessage(army, task.SuccessComment, () =>
                                {
                                    GameTaskLogic.CompleteTask(task, battle.PlayerCorps.Leader.General.Data, army.General.Data);
                                    army.CanFlee = true;
                                    battle.PlayerCorps.Leader.CanFlee = true;
                                    callback.Invoke();
                                }, 2f, true);
                            });
                        }
                        else callback.Invoke();
                    } break;
                default: callback.Invoke(); break;
            }

        }
        else callback.Invoke();
    }

    /// <summary>
    /// Only FightGeneral tasks react. The task army must have been this fight's AI army and must
    /// now be dead, fled or captured. It is hidden in all three cases, but the skill reward runs
    /// only on a death with the GainSkill8 reward. Every other path calls the callback directly.
    /// </summary>
    public static void ProcessTaskAfterFight(Fight fight, Action callback)
    {
        var battle = BattleLogic.Current;
        var task = battle.BattleTask;
        var taskArmy = battle.TaskArmy;
        if (task == null || taskArmy == null)
        {
            callback.Invoke();
            return;
        }
        switch (task.Type)
        {
            case TaskType.FightGeneral:
                {
                    if (fight.AIArmy.BattleArmy == taskArmy)
                    {
                        if (taskArmy.Status == BattleArmyStatus.Dead || taskArmy.Status == BattleArmyStatus.Flee || taskArmy.Status == BattleArmyStatus.Captured)
                        {
                            var death = taskArmy.Status == BattleArmyStatus.Dead;
                            taskArmy.Hide();
                            if (task.Reward == TaskReward.GainSkill8 && death)
                            {
                                ShowArmyMessage(taskArmy, battle.BattleTask.SuccessComment, () =>
                                {
                                    // The skill choice goes to the player army from this fight, at
                                    // Advanced level with a cost of 1000. CompleteTask's result
                                    // decides between the success line and the fail comment, and
                                    // both then continue to callback.
                                    ShowSkillSelect(fight.PlayerArmy.BattleArmy, SkillSelect.SkillLevel.Advanced, 1000, delegate(Skill skill)
                                    {
                                        if (GameTaskLogic.CompleteTask(task, fight.PlayerArmy.General.Data, skill))
                                        {
                                            ShowArmyMessage(fight.PlayerArmy.BattleArmy, string.Format("{0}在手，天下我有!", UIHelper.Success(skill.Name)), callback, 1.5f, true);
                                        }
                                        else ShowArmyMessage(taskArmy, task.FailComment, callback, 1.5f, true);
                                    });
                                }, 0f, true);
                            }
                            else callback.Invoke();
                        }
                        else callback.Invoke();
                    }
                    else callback.Invoke();
                } break;
            default: callback.Invoke(); break;
        }
    }

    /// <summary>
    /// Still Running at battle end means the player never finished the task. For the three general
    /// tasks, the fail comment is shown. The task status is not changed here.
    /// </summary>
    public static void EndTask(System.Action callback)
    {

        var battle = BattleLogic.Current;
        var task = battle.BattleTask;
        var taskArmy = battle.TaskArmy;
        if (task == null || taskArmy == null)
        {
            callback.Invoke();
            return;
        }
        switch (task.Type)
        {
            case TaskType.RescueGeneral:
            case TaskType.SearchGeneral:
            case TaskType.FightGeneral:
                {
                    if (task.Status == TaskStatus.Running)
                    {
                        ShowArmyMessage(taskArmy, task.FailComment, callback, 2f, true);
                    }
                    else callback.Invoke();
                }; break;
            default: callback.Invoke(); break;
        }
    }

    public static void SearchForTask(BattleArmy searcher, Action<bool> callback)
    {
        var battle = BattleLogic.Current;
        var task = battle.BattleTask;
        var taskArmy = battle.TaskArmy;
        // With no running task, nothing was found, and the callback gets false with no message.
        if (task == null || taskArmy == null || task.Status != TaskStatus.Running)
        {
            callback.Invoke(false);
            return;
        }
        var location = searcher.Location;
        var direction = string.Empty;

        // The hint direction is relative to the searcher: a smaller X gives the west label,
        // otherwise east, and a smaller Y gives the north label, otherwise south. An equal
        // coordinate counts as east or south. Example: task army at (3,8) and searcher at (5,2)
        // gives west plus south.
        direction += taskArmy.Location.X < location.X ? "西" : "东";
        direction += taskArmy.Location.Y < location.Y ? "北" : "南";

        var dir = UIHelper.Success(direction);
        var gender = UIHelper.Warning(taskArmy.General.Data.Sex.GetDescription());
        var message = string.Format("这位{0}豪杰好像还在{1}山林中 我们要继续寻找!", gender, dir);

        // Only standing on exactly the same tile finds the general. That returns true at once with
        // no message. The hint is shown only on a miss.
        var isSamePoint = searcher.Location == taskArmy.Location;
        if (isSamePoint)
        {
            callback.Invoke(true);
            return;
        }
        ShowArmyMessage(searcher, message, () => callback.Invoke(false), 2f, true); ;
    }

    /// <summary>
    /// Rolls for success and stores the state for _finalizeStrategyEffect. On success, the damages
    /// are applied at once through CastStrategy, before any animation, and one effect is spawned
    /// per damaged army. On failure, the action point cost is spent and a defence effect is shown
    /// on the target. In both cases the camera centers halfway between caster and target.
    /// </summary>
    public static void ShowStrategyEffect(BattleArmy caster, BattleStrategy strategy, Action callback)
    {
        _currentStrategyArmy = caster;
        _currentStrategy = strategy;
        _currentStrategyCallback = callback;
        _stragtegySuccess = BattleStrategyLogic.CheckStrategySuccess(caster, caster.TargetArmy, strategy);
        if (_stragtegySuccess)
        {
            _stragtegyDamages = BattleStrategyLogic.CalStrategyDamages(_currentStrategyArmy, _currentStrategyArmy.TargetArmy, strategy); //result of damage on each related army
            BattleStrategyLogic.CastStrategy(_currentStrategyArmy, _stragtegyDamages, _currentStrategy);
            foreach (var damage in _stragtegyDamages)
            {
                var effectPoint = BattleFieldLogic.GetBattleFieldPosition(damage.Reciever.Location);
                var effect = ResourceHelper.GetBattleStrategyEffect(strategy, BattleField, effectPoint);
                // Only the main target's effect gets the finish callback, so the message and
                // _currentStrategyCallback run once. The flow continues only if one damage entry
                // is the main target.
                if(damage.IsMainTarget) effect.GetComponent<EffectController>().CallBack = _finalizeStrategyEffect;
            }
        }
        else
        {
            caster.SpendActionPoint(CoreMethod.Battle_GetStrategyCost(caster, _currentStrategy));
            var effectPoint = BattleFieldLogic.GetBattleFieldPosition(_currentStrategyArmy.TargetArmy.Location);
            var effect = ObneLix.Instantiate<GameObject>("Battle/Strategy/EffectDefence", BattleField, effectPoint, true, true);
            effect.GetComponent<EffectController>().CallBack = _finalizeStrategyEffect;
        }

        CenterBattleField(Point.Center(caster.Location, caster.TargetArmy.Location), true);
    }

    /// <summary>
    /// Builds the outcome message from the cached damages. Soldier losses are summed over all
    /// receivers, and so are the remaining troops. The remaining stamina and food come from the
    /// main target alone.
    /// </summary>
    private static void _finalizeStrategyEffect()
    {
        if (_stragtegySuccess)
        {
            var mainTarget = (from s in _stragtegyDamages where s.IsMainTarget select s).First();
            var targetArmy = mainTarget.Reciever;
            var message = UIHelper.Warning(targetArmy.General.Data.Name);

            // The count includes the main target. Example: three damage entries append a count of
            // 3.
            if (_stragtegyDamages.Length > 1) message += string.Format("等{0}名武将", _stragtegyDamages.Length);

            // Example: reductions of 300 and 200 report 500 soldiers lost, followed by the sum of
            // both generals' current Army.
            var totalArmyReduce = (from d in _stragtegyDamages select d.ArmyReduce).Sum();
            var totalArmy = (from d in _stragtegyDamages select d.Reciever.General.Army).Sum();
            if (totalArmyReduce >= 0) message += string.Format("士兵阵亡{0}名,还剩{1}名.",
                    UIHelper.Danger(totalArmyReduce), UIHelper.Warning(totalArmy));

            var totalStaminaReduce = (from d in _stragtegyDamages select d.StaminaReduce).Sum();
            if (totalStaminaReduce >= 0) message += string.Format("体力减少{0},还剩{1}.",
                    UIHelper.Danger(totalStaminaReduce), UIHelper.Warning(targetArmy.General.CurrentStamina));

            var totalFoodReduce = (from d in _stragtegyDamages select d.FoodReduce).Sum();
            if (totalFoodReduce >= 0) message += string.Format("粮草损失{0},还剩{1}.",
                    UIHelper.Danger(totalFoodReduce), UIHelper.Warning(targetArmy.Corps.Food));

            // Betrayal takes precedence: if any receiver betrays, the stop-turn text is not added.
            var totalBetray = (from d in _stragtegyDamages where d.Betray select d).Count();
            if (totalBetray > 0) message += "加入对方阵营.";
            else
            {
                var totalStopTurn = (from d in _stragtegyDamages where d.StopTurn > 0 select d).Count();
                if (totalStopTurn > 0) message += "陷入混乱,无法行动.";
            }

            if (mainTarget.SelfArmyReduce > 0)
            {
                // For Ambush, the caster's own troop loss is phrased as soldiers left in ambush.
                // For any other strategy it is reported as troops spent.
                if (_currentStrategy == BattleStrategy.Ambush)
                {
                    message += string.Format("在此地埋伏下{0}名士兵", UIHelper.Success(mainTarget.SelfArmyReduce));
                }
                else message += string.Format("我方消耗兵力{0}名", UIHelper.Danger(mainTarget.SelfArmyReduce));
            }
            // This buff on the main target's general replaces the whole detail message with a
            // single retreat line.
            if (mainTarget.Reciever.General.HasBuff(BuffSource.Skill, CardItemFunction.BlockExchangeArmyForAllEnemy))
            {
                message = "敌军受到伪报影响,全军撤退!";
            }
            ShowOnlyMessage(string.Format("{0}成功,{1}", UIHelper.Success(_currentStrategy.GetDescription()), message), _currentStrategyCallback, 1.5f);
        }
        else
        {
            // A failed roll names the target army's general as the one who saw through the
            // strategy.
            var message = string.Format("{0}被{1}识破了,计策失败.", UIHelper.Danger(_currentStrategy.GetDescription()), UIHelper.Warning(_currentStrategyArmy.TargetArmy.General.Data.Name));
            ShowOnlyMessage(message, _currentStrategyCallback, 1f);
        }
    }

    /// <summary>
    /// Computes the delayed damage for target and stores it for _finalizeDelayStrategy. A main
    /// target centers the camera and then plays an effect whose end finalizes. A non-main target
    /// finalizes straight after centering, with no animation. Centering is not forced.
    /// </summary>
    public static void ShowStrategyDelayEffect(BattleArmy target, BattleDelayStrategy delayDamage, Action delayCallBack = null)
    {
        _currentStrategyArmy = target;
        BattleStrategyLogic.CalculateDelayStrategy(delayDamage, _currentStrategyArmy);
        _delayStrategyDamage = delayDamage;
        _delayStategyCallback = delayCallBack;
        if (delayDamage.MainTarget)
        {
            CenterBattleField(delayDamage.Location, false, delegate
            {
                var effectPoint = BattleFieldLogic.GetBattleFieldPosition(delayDamage.Location);
                var effect = ResourceHelper.GetBattleStrategyEffect(delayDamage.Strategy, BattleField, effectPoint);
                effect.GetComponent<EffectController>().CallBack = _finalizeDelayStrategy;
            });
        }
        else CenterBattleField(delayDamage.Location, false, _finalizeDelayStrategy);
    }

    private static void _finalizeDelayStrategy()
    {
        // Guards against running with no stored delayed strategy. The damage is applied through
        // FinalizeDelayStrategy before the message is built, so later reads of that army see the
        // new state.
        if (_delayStrategyDamage != null && _currentStrategyArmy != null)
        {
            BattleStrategyLogic.FinalizeDelayStrategy(_currentStrategyArmy, _delayStrategyDamage);

            var message = UIHelper.Warning(_currentStrategyArmy.General.Data.Name);
            message += string.Format("中了{0},", UIHelper.Danger(_delayStrategyDamage.Strategy.GetDescription()));
            // The loss and stop parts are added only when they apply. Example: damage 0 with Stop
            // true gives only the name, the strategy and the confusion text.
            if (_delayStrategyDamage.Damage > 0) message += string.Format("士兵阵亡{0}名.", UIHelper.Danger(_delayStrategyDamage.Damage));
            if (_delayStrategyDamage.Stop) message += "陷入混乱,无法行动.";
            ShowOnlyMessage(message, _delayStategyCallback, 0.5f);
        }
    }
}
