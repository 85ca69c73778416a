/*
 * Drives the battle command bar: it decides which command buttons the selected army gets, collects
 * any extra choice a command needs, asks for confirmation, then applies the result. Control runs
 * in three stages. A _perform handler records BattleLogic.CurrentCommand and either opens a picker
 * (flee city, equipment, strategy, attack target, move path) or goes straight to ShowConfirm.
 * _confirm then plays an event result or animation, and _finalizeCommand applies the effect from
 * that callback. The stages share _fleetCity, _equipment and _currentArmy, so ShowConfirm must run
 * before _confirm.
 */
using UnityEngine;
using Game;
using Game.Logic;
using UnityEngine.UI;
using Game.Data;
using Game.Core;
using System.Linq;

/// <summary>
/// Unity component whose child objects must carry the button names looked up in Awake.
/// </summary>
public class BattleCommandController : MonoBehaviour
{
    /// <summary>
    /// Filled by transform.Find in Awake. A missing child leaves a field null, and Awake then
    /// throws when it adds that button's listener.
    /// </summary>
    private Transform _btnMove;
    private Transform _btnAttack;
    private Transform _btnStrategy;
    private Transform _btnWait;
    private Transform _btnFlee;
    private Transform _btnDeployment;
    private Transform _btnConfirm;
    private Transform _btnBack;
    private Transform _btnShop;
    private Transform _btnHospital;
    private Transform _btnSchool;
    private Transform _btnSearch;
    private Transform _setting;

    /// <summary>
    /// Set only by _selectFleetCity. The Flee branches of ShowConfirm, _confirm and
    /// _finalizeCommand read it later.
    /// </summary>
    private City _fleetCity;
    /// <summary>
    /// Set by selectEquipment. The Shop branches read it, and _confirm and _finalizeCommand each
    /// check the price against the corps' gold again.
    /// </summary>
    private Equipment _equipment;
    /// <summary>
    /// Assigned only in ShowConfirm, so _confirm and _finalizeCommand act on the army from the
    /// latest confirmation.
    /// </summary>
    private BattleArmy _currentArmy;

    void Awake()
    {
        _btnMove = transform.Find("btnMove");
        _btnAttack = transform.Find("btnAttack");
        _btnStrategy = transform.Find("btnStrategy");
        _btnWait = transform.Find("btnWait");
        _btnFlee = transform.Find("btnFlee");
        _btnDeployment = transform.Find("btnDeployment");
        _btnConfirm = transform.Find("btnConfirm");
        _btnBack = transform.Find("btnBack");
        _btnShop = transform.Find("btnShop");
        _btnHospital = transform.Find("btnHospital");
        _btnSchool = transform.Find("btnSchool");
        _btnSearch = transform.Find("btnSearch");
        _setting = transform.Find("Setting");
        // Listeners are added once per Awake; the handlers below share state through the fields
        // and BattleLogic.CurrentCommand.
        _btnMove.GetComponent<Button>().onClick.AddListener(_performMoveCommand);
        _btnAttack.GetComponent<Button>().onClick.AddListener(_performAttackCommand);
        _btnStrategy.GetComponent<Button>().onClick.AddListener(_performStrategyCommand);
        _btnWait.GetComponent<Button>().onClick.AddListener(_performWaitCommand);
        _btnFlee.GetComponent<Button>().onClick.AddListener(_performFleeCommand);
        _btnDeployment.GetComponent<Button>().onClick.AddListener(FinishDeployment);
        _btnConfirm.GetComponent<Button>().onClick.AddListener(_confirm);
        _btnBack.GetComponent<Button>().onClick.AddListener(_back);
        _btnShop.GetComponent<Button>().onClick.AddListener(_performShopCommand);
        _btnHospital.GetComponent<Button>().onClick.AddListener(_performHospitalCommand);
        _btnSchool.GetComponent<Button>().onClick.AddListener(_performSchoolCommand);
        _btnSearch.GetComponent<Button>().onClick.AddListener(_performSearchCommand);
        _setting.GetComponent<Button>().onClick.AddListener(_showSetting);
    }

    /// <summary>
    /// Clears every command and leaves only the deployment button; pressing it runs
    /// FinishDeployment, which starts the battle.
    /// </summary>
    internal void ShowForDeployment(BattleArmy army)
    {
        HideAllCommands();
        _btnDeployment.gameObject.SetActive(true);

        BattleInstance.ShowArmyMessage(army, "请重新部署我的位置");
    }

