/*
 * Drives the step-by-step flow for issuing a command from a selected city, moving between city
 * data, order list, general pickers, resource, kingdom, equipment and attorney panels, and the
 * result dialog. `ShowOrder` sets the city, `StartOrder` builds a `Command` and runs
 * `CommandLogic.Init`, then `NextStep` and `BackStep` change `TargetCommand.CurrentStepIndex` and
 * call `_showCommandStep` to show the panel for that step. Each picker reports back through a
 * callback (`SelectGenerals`, `SelectEquipment`, `ExchangeEquipment`, `MakeAdventureChoice`,
 * `_saveGamePlay`), which stores the choice on the command and advances. When the command
 * completes, control returns to `Main.PlayMyTurn`.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Game;
using Game.Data;
using Game.Logic;

/// <summary>
/// Holds the command being built and the references to every sub-panel, so all panel switching for
/// a command goes through this one component.
/// </summary>
public class DominationController : MonoBehaviour
{
    /// <summary>
    /// City whose command menu is open; set by `ShowOrder` and used for panel contents and
    /// candidate generals, while the steps that read the command use `TargetCommand.CurrentCity`
    /// instead.
    /// </summary>
    private City _currentCity;
    private Transform _palMain;
    private Transform _imgCityData;
    private Transform _imgOrder;
    private Transform _imgGeneralList;
    private Transform _imgGeneralDetails;
    private Transform _imgResourceSelect;
    private Transform _imgKindomSelect;
    private Transform _imgEquipmentSelect;
    private Transform _imgEquipmentExchange;
    private Main _main;
    private ResultController _result;
    private CityDataController _cityData;
    private CitiesController _cities;
    private OrderController _order;
    private GeneralSelectController _generalList;
    private GeneralDetailsController _generalDetails;
    private ResourceSelectController _resourceSelect;
    private KingdomSelectController _kingdomSelect;
    private EquipmentSelectController _equipmentSelect;
    private AttorneyController _attorney;
    private EquipmentExchangeController _equipmentExchange;
    private AdventureController _adventure;
    /// <summary>
    /// Set by a right-click and cleared by a delayed callback, so rapid right-clicks are ignored
    /// until that callback runs.
    /// </summary>
    private bool _locked;

    /// <summary>
    /// Null while the player is still choosing an order; every method that reads its fields,
    /// including `NextStep`, needs it to be non-null.
    /// </summary>
    public Command TargetCommand { get; set; }
    /// <summary>
    /// The step currently on screen, kept separately from the command so callbacks such as
    /// `SelectGenerals` know which field to fill.
    /// </summary>
    public CommandStep CurrentStep { get; set; }
    public GeneralSelectController GeneralSelect { get { return _generalList; } }
    /// <summary>
    /// Gates right-click navigation in `Update`; nothing in this class changes it.
    /// </summary>
    public bool Enabled { get; set; }
    // Use this for initialization
    public void Awake()
    {
        _palMain = transform.parent;
        // The general selection panel is looked up under the parent, not under this object, so it
        // is a sibling of this controller in the hierarchy.
        _imgGeneralList = _palMain.Find("imgGeneralSelect");
        _imgCityData = transform.Find("imgCityData");
        _imgOrder = transform.Find("imgOrder");
        _imgGeneralDetails = transform.Find("imgGeneralDetails");
        _imgResourceSelect = transform.Find("imgResourceSelect");
        _imgKindomSelect = transform.Find("imgKingdomSelect");
        _imgEquipmentSelect = transform.Find("imgEquipmentSelect");
        _imgEquipmentExchange = transform.Find("imgEquipmentExchange");
        // `Main`, the result dialog and the city map are found in the parent hierarchy, while the
        // remaining panels come from the named children found above.
        _main = GetComponentInParent<Main>();
        _result = _palMain.GetComponentInChildren<ResultController>();
        _cities = _palMain.GetComponentInChildren<CitiesController>();
        _cityData = _imgCityData.GetComponent<CityDataController>();
        _order = _imgOrder.GetComponent<OrderController>();
        _generalList = _imgGeneralList.GetComponent<GeneralSelectController>();
        _generalDetails = _imgGeneralDetails.GetComponent<GeneralDetailsController>();
        _resourceSelect = _imgResourceSelect.GetComponent<ResourceSelectController>();
        _kingdomSelect = _imgKindomSelect.GetComponent<KingdomSelectController>();
        _equipmentSelect = _imgEquipmentSelect.GetComponent<EquipmentSelectController>();
        _equipmentExchange = _imgEquipmentExchange.GetComponent<EquipmentExchangeController>();
        _attorney = transform.GetComponentInChildren<AttorneyController>();
        _adventure = transform.GetComponentInChildren<AdventureController>();
    }

    void Start()
    {
        // Deactivates this object and all its children at start; `ShowInfo` and `_showCommandStep`
        // turn the object back on when needed.
        _hide();
    }

    // Update is called once per frame
    void Update()
    {
        // A right-click acts as "back" only when navigation is enabled, no result dialog is
        // showing and the lock from the last right-click has been released.
        if (Input.GetMouseButtonDown(1) && Enabled && !_result.Showing && !_locked)
        {
            _locked = true;
            // The lock is cleared only inside this callback, so `_locked` stays true until it
            // runs.
            ObneLix.Invoke(this, () =>
            {
                _locked = false;
            }, .5f);
            // For order id 10, a right-click closes the panels and returns to city selection for
            // the same command instead of stepping back.
            if (TargetCommand != null && TargetCommand.Order.Id == 10)
            {
                Hide();
                _cities.StartSelectForCommand(TargetCommand);
            }
            else if (TargetCommand == null || TargetCommand.CurrentStep != CommandStep.Confirmation)
            {
                // Reached when no command exists yet or the command is not at its confirmation
                // step, so right-click cannot back out of a confirmation.
                BackStep();
            }
        }
    }

    public void ShowOrder(City city)
    {
        _currentCity = city;
        // Clears any half-built command so the order list starts fresh for the new city.
        TargetCommand = null;
        _showCommandStep(CommandStep.SelectOrder);
    }

    /// <summary>
    /// Hides the sub-panels but leaves this object active; `_hide` is the variant that deactivates
    /// everything.
    /// </summary>
    public void Hide()
    {
        _cityData.Hide();
        _order.Hide();
        _generalDetails.Hide();
        _generalList.Hide();
        _resourceSelect.Hide();
        _kingdomSelect.Hide();
        _equipmentSelect.Hide();
        _attorney.Hide();
    }

    /// <summary>
    /// Activates the object and shows only general details and city data, without the order list or
    /// any command state.
    /// </summary>
    public void ShowInfo(City city)
    {
        gameObject.SetActive(true);
        _generalDetails.Show(city);
        _cityData.Show(city);
    }

    private void _hide()
    {
        ObneLix.SetActiveWithChildren(gameObject, false);
    }

    /// <summary>
    /// Advances by `step` positions (2 skips one step) and shows the new step. Once the command
    /// reports `Completed`, it clears the command and hands the turn back to `Main`. It
    /// dereferences `TargetCommand`, so it must not be called while no command is in progress.
    /// </summary>
    public void NextStep(int step = 1)
    {
        if (!TargetCommand.Completed)
        {
            TargetCommand.CurrentStepIndex += step;
            _showCommandStep(TargetCommand.CurrentStep);
        }
        else
        {
            TargetCommand = null;
            _main.PlayMyTurn();
        }
    }

    /// <summary>
    /// Handles "back" at three levels: with no command it steps back inside the order list, at
    /// index 0 it drops the command and returns to the order list, and otherwise it moves one step
    /// earlier.
    /// </summary>
    public void BackStep()
    {
        if (TargetCommand == null)
        {
            // `BackOrder` returning true means the order list cannot go further back, so the
            // command UI closes and the city selection is cleared.
            if (_order.BackOrder())
            {
                Hide();
                _main.SelectCity(null);
            }
        }
        else if (TargetCommand.CurrentStepIndex <= 0)
        {
            TargetCommand = null;
            _showCommandStep(CommandStep.SelectOrder);
        }
        else
        {
            TargetCommand.CurrentStepIndex--;
            // Relies on the enum order of `CommandStep`: if the earlier step is `Confirmation` or
            // any later value, the decrement is undone and nothing is redrawn. For example, index
            // 4 becomes 3, and if step 3 is `Processing` the index goes back to 4.
            if (TargetCommand.CurrentStep >= CommandStep.Confirmation)
            {
                TargetCommand.CurrentStepIndex++;
            }
            else
            {
                _showCommandStep(TargetCommand.CurrentStep);
            }
        }
    }

    /// <summary>
    /// Shows the panels for one step and hides those that would conflict with it. Some steps finish
    /// on their own and call `NextStep` again, so one call can pass through several steps in a row.
    /// </summary>
    private void _showCommandStep(CommandStep step)
    {
        gameObject.SetActive(true);
        // King and leader are looked up only when a command exists; `SelectOrder` can run with no
        // command, and `leader` is not used below.
        General king = null, leader = null;
        if (TargetCommand != null)
        {
            king = TargetCommand.CurrentCity.GetKingdom().GetKing();
            leader = TargetCommand.CurrentCity.GetLeader();
        }
        CurrentStep = step;
        switch (CurrentStep)
        {
            case CommandStep.SelectOrder:
                _generalList.Hide();
                _resourceSelect.Hide();
                _kingdomSelect.Hide();
                _equipmentSelect.Hide();
                _attorney.Hide();
                _generalDetails.Show(_currentCity);
                _cityData.Show(_currentCity);
                _cities.StopSelectForCommand();
                // The order list and its help text appear only for the player's own cities; other
                // cities show just their details and data.
                if (GameData.CurrentPlay.PlayerKingdom.HasCity(_currentCity))
                {
                    _order.Show(_currentCity);
                    _updateHelp("请选择命令<color=lime>点击此处</color>可以返回");
                }
                break;
            // 选择执行命令的武将
            case CommandStep.SelectSelfGeneral:
            case CommandStep.SelectSelfGenerals:
            case CommandStep.SelectSelfOtherGeneral:
                _cityData.Hide();
                _resourceSelect.Hide();
                _generalDetails.Hide();
                _kingdomSelect.Hide();
                _equipmentSelect.Hide();
                _equipmentExchange.Hide();
                _order.Hide();
                _generalList.OrderProperty = TargetCommand.Order.MajorProperty;
                _generalList.OrderDesc = TargetCommand.Order.MajorPropertyDesc;
                // The list is copied so the acting general can be removed for
                // `SelectSelfOtherGeneral` without changing the city's own collection.
                var candidates = _currentCity.GetGenerals().ToList();
                if (CurrentStep == CommandStep.SelectSelfOtherGeneral)
                {
                    candidates.Remove(TargetCommand.CurrentGeneral);
                }
                // Only `SelectSelfGenerals` allows several generals; the other two cases take a
                // single general.
                var mode = step == CommandStep.SelectSelfGenerals ? GeneralSelectMode.Multiple : GeneralSelectMode.Single;
                _generalList.Filter = TargetCommand.NeedGeneralFilter;
                _generalList.ShowForSelect(candidates.ToArray(), SelectGenerals, mode);
                _updateHelp("请选择执行<color=green>" + TargetCommand.Order.Name + "</color>的武将");
                break;
            // 选择部队的元帅
            case CommandStep.SelectSelfLeaderForArmy:
                // leaderChosen is true when the leader can be chosen automatically: the only
                // general, or the king if he is in the group. In that case the step is skipped via
                // NextStep; otherwise the player picks the leader from the chosen generals.
                var leaderChosen = true;
                if (TargetCommand.TargetGenerals.Length == 1)
                {
                    TargetCommand.CurrentGeneral = TargetCommand.TargetGenerals[0];
                }
                else if (TargetCommand.TargetGenerals.Contains(king))
                {
                    TargetCommand.CurrentGeneral = king;
                }
                else
                {
                    leaderChosen = false;
                }
                if (!leaderChosen)
                {
                    _cityData.Hide();
                    _resourceSelect.Hide();
                    _generalDetails.Hide();
                    _order.DisableButtons(false);
                    _generalList.OrderProperty = TargetCommand.Order.MajorProperty;
                    _generalList.ShowForSelect(TargetCommand.TargetGenerals, SelectGenerals, GeneralSelectMode.Single);
                    _updateHelp("<color=orange>请选择部队的元帅</color>");
                }
                else
                {
                    NextStep(1);
                }
                break;
            // 选择命令的目标武将
            case CommandStep.SelectOtherGeneral:
                _cityData.Hide();
                _generalDetails.Hide();
                _order.DisableButtons(false);
                // Target generals from another city are listed by loyalty, ascending, rather than
                // by the order's main property.
                _generalList.OrderProperty = "Loyal";
                _generalList.OrderDesc = false;
                _generalList.Filter = TargetCommand.NeedGeneralFilter;
                _generalList.ShowForSelect(TargetCommand.TargetCity.GetGenerals(), SelectGenerals, GeneralSelectMode.Single);
                _updateHelp("请选择进行<color=green>" + TargetCommand.Order.Name + "</color>的武将");
                break;
            // 进行命令的目标城市
            case CommandStep.SelectOtherCity:
            case CommandStep.SelectAttackableCity:
            case CommandStep.SelectOtherKingdomCity:
            case CommandStep.SelectOtherKingdomConnectedCity:
            case CommandStep.SelectSelfCity:
            case CommandStep.SelectSelfConnectedCity:
            case CommandStep.SelectSelfCityWithoutSelf:
                // City-selection steps close all panels and hand control to the map, which carries
                // the command forward from there.
                Hide();
                _cities.StartSelectForCommand(TargetCommand);
                _updateHelp("请选择一个执行<color=green>" + TargetCommand.Order.Name + "</color>的城市");
                break;
            // 进行选择资金/粮草的计数
            case CommandStep.SelectGoldFood:
            case CommandStep.SelectGold:
            case CommandStep.SelectFood:
            case CommandStep.SelectTreasure:
            case CommandStep.SelectGoldFoodTreasure:
                _generalDetails.Hide();
                _generalList.Hide();
                _order.DisableButtons(false);
                _cityData.Show(_currentCity);
                _resourceSelect.ShowForResource(TargetCommand);
                _updateHelp("<color=orange>请选择命令需要的资源</color>");
                break;
            // 进行兵士招募的数目选择
            case CommandStep.SelectRecruiment:
                _generalDetails.Hide();
                _order.DisableButtons(false);
                _resourceSelect.ShowForRecruitment(TargetCommand);
                _updateHelp("<color=orange>请选择招募士兵的数量</color>");
                break;
            // 进行军队调动的武将配置
            case CommandStep.SelectSelfGeneralWithArmy:
                _cityData.Hide();
                _generalList.Filter = GeneralFilter.All;
                _generalList.OrderProperty = "Force";
                _generalList.ShowForArmyAdjustment(_currentCity, SelectGenerals);
                _updateHelp("<color=orange>请调整各武将的士兵数</color>");
                break;
            // 执行命令处理结果
            case CommandStep.SelectHandleResult:
                // Runs the command logic right away; a non-null `Result` shows the confirm dialog,
                // otherwise the flow continues with the next step.
                CommandLogic.Perform(TargetCommand);
                var done = TargetCommand.Result != null;
                // For order id 6, only a `GeneralResource` result counts as done, so any other
                // non-null result still moves to the next step.
                if (TargetCommand.Order.Id == 6)
                {
                    done = TargetCommand.Result is GeneralResource;
                }
                if (done)
                {
                    Hide();
                    _result.ShowCommandConfirm(TargetCommand, _main.PlayMyTurn);
                }
                else
                {
                    NextStep(1);
                }
                break;
            // 选择同盟的势力
            case CommandStep.SelectKingdom:
                _cityData.Hide();
                _generalDetails.Hide();
                _generalList.Hide();
                _order.Hide();
                _kingdomSelect.ShowForDiplomacy();
                _updateHelp("<color=orange>请选择同盟的势力</color>");
                break;
            case CommandStep.SelectAttorney:
                _cityData.Hide();
                _generalDetails.Hide();
                _generalList.Hide();
                _order.Hide();
                _attorney.Show(TargetCommand.CurrentCity);
                _updateHelp("<color=orange>请确认委任的设置</color>");
                break;
            // 选择装备购买
            case CommandStep.SelectEquipment:
                _cityData.Hide();
                _generalDetails.Hide();
                _generalList.Hide();
                _order.Hide();
                _equipmentSelect.SelectEquipment = SelectEquipment;
                _equipmentSelect.Show(EquipmentGainMethod.CityShop, TargetCommand.TargetEquipmentType, TargetCommand.CurrentCity, TargetCommand.CurrentGeneral);
                _updateHelp("<color=orange>请选择想要购买的装备</color>");
                break;
            // 交换装备
            case CommandStep.ExchangeEquipment:
                _cityData.Hide();
                _generalDetails.Hide();
                _generalList.Hide();
                _order.Hide();
                _equipmentExchange.Show(TargetCommand.CurrentGeneral, TargetCommand.TargetGeneral, ExchangeEquipment);
                _updateHelp("<color=orange>请交换武将的装备</color>");
                break;
            // 奇遇情节
            case CommandStep.Adventure:
                _cityData.Hide();
                _generalDetails.Hide();
                _generalList.Hide();
                _order.Hide();
                StartAdventureDuel();
                _updateHelp("<color=orange>奇遇的抉择</color>");
                break;
            // 是否开始攻城
            case CommandStep.SelectStartBattle:
                _result.Hide();
                // Against a city with kingdom id 0 no battle scene is loaded: the battle stored in
                // `Result` is finalized at once and the flow moves on.
                if (TargetCommand.TargetCity.KingdomId != 0)
                {
                    _main.ShowBattleScene();
                }
                else
                {
                    var battle = TargetCommand.Result as Battle;
                    BattleLogic.FinalizeBattle(battle);
                    NextStep(1);
                }
                break;
            // 命令确认
            case CommandStep.Confirmation:
                try
                {
                    // If preparation throws a `GameException`, the index is moved back one step
                    // and the error is shown as help text, while the current panels stay as they
                    // are.
                    CommandLogic.Prepare(TargetCommand);
                    Hide();
                    _result.ShowCommandConfirm(TargetCommand, _main.PlayMyTurn);
                }
                catch (GameException e)
                {
                    TargetCommand.CurrentStepIndex--;
                    _updateHelp("<color=red>" + e.Message + "</color>");
                }
                break;
            // 命令执行中
            case CommandStep.Processing:
                Hide();
                _result.ShowCommandProcessing(TargetCommand);
                break;
            // 命令执行结果
            case CommandStep.Result:
                // Panels are hidden first so the result dialog appears alone; a `GameException`
                // from `Perform` becomes the red result text instead of stopping the flow, and the
                // header is refreshed only when `Perform` succeeds.
                try
                {
                    Hide();
                    CommandLogic.Perform(TargetCommand);
                    _main.UpdateHeader();
                }
                catch (GameException e)
                {
                    TargetCommand.ResultDescription = UIHelper.Danger(e.Message);
                }
                _result.ShowCommandResult(TargetCommand);
                break;
            // Performs the command, then creates a save-slot selector under this object; choosing
            // a slot calls `_saveGamePlay`, which saves and advances.
            case CommandStep.Save:
                _result.Hide();
                CommandLogic.Perform(TargetCommand);
                var go = ObneLix.Instantiate<GameObject>("Title/palSave", transform);
                var save = go.GetComponent<SaveSelectController>();
                save.Show(SaveSelectController.Usage.Save, _saveGamePlay);
                break;
            case CommandStep.Exit:
                _result.Hide();
                // Leaves the game for the title scene without clearing `TargetCommand`.
                _main.ShowTitleScene();
                break;
            default:
                Debug.LogError("Unknown step: " + step);
                break;
        }
    }

    public void StartOrder(GameOrder order)
    {
        // A new command replaces any earlier one. If `Init` throws, the command stays assigned but
        // no step is shown, and the error appears in the help bar.
        TargetCommand = new Command(_currentCity, order);
        try
        {
            CommandLogic.Init(TargetCommand);
            NextStep();
        }
        catch (GameException e)
        {
            _updateHelp("<color=red>" + e.Message + "</color>");
        }
    }

    /// <summary>
    /// Every help message also registers `BackStep` as the action for clicking the help area.
    /// </summary>
    private void _updateHelp(string message)
    {
        _main.UpdateHelp(message, BackStep, true);
    }

    /// <summary>
    /// Public because it is handed to the save selector as a callback; it saves to the chosen slot
    /// index and continues the command.
    /// </summary>
    public void _saveGamePlay(int index)
    {
        GameData.SaveGamePlay(index);
        NextStep();
    }

    /// <summary>
    /// Callback from the equipment panel: it turns the equipment id into data, stores it on the
    /// command and advances.
    /// </summary>
    private void SelectEquipment(short id)
    {
        TargetCommand.TargetEquipment = GameData.GetEquipmentById(id);
        NextStep();
    }

    private void ExchangeEquipment(EquipmentExchangeMode mode)
    {
        TargetCommand.ExchangeEquipment = mode;
        NextStep();
    }

    /// <summary>
    /// Applies the adventure choice to the acting general and writes a confirmation question into
    /// the command's description before moving on.
    /// </summary>
    private void MakeAdventureChoice(AdventureChoice choice, short id)
    {
        Adventure.Choice(TargetCommand.CurrentGeneral, choice, id);
        TargetCommand.Description = string.Format("是否要让{0}进行{1}?", UIHelper.Success(TargetCommand.CurrentGeneral.Name), UIHelper.Warning(choice.GetDescription()));
        // Leaving (None) skips one step with NextStep(2); a choice goes to the very next step.
        if (choice == AdventureChoice.None)
        {
            NextStep(2);
        }
        else
        {
            NextStep();
        }
    }

    /// <summary>
    /// Callback for every general picker. In army adjustment the array is ignored and the flow just
    /// advances. Otherwise a null or empty selection leaves the step unchanged, and the first or
    /// all generals are stored depending on the step.
    /// </summary>
    private void SelectGenerals(General[] generals)
    {
        if (CurrentStep == CommandStep.SelectSelfGeneralWithArmy)
        {
            NextStep(1);
        }
        else if (generals != null && generals.Length > 0)
        {
            switch (CurrentStep)
            {
                // 选择执行命令的武将或部队的元帅
                case CommandStep.SelectSelfGeneral:
                case CommandStep.SelectSelfLeaderForArmy:
                    TargetCommand.CurrentGeneral = generals[0];
                    break;
                // 选择命令的目标武将
                case CommandStep.SelectSelfOtherGeneral:
                case CommandStep.SelectOtherGeneral:
                    TargetCommand.TargetGeneral = generals[0];
                    break;
                // 选择群体武将
                case CommandStep.SelectSelfGenerals:
                    TargetCommand.TargetGenerals = generals;
                    break;
            }
            NextStep();
        }
    }

    private void StartAdventureDuel()
    {
        // Both sides get an empty buff list, and the boolean differs between the player's general
        // and the adventure's general.
        var generalWrapper = new GeneralWrapper(TargetCommand.CurrentGeneral, new System.Collections.Generic.List<GeneralBuff>(), false);
        var adventureWrapper = new GeneralWrapper(Adventure.Current.AdventureGeneral, new System.Collections.Generic.List<GeneralBuff>(), true);
        generalWrapper.IsVisual = true;
        adventureWrapper.IsVisual = true;
        Duel.CreateDuel(generalWrapper, adventureWrapper);
        // `Main` is deactivated and passed along when the duel scene is added; the duel outcome
        // comes back through `ShowAdventure`.
        _main.gameObject.SetActive(false);
        AlleriaScene.AddScene("Duel", _main.gameObject);
    }

    public void ShowAdventure(General winner)
    {
        // Only a win by the acting general opens the adventure choices; any other winner skips one
        // step with `NextStep(2)`.
        if (winner == TargetCommand.CurrentGeneral)
        {
            _adventure.Show(TargetCommand.CurrentGeneral, TargetCommand.TargetGeneral, MakeAdventureChoice);
        }
        else
        {
            NextStep(2);
        }
    }
}
