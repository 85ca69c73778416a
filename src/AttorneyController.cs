/*
 * Edits the standing orders of the player's attorney for a city. Show recalculates the kingdom's
 * command total and loads the four command counters and three auto toggles from the shared
 * Attorney object. It also makes sure the operator is a general in this city. LateUpdate writes
 * the UI back into the Attorney every frame, so there is no separate save step. Confirm hands
 * control to the parent DominationController, which also supplies the general selector for
 * changing the operator.
 */
using System;
using System.Linq;
using Game;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;

public class AttorneyController : MonoBehaviour
{

    private DominationController _domination;
    public Vector2 ShowPosition = new Vector2(0, 10f);

    private Attorney _attorney;
    private Text _totalCommand;
    private Text _operatorName;
    private CounterController _farm, _commercial, _development, _antiDisaster;
    private Toggle _autoCure, _autoStudy, _autoRescruit;
    private Button _operator, _confirmBtn;
    private Image _operatorFace;

    private void Awake()
    {
        var play = GameData.CurrentPlay;
        // The same Attorney instance from the current play is edited across every showing of the
        // panel.
        this._attorney = play.Attornery;

        this._totalCommand = transform.Find("TotalCommand").GetComponent<Text>();
        this._farm = transform.Find("Farm/Counter").GetComponent<CounterController>();
        this._commercial = transform.Find("Commercial/Counter").GetComponent<CounterController>();
        this._development = transform.Find("Development/Counter").GetComponent<CounterController>();
        this._antiDisaster = transform.Find("AntiDisaster/Counter").GetComponent<CounterController>();
        this._autoCure = transform.Find("AutoCure").GetComponent<Toggle>();
        this._autoStudy = transform.Find("AutoStudy").GetComponent<Toggle>();
        this._autoRescruit = transform.Find("AutoRecruit").GetComponent<Toggle>();
        this._confirmBtn = transform.Find("Confirm").GetComponent<Button>();

        _operator = transform.Find("Operator").GetComponent<Button>();
        _operatorName = _operator.transform.Find("Text").GetComponent<Text>();
        _operatorFace = _operator.transform.Find("Face").GetComponent<Image>();

        _confirmBtn.onClick.AddListener(_confirm);
        _operator.onClick.AddListener(SelectOperator);
        // The parent DominationController is needed for both NextStep and GeneralSelect.
        _domination = GetComponentInParent<DominationController>();
    }

    private City _currentCity;
    public void Show(City currentCity)
    {
        this._currentCity = currentCity;
        // The total is recalculated from the player's kingdom on every Show, not kept from the
        // last one.
        _attorney.TotalCommand = KingdomLogic.GetCommandCount(GameData.CurrentPlay.PlayerKingdom);
        // It is re-enabled here because _confirm disables it after each use.
        _confirmBtn.interactable = true;
        _totalCommand.text = _attorney.TotalCommand.ToString();
        _farm.CurrentValue = _attorney.FarmCommand;
        _commercial.CurrentValue = _attorney.CommerialCommand;
        _development.CurrentValue = _attorney.DevelopmentCommand;
        _antiDisaster.CurrentValue = _attorney.AntiDisasterCommand;
        // A counter can rise only while the attorney still has commands left. LateUpdate pushes
        // counter values into the Attorney each frame, so LeftCommand follows the last edits.
        _farm.OnAdd = _commercial.OnAdd = _development.OnAdd = _antiDisaster.OnAdd = () => _attorney.LeftCommand > 0;
        var hasHospital = currentCity.HasMarket(CityMarket.Hospital);
        var hasSchool = currentCity.HasMarket(CityMarket.School);
        // Saved auto flags are cleared for a city without the needed building. For example,
        // AutoCure that was on turns off in a city with no hospital, and its toggle is then
        // locked.
        _attorney.AutoCure &= hasHospital;
        _attorney.AutoStudy &= hasSchool;
        _autoCure.interactable = hasHospital;
        _autoStudy.interactable = hasSchool;
        _autoCure.isOn = _attorney.AutoCure;
        _autoStudy.isOn = _attorney.AutoStudy;
        _autoRescruit.isOn = _attorney.AutoRecruit;

        var op = GameData.GetGeneralById(_attorney.OperatorId);
        // A stored operator that no longer exists or is in another city is replaced by the city
        // leader, and that choice is saved at once.
        if (op == null || op.CityId != currentCity.Id)
        {
            op = currentCity.GetLeader();
            _attorney.OperatorId = op.Id;
        }
        ShowOperator(op);

        UIHelper.MoveIn(this.gameObject, ShowPosition, Vector2.down);
    }

    public void Hide()
    {
        UIHelper.MoveOut(this.gameObject, Vector2.up, true);
    }

    /// <summary>
    /// This runs every frame while the panel is active, so the Attorney always matches the counters
    /// and toggles.
    /// </summary>
    private void LateUpdate()
    {
        _attorney.FarmCommand = _farm.CurrentValue;
        _attorney.CommerialCommand = _commercial.CurrentValue;
        _attorney.DevelopmentCommand = _development.CurrentValue;
        _attorney.AntiDisasterCommand = _antiDisaster.CurrentValue;
        _attorney.AutoCure = _autoCure.isOn;
        _attorney.AutoStudy = _autoStudy.isOn;
        _attorney.AutoRecruit = _autoRescruit.isOn;
        // The remaining command count is looked up and redrawn each frame from the values just
        // written.
        transform.Find("Search/Count").GetComponent<Text>().text = _attorney.LeftCommand.ToString();
    }

    private void _confirm()
    {
        // Disabling the button stops a second NextStep call before the panel is gone.
        _confirmBtn.interactable = false;
        _domination.NextStep(1);
    }

    
    private void SelectOperator()
    {
        // The current operator is left out of the list, so a city with only that general makes the
        // button do nothing.
        var generals = _currentCity.GetGenerals().Where(g => g.Id != _attorney.OperatorId).ToArray();
        if (generals.Length == 0)
            return;
        _domination.GeneralSelect.Filter = GeneralFilter.All;
        _domination.GeneralSelect.ShowForSelect(generals, SelectGeneral, GeneralSelectMode.Single, 10, 1);
    }

    private void SelectGeneral(General[] generals)
    {
        // The selector runs in single-select mode, so only the first entry is used.
        var g = generals[0];
        _attorney.OperatorId = g.Id;
        ShowOperator(g);
    }

    private void ShowOperator(General op)
    {
        _operatorName.text = op.Name;
        _operatorFace.sprite = ResourceHelper.GetGeneralImage(op);
    }

}