    #region show commands

    /// <summary>
    /// Builds the bar for the selected army on the player's turn. Example: stop false on Forest
    /// with a SearchGeneral task shows Move, Attack, Strategy, Wait and Search, plus Flee if
    /// CanFlee. With stop true only Wait and the terrain buttons remain. On the other side's turn
    /// every button stays hidden and only a message shows.
    /// </summary>
    internal void ShowForGeneral(BattleArmy army, bool stop)
    {
        var terrain = army.Terrain;
        HideAllCommands();
        var battle = BattleLogic.Current;
        if (BattleLogic.GetCurrentSide() == battle.PlayerSide)
        {
            _btnMove.gameObject.SetActive(!stop);
            _btnAttack.gameObject.SetActive(!stop);
            _btnStrategy.gameObject.SetActive(!stop);
            _btnWait.gameObject.SetActive(true);

            if (army.CanFlee && !stop) _btnFlee.gameObject.SetActive(true);

            // Shop, Hospital and School depend only on terrain and not on stop, so a unit that has
            // stopped can still use them.
            _btnShop.gameObject.SetActive(terrain == TerrainType.Weapon);
            _btnHospital.gameObject.SetActive(terrain == TerrainType.Hopital);
            _btnSchool.gameObject.SetActive(terrain == TerrainType.School);
            // Search needs both an active SearchGeneral task and mountain or forest terrain.
            _btnSearch.gameObject.SetActive(battle.BattleTask != null
                && battle.BattleTask.Type == TaskType.SearchGeneral
                && (terrain == TerrainType.Mounain || terrain == TerrainType.Forest));

            BattleInstance.ShowArmyMessage(army, "大人,请下达本回合命令");
        }
        else
        {
            BattleInstance.ShowArmyMessage(army, "大人,对方部队正在行动中");
        }
    }

    /// <summary>
    /// Stores the army and its target before building the message. Commands without a target pass
    /// null, which also clears any TargetArmy left from an earlier attack.
    /// </summary>
    internal void ShowConfirm(BattleArmy currentArmy, BattleArmy tagetArmy = null)
    {
        _currentArmy = currentArmy;
        _currentArmy.TargetArmy = tagetArmy;
        HideAllCommands();
        _btnConfirm.gameObject.SetActive(true);
        _btnBack.gameObject.SetActive(true);
        // x = -73 puts Back beside Confirm; ShowBackOnly moves it to -142 when it is the only
        // button.
        _btnBack.localPosition = new Vector3(-73, _btnBack.localPosition.y);

        var message = string.Empty;

        // The message is chosen by the command recorded earlier, so each _perform handler sets
        // CurrentCommand before calling here.
        switch (BattleLogic.CurrentCommand)
        {
            case BattleCommand.Wait:
                message = "是否全军待命,静观对方如何行动?";
                break;
            case BattleCommand.Flee:
                // A leader's flee is worded as the whole army, matching _finalizeCommand, where a
                // leader takes the entire corps with it. _fleetCity must already be set by
                // _selectFleetCity.
                message = string.Format("是否确认{0}向{1}撤退?",
                    UIHelper.Success(currentArmy.IsLeader ? "全军" : currentArmy.General.Data.Name),
                    UIHelper.Warning(_fleetCity.Name));
                break;
            case BattleCommand.Move:
                message = "是否确认移动到这里?";
                break;
            case BattleCommand.Strategy:
                // Strategy and Attack read the target's general, so callers of those commands must
                // pass a target.
                var s_description = BattleStrategyLogic.CurrentStrategy.GetDescription();
                message = string.Format("是否确认对{0}释放{1}?",
                    UIHelper.Warning(tagetArmy.General.Data.Name), UIHelper.Danger(s_description));
                break;
            case BattleCommand.Attack:
                message = string.Format("是否确认对{0}发起进攻?",
                    UIHelper.Danger(tagetArmy.General.Data.Name));
                break;
            case BattleCommand.Shop:
                // Reads the general's current item in the same slot as the new equipment: armor
                // when isArmor, otherwise weapon.
                var equipped = _equipment.isArmor
                   ? currentArmy.General.Data.GetArmor() : currentArmy.General.Data.GetWeapon();
                message = string.Format("是否确认购买装备{0}?",
                    UIHelper.Success(_equipment.Name), UIHelper.Warning(equipped.Name));
                break;
            case BattleCommand.School:
                message = string.Format("是否让{0}在这里寻求名师的指点?",
                UIHelper.Success(currentArmy.General.Data.Name));
                break;
            case BattleCommand.Hospital:
                message = string.Format("是否花{0}金让{1}接受治疗?",
                UIHelper.Warning(GameParams.BATTLE_HOSPITAL_FEE), UIHelper.Success(currentArmy.General.Data.Name));
                break;
            case BattleCommand.Search:
                message = string.Format("发现了神秘的身影，是否前去拜访?");
                break;
        }

        BattleInstance.ShowOnlyMessage(message);
    }

    /// <summary>
    /// Used while a picker or a target choice is open, leaving Back as the only way out.
    /// </summary>
    internal void ShowBackOnly(string messsage)
    {
        HideAllCommands();
        _btnBack.gameObject.SetActive(true);
        _btnBack.localPosition = new Vector3(-142, _btnBack.localPosition.y);
        BattleInstance.ShowOnlyMessage(messsage);
    }

    /// <summary>
    /// Also closes the flee-city, equipment and strategy pickers, so every bar change resets those
    /// overlays. The Setting button is never hidden here.
    /// </summary>
    internal void HideAllCommands()
    {
        BattleInstance.HideFleeCitySelect();
        BattleInstance.HideEquipmentSelect();
        BattleInstance.ToggleBattleStrategy(false);
        _btnMove.gameObject.SetActive(false);
        _btnAttack.gameObject.SetActive(false);
        _btnStrategy.gameObject.SetActive(false);
        _btnWait.gameObject.SetActive(false);
        _btnFlee.gameObject.SetActive(false);
        _btnDeployment.gameObject.SetActive(false);
        _btnConfirm.gameObject.SetActive(false);
        _btnBack.gameObject.SetActive(false);
        _btnShop.gameObject.SetActive(false);
        _btnHospital.gameObject.SetActive(false);
        _btnSchool.gameObject.SetActive(false);
        _btnSearch.gameObject.SetActive(false);
    }

    #endregion

    #region prepare command

    private void _performWaitCommand()
    {
        BattleLogic.CurrentCommand = BattleCommand.Wait;
        ShowConfirm(BattleLogic.GetSelectedBattleArmy());
    }

    /// <summary>
    /// ShowBackOnly runs before the picker opens because it calls HideAllCommands, which would
    /// close the flee-city picker again.
    /// </summary>
    private void _performFleeCommand()
    {
        BattleLogic.CurrentCommand = BattleCommand.Flee;
        ShowBackOnly("请选择撤退的城市?");
        BattleInstance.ShowFleeCitySelect(BattleLogic.GetSelectedBattleArmy(), _selectFleetCity);
    }

    /// <summary>
    /// ShowPath reports whether any destination exists. The destination itself is then picked on
    /// the field, and Back stays available.
    /// </summary>
    private void _performMoveCommand()
    {
        BattleLogic.CurrentCommand = BattleCommand.Move;
        var moveToTarget = BattleInstance.ShowPath();
        ShowBackOnly(moveToTarget ? "请选择移动的目标地?" : UIHelper.Danger("目前部队无法移动！"));
    }

    /// <summary>
    /// CurrentCommand is set even when the attack is rejected for lack of action points.
    /// </summary>
    private void _performAttackCommand()
    {
        BattleLogic.CurrentCommand = BattleCommand.Attack;

        var armyGeneral = BattleLogic.GetSelectedBattleArmy();
        if (armyGeneral.ActionPoint < GameParams.BATTLE_ATTACK_COST)
        {
            BattleInstance.ShowOnlyMessage(UIHelper.Warning("没有足够的行动力进行攻击!"));
            return;
        }

        // Only attackable neighbours count. Example: two targets are both marked and the player
        // picks one; exactly one goes straight to confirmation; none gives a warning.
        var targets = BattleFieldLogic.GetAroundEnemyAmies(armyGeneral)
            .Where(a => a.CanAttack).ToArray();
        if (targets.Length == 1)
        {
            ShowConfirm(armyGeneral, targets[0]);
        }
        else if (targets.Length > 1)
        {
            foreach (var battleArmy in targets)
            {
                battleArmy.Marked = true;
            }
            ShowBackOnly("请选择攻击的目标?");
        }
        else
        {
            BattleInstance.ShowOnlyMessage(UIHelper.Warning("周围没有敌人可以攻击!"));
        }
    }

    /// <summary>
    /// Same order as flee: ShowBackOnly first, then the strategy panel, so HideAllCommands does not
    /// close it again.
    /// </summary>
    private void _performStrategyCommand()
    {
        BattleLogic.CurrentCommand = BattleCommand.Strategy;
        ShowBackOnly("请选择施放计策?");
        BattleInstance.ToggleBattleStrategy(true);
    }

    /// <summary>
    /// The equipment picker opens after ShowBackOnly for the same reason, and it reports the chosen
    /// id to selectEquipment.
    /// </summary>
    private void _performShopCommand()
    {
        BattleLogic.CurrentCommand = BattleCommand.Shop;
        ShowBackOnly("请选择需要购买的装备?");
        var battleArmy = BattleLogic.GetSelectedBattleArmy();
        BattleInstance.ShowEquipmentSelect(battleArmy.General.Data, selectEquipment);
    }

    private void _performSchoolCommand()
    {
        BattleLogic.CurrentCommand = BattleCommand.School;
        ShowConfirm(BattleLogic.GetSelectedBattleArmy());
    }

    /// <summary>
    /// Gold is checked before CurrentCommand is set, so a corps below BATTLE_HOSPITAL_FEE keeps the
    /// previous command.
    /// </summary>
    private void _performHospitalCommand()
    {
        BattleArmy armyGeneral = BattleLogic.GetSelectedBattleArmy();
        if (armyGeneral.Corps.Gold < GameParams.BATTLE_HOSPITAL_FEE)
        {
            BattleInstance.ShowOnlyMessage(UIHelper.Warning("没有足够的经费进行治疗!"));
            return;
        }
        BattleLogic.CurrentCommand = BattleCommand.Hospital;
        ShowConfirm(BattleLogic.GetSelectedBattleArmy());
    }

    private void _performSearchCommand()
    {
        // Buttons are hidden while the search runs asynchronously. On failure the army is selected
        // again, so its commands come back as selection shows them: a stopped unit may only wait.
        HideAllCommands();
        var currentArmy = BattleLogic.GetSelectedBattleArmy();
        // A true result leads to confirmation with the Search command; CurrentCommand is set only
        // inside the callback.
        BattleInstance.SearchForTask(currentArmy, result =>
        {
            if (result)
            {
                BattleLogic.CurrentCommand = BattleCommand.Search;
                ShowConfirm(BattleLogic.GetSelectedBattleArmy());
            }
            else
            {
                BattleInstance.SelectBattleArmy(currentArmy);
            }
        });
    }

    #endregion

    /// <summary>
    /// Wait finalizes at once. Flee, Attack, Shop, Hospital, School and Search reach
    /// _finalizeCommand through the callback of ShowEventResult. Move and Strategy hand off to
    /// other routines and never reach _finalizeCommand.
    /// </summary>
    private void _confirm()
    {
        HideAllCommands();
        var message = string.Empty;
        switch (BattleLogic.CurrentCommand)
        {
            case BattleCommand.Wait:
                _finalizeCommand();
                break;
            case BattleCommand.Flee:
                message = string.Format("<color=red>{0}</color>向<color=orange>{1}</color>撤退了",
                        _currentArmy.IsLeader ? "全军" : _currentArmy.General.Data.Name,
                        _fleetCity.Name);
                BattleInstance.ShowEventResult(BattleEvent.ArmyFlee, message, _finalizeCommand);
                break;
            case BattleCommand.Move:
                BattleInstance.StartMove(null, BattleInstance.MoveToCurrentArmy);
                break;
            case BattleCommand.Attack:
                message = string.Format("<color=lime>{0}</color>向<color=orange>{1}</color>发起了进攻",
                        _currentArmy.General.Data.Name,
                        _currentArmy.TargetArmy.General.Data.Name);
                BattleInstance.ShowEventResult(BattleEvent.ArmyAttack, message, _finalizeCommand);
                break;
            case BattleCommand.Strategy:
                BattleInstance.ShowStrategyEffect(_currentArmy, BattleStrategyLogic.CurrentStrategy, BattleInstance.ShowCurrentArmy);
                break;
            case BattleCommand.Shop:
                // If the gold check fails, only a message is shown and nothing is finalized; the
                // bar stays hidden until the army is selected again.
                if (_currentArmy.Corps.Gold >= _equipment.PlayerPrice)
                {
                    message = string.Format("<color=lime>{0}</color>获得了<color=orange>{1}</color>",
                        _currentArmy.General.Data.Name, _equipment.Name);
                    BattleInstance.ShowEventResult(BattleEvent.GetWeapon, message, _finalizeCommand);
                }
                else
                {
                    BattleInstance.ShowArmyMessage(_currentArmy, UIHelper.Danger("部队没有携带足够的金!"));
                }
                break;
            case BattleCommand.Hospital:
                // Treatment goes ahead only when current stamina is below the general's maximum;
                // otherwise a message says the general is not hurt.
                if (_currentArmy.General.CurrentStamina < _currentArmy.General.Stamina)
                {
                    message = string.Format("<color=lime>{0}</color>获得了全面治疗", _currentArmy.General.Data.Name);
                    BattleInstance.ShowEventResult(BattleEvent.Cure, message, _finalizeCommand);
                }
                else
                {
                    BattleInstance.ShowArmyMessage(_currentArmy, UIHelper.Danger("该武将并未受伤!"));
                }
                break;
            case BattleCommand.School:
                message = string.Format("<color=lime>{0}</color>获得了名师的指点", _currentArmy.General.Data.Name);
                BattleInstance.ShowEventResult(BattleEvent.Study, message, _finalizeCommand);
                break;
            case BattleCommand.Search:
                BattleInstance.ShowEventResult(BattleEvent.Search, "拜访神秘的英雄", _finalizeCommand);
                break;
        }
    }

    /// <summary>
    /// Reselects the current army so its commands are shown again by selection; it serves as the
    /// Back button and is also used before a fight.
    /// </summary>
    private void _back()
    {
        var currentArmy = BattleLogic.GetSelectedBattleArmy();
        BattleInstance.SelectBattleArmy(currentArmy);
    }

    /// <summary>
    /// Hides only its own button before starting the battle.
    /// </summary>
    private void FinishDeployment()
    {
        _btnDeployment.gameObject.SetActive(false);
        BattleInstance.BattleController.StartBattle();
    }

    /// <summary>
    /// A null city means there is nowhere to retreat to; the picker's result is then a message, and
    /// no confirmation follows.
    /// </summary>
    private void _selectFleetCity(City city)
    {
        if (city != null)
        {
            _fleetCity = city;
            ShowConfirm(BattleLogic.GetSelectedBattleArmy());
        }
        else
        {
            BattleInstance.ShowOnlyMessage(UIHelper.Danger("我们已经无路可退!"));
        }
    }

    /// <summary>
    /// An id with no matching equipment shows no confirmation, and the Back-only bar stays up.
    /// </summary>
    private void selectEquipment(short id)
    {
        _equipment = GameData.GetEquipmentById(id);
        if (_equipment != null)
        {
            ShowConfirm(BattleLogic.GetSelectedBattleArmy());
        }
    }

    /// <summary>
    /// Applies the confirmed command after its event result finishes, reading the state stored by
    /// the earlier stages.
    /// </summary>
    private void _finalizeCommand()
    {
        var battle = BattleLogic.Current;
        var command = BattleLogic.CurrentCommand;
        switch (command)
        {
            case BattleCommand.Wait:
                BattleLogic.EndTurn();
                break;
            case BattleCommand.Flee:
                // A leader's flee moves the whole corps to _fleetCity; another army flees alone
                // and the view moves to its leader.
                if (_currentArmy.IsLeader)
                {
                    _currentArmy.Corps.Flee(_fleetCity);
                    BattleInstance.ShowOnlyMessage(UIHelper.Danger("我军全军撤退!"));
                }
                else
                {
                    _currentArmy.Flee(_fleetCity);
                    BattleInstance.MoveToMyLeader();
                }
                break;
            case BattleCommand.Attack:
                // The army is reselected before the fight starts, so the bar is rebuilt for it
                // first.
                _back();
                BattleInstance.StartFight(_currentArmy, _currentArmy.TargetArmy);
                break;
            case BattleCommand.Shop:
                // Gold is checked again before the price is deducted and the item is given to the
                // general.
                if (_currentArmy.Corps.Gold >= _equipment.PlayerPrice)
                {
                    _currentArmy.Corps.Gold -= _equipment.PlayerPrice;
                    EquipmentLogic.ToGeneral(_equipment, _currentArmy.General.Data);
                    BattleInstance.ShowArmyMessage(_currentArmy, "获得装备" + UIHelper.Success(_equipment.Name + "!"));
                }
                break;
            case BattleCommand.Hospital:
                // The fee was checked before the command was set, not here. Above Marshal
                // difficulty the heal adds GENERAL_MAX_CURE_HEALTH; otherwise it adds the
                // general's full Stamina. The message reports CurrentStamina after the change
                // minus the value before it, not the amount added.
                _currentArmy.Corps.Gold -= GameParams.BATTLE_HOSPITAL_FEE;
                var stamina = _currentArmy.General.CurrentStamina;
                _currentArmy.General.CurrentStamina += GameDifficulty.HigherThanMarshal ? GameParams.GENERAL_MAX_CURE_HEALTH : _currentArmy.General.Stamina;
                BattleInstance.ShowArmyMessage(_currentArmy, "我的体力回复了"
                    + UIHelper.Success(_currentArmy.General.CurrentStamina - stamina));
                break;
            case BattleCommand.School:
                // The return value of General_DeepStudy is shown as the general's new
                // intelligence.
                var intel = CoreMethod.General_DeepStudy(_currentArmy.General.Data);
                BattleInstance.ShowArmyMessage(_currentArmy, "该武将的智力提升到" + UIHelper.Success(intel) + "!");
                break;
            case BattleCommand.Search:
                // The task's Reward is checked separately against GainGeneral and GainSkill4; any
                // other reward does nothing here.
                var task = battle.BattleTask;
                var taskArmy = battle.TaskArmy;
                if (task.Reward == TaskReward.GainGeneral)
                {
                    if (GameTaskLogic.CompleteTask(task, _currentArmy.General.Data, taskArmy.General.Data))
                    {
                        // The recruited general is placed on a random neighbouring point with no
                        // army on it; with every neighbour taken, on the nearest free point.
                        var aroundPoints = BattleFieldLogic.GetAroundPoints(_currentArmy.Location)
                            .Where(p => BattleFieldLogic.GetArmyByPoint(p) == null);
                        // If RandomItem gives null, the fallback takes the free point nearest the
                        // army over the whole field. First throws if no point on the field is
                        // free.
                        var aroundPoint = GameMath.RandomItem(aroundPoints) ?? BattleFieldLogic.GetAllPoints()
                            .Where(p => BattleFieldLogic.GetArmyByPoint(p) == null).OrderBy(p => Point.Distance(p, _currentArmy.Location)).First();

                        // The task army is placed and activated only after CompleteTask succeeds;
                        // a failure shows FailComment from the searching army.
                        taskArmy.Location = aroundPoint;
                        taskArmy.SetActive();
                        BattleInstance.BattleFieldController.PlaceArmy(taskArmy);
                        BattleInstance.ShowArmyMessage(taskArmy, battle.BattleTask.SuccessComment,
                            () => BattleInstance.ShowArmy(taskArmy, true), 2f, true);
                    }
                    else
                    {
                        BattleInstance.ShowArmyMessage(_currentArmy, task.FailComment);
                    }
                }
                // The task army's success comment plays first, then a Normal-level skill picker
                // opens. The task completes with the skill the player picks, and the result
                // message comes from the searching army or the task army.
                if (task.Reward == TaskReward.GainSkill4)
                {
                    BattleInstance.ShowArmyMessage(taskArmy, battle.BattleTask.SuccessComment, () =>
                   {
                       BattleInstance.ShowSkillSelect(_currentArmy, SkillSelect.SkillLevel.Normal, 500, (Skill skill) =>
                        {
                            if (GameTaskLogic.CompleteTask(task, _currentArmy.General.Data, skill))
                            {
                                BattleInstance.ShowArmyMessage(_currentArmy, string.Format("我学会了{0}技能!!", UIHelper.Success(skill.Name)));
                            }
                            else
                            {
                                BattleInstance.ShowArmyMessage(taskArmy, task.FailComment);
                            }
                        });
                   });
                }
                break;
        }
    }

    /// <summary>
    /// Opens the shared settings panel with the "Battle" key; this button stays outside the command
    /// bar's show and hide logic.
    /// </summary>
    private void _showSetting()
    {
        UIHelper.ShowSetting("Battle", true);
    }
}
