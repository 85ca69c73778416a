/*
 * Shows a paged list of generals, filtered by Filter and sorted by OrderProperty, for three uses:
 * picking one general, picking between a minimum and maximum number, or setting each general's
 * troops against a city's Redif pool with sliders. ShowForSelect resets the state and must run
 * before the page, confirm and slider handlers, which read the filtered list, the mode and the id
 * list it sets. Selections are kept as general ids so they survive the button rebuild that every
 * page change performs. confirmSelect hides the panel before resolving those ids and passing the
 * generals to the caller's callback.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using Game;
using Game.Data;
using System.Linq;
using Game.Core;
using UnityEngine.EventSystems;
using Game.Logic;
using System.Collections.Generic;

/// <summary>
/// 武将选择界面Controller
/// </summary>
public class GeneralSelectController : MonoBehaviour
{
    private const string GENERAL_PREFIX = "general";
    public Vector2 ShowPosition = new Vector2(0, 10);
    public bool OrderDesc;
    /// <summary>
    /// Must match one of the names tested in _orderGeneras exactly; any other value leaves the
    /// filtered order unchanged.
    /// </summary>
    public string OrderProperty = "Loyal";
    public GeneralFilter Filter;

    #region Private Fields

    private GeneralSelectMode _selectMode;
    /// <summary>
    /// Position of the first row. Each following row is ITEM_HEIGHT lower, so with 10 rows the last
    /// sits at y 133 - 30·9 = -137.
    /// </summary>
    private Vector2 _topPoint = new Vector2(8.5f, 133f);
    private const int PAGE_SIZE = 10;
    private const float ITEM_HEIGHT = 30;
    private int _pageIndex;
    private Transform _prev, _next, _confirm;
    private Transform _imgRedif;
    /// <summary>
    /// Used by the click and confirm checks only in Multiple mode: a new pick beyond _maxCount is
    /// ignored, and confirm stays disabled below _minCount.
    /// </summary>
    private int _maxCount, _minCount;
    private List<short> _selectGeneralIds;
    /// <summary>
    /// Only set by ShowForArmyAdjustment. The troop slider callback draws from and returns troops
    /// to its Redif.
    /// </summary>
    private City _currentCity;
    private General[] _displayGenerals;
    /// <summary>
    /// Buttons of the page currently shown, destroyed and replaced on every page build.
    /// </summary>
    private GameObject[] _btnGenerals;
    private Action<General[]> _onSelect;
    #endregion

    #region Public Methods
    void Awake()
    {
        this.Filter = GeneralFilter.All;
        this._selectMode = GeneralSelectMode.Single;
        this._prev = transform.Find("Prev");
        this._next = transform.Find("Next");
        this._confirm = transform.Find("Confirm");
        _prev.GetComponent<Button>().onClick.AddListener(prevPage);
        _next.GetComponent<Button>().onClick.AddListener(nextPage);
        _confirm.GetComponent<Button>().onClick.AddListener(confirmSelect);
        this._imgRedif = transform.Find("imgRedif");
        // Starts hidden; ShowForSelect slides it in.
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// 显示选择武将界面
    /// </summary>
    /// <param name="generals">要显示的武将</param>
    /// <param name="onSelect">选中武将后的回调</param>
    /// <param name="mode">武将选择模式</param>
    /// <param name="max">武将可选的最大数</param>
    /// <param name="min">武将可选的最小数</param>
    public void ShowForSelect(General[] generals, Action<General[]> onSelect, GeneralSelectMode mode = GeneralSelectMode.Single, int max = PAGE_SIZE, int min = 1)
    {
        // A null or empty list never shows the panel. The callback gets an empty array instead of
        // null, so callers can read Length without a check.
        if (generals == null || generals.Length == 0)
        {
            //如果列表无武将则不显示,直接回调null
            if (onSelect != null)
            {
                onSelect(new General[0]);//防止报错
            }
            return;
        }
        UIHelper.MoveIn(this.gameObject, ShowPosition, Vector2.down);
        _maxCount = max;
        _minCount = min;
        this._selectMode = mode;
        this._onSelect = onSelect;
        this._selectGeneralIds = new List<short>();
        // Filtering and sorting happen once per show, so changing Filter, OrderProperty or
        // OrderDesc afterwards only affects the next show.
        this._displayGenerals = GeneralLogic.FilterGenerals(generals, this.Filter);
        _orderGeneras();
        // Paging buttons appear only when there is more than one page, that is, 11 or more
        // generals.
        this._prev.gameObject.SetActive(_displayGenerals.Length > PAGE_SIZE);
        this._next.gameObject.SetActive(_displayGenerals.Length > PAGE_SIZE);
        this._pageIndex = 0;
        this._confirm.gameObject.SetActive(_selectMode != GeneralSelectMode.Single);                    //单个武将选择界面,无需确认
        bool adjust = _selectMode == GeneralSelectMode.ArmyAdjust;
        _imgRedif.gameObject.SetActive(adjust);
        if (adjust)
        {
            // Shows the city's pool before any slider moves it.
            _updateRedif();
        }
        this._addGeneralButtons();
    }

    /// <summary>
    /// 显示武将编成界面
    /// </summary>
    /// <param name="city">城市</param>
    /// <param name="onSelect">确认编成后的回调</param>
    public void ShowForArmyAdjustment(City city, Action<General[]> onSelect)
    {
        this._currentCity = city;
        ShowForSelect(_currentCity.GetGenerals(), onSelect, GeneralSelectMode.ArmyAdjust, PAGE_SIZE, 1);
    }

    #endregion

    public void Hide()
    {
        _clearAllButtons();
        this.gameObject.SetActive(false);
    }

    #region Private Methods

    /// <summary>
    /// 添加武将按键
    /// </summary>
    private void _addGeneralButtons()
    {
        _clearAllButtons();
        bool adjust = _selectMode == GeneralSelectMode.ArmyAdjust;
        // Page index 1 of 23 generals takes items 10 to 19; index 2 takes the last 3.
        var pageGenarals = _displayGenerals.Skip(_pageIndex * PAGE_SIZE).Take(PAGE_SIZE).ToArray();
        this._btnGenerals = new GameObject[pageGenarals.Length];
        for (int i = 0; i < pageGenarals.Length; i++)
        {
            var general = pageGenarals[i];
            var btn = ObneLix.Instantiate<GameObject>("Main/btnGeneral", this.transform,
            new Vector2(_topPoint.x, _topPoint.y - ITEM_HEIGHT * i), true, true);
            btn.name = GENERAL_PREFIX + pageGenarals[i].Id;
            btn.transform.Find("Face").GetComponent<Image>().sprite = ResourceHelper.GetGeneralImage(general);
            btn.transform.Find("txtName").GetComponent<Text>().text = "<color=lime>" + general.Name + "</color>";
            btn.transform.Find("txtLevel").GetComponent<Text>().text = general.Level.ToString();
            btn.transform.Find("txtStamina").GetComponent<Text>().text = UIHelper.FormatStamina(general.CurrentStamina, general.Stamina);
            btn.transform.Find("txtForce").GetComponent<Text>().text = UIHelper.FormatProperty(general.Force);
            btn.transform.Find("txtIntelligence").GetComponent<Text>().text = UIHelper.FormatProperty(general.Intelligence);
            btn.transform.Find("txtMorality").GetComponent<Text>().text = UIHelper.FormatProperty(general.Morality);
            // A loyalty of exactly 100 is shown as "--" instead of a formatted number.
            btn.transform.Find("txtLoyal").GetComponent<Text>().text = general.Loyal == 100 ? "--" : UIHelper.FormatProperty(general.Loyal);
            btn.transform.Find("txtActivity").GetComponent<Text>().text = general.Activity.ToString();
            btn.transform.Find("txtArmy").GetComponent<Text>().text = general.Army.ToString();
            btn.transform.Find("txtAramyType").GetComponent<Text>().text = general.ArmyType.GetDescription();
            btn.GetComponent<Button>().onClick.AddListener(_selectGeneral);
            // Only Multiple mode restores marks from the id list. Single confirms on the first
            // click and ArmyAdjust rows are not clickable, so those rows start unmarked.
            if (_selectMode == GeneralSelectMode.Multiple)
            {
                _markButtonSelected(btn, _selectGeneralIds.Contains(general.Id));
            }
            else
            {
                _markButtonSelected(btn, false);
            }
            btn.transform.Find("txtArmy").gameObject.SetActive(!adjust);
            // In adjust mode the row itself is disabled and its slider replaces the troop text.
            // Troop changes therefore happen only through _changeGeneralArmy and are written
            // straight to the General and the city, not on confirm.
            btn.GetComponent<Button>().interactable = !adjust;
            btn.transform.Find("sliderInt").gameObject.SetActive(adjust);
            if (adjust)
            {
                var sliderInt = btn.transform.Find("sliderInt").GetComponent<SliderBar>();
                // The slider starts at the general's current troops, and its callback receives the
                // general through Data to write the new value back.
                sliderInt.Step = GameParams.GENERAL_UNIT_AMOUNT;
                sliderInt.MaxValue = GameParams.GENERAL_MAX_ARMY;
                sliderInt.CurrentValue = general.Army;
                sliderInt.MinValue = 0;
                sliderInt.ValueChange = _changeGeneralArmy;
                sliderInt.Data = general;
            }
            _btnGenerals[i] = btn;
        }
        // Single and ArmyAdjust always allow confirm. Multiple needs at least _minCount ids, which
        // may include ones picked on other pages.
        this._confirm.GetComponent<Button>().interactable = (_selectMode != GeneralSelectMode.Multiple || _selectGeneralIds.Count >= _minCount);
        this._prev.GetComponent<Button>().interactable = _pageIndex > 0;
        // With 23 generals, page index 2 gives 30 < 23, which is false, so Next is disabled on the
        // last page. Prev is disabled on the first, which keeps _pageIndex in range.
        this._next.GetComponent<Button>().interactable = ((_pageIndex + 1) * PAGE_SIZE) < _displayGenerals.Length;
    }

    #region Button Click Event Handler

    /// <summary>
    /// 武将选择,翻页按钮触发
    /// </summary>
    private void prevPage()
    {
        _pageIndex--;
        this._addGeneralButtons();
    }

    /// <summary>
    /// 武将选择,翻页按钮触发
    /// </summary>
    private void nextPage()
    {
        _pageIndex++;
        this._addGeneralButtons();
    }

    /// <summary>
    /// 武将选择,确定按钮触发
    /// </summary>
    private void confirmSelect()
    {
        // Hiding first destroys the page buttons. The ids are then resolved from GameData in the
        // order they were picked.
        this.Hide();
        var selectedGenerals = _selectGeneralIds.Select(id => GameData.GetGeneralById(id)).ToArray();
        if (_onSelect != null)
        {
            _onSelect(selectedGenerals);
        }
    }

    #endregion

    /// <summary>
    /// 清除所有武将按钮
    /// </summary>
    private void _clearAllButtons()
    {
        // The null check covers the first build, before any page has been created.
        for (int i = 0; _btnGenerals != null && i < _btnGenerals.Length; i++)
        {
            GameObject.DestroyObject(this._btnGenerals[i]);
        }
    }
    /// <summary>
    /// 武将选择按钮触发
    /// </summary>
    private void _selectGeneral()
    {
        // The listener takes no arguments, so the clicked row is read from the event system's
        // current selection.
        GameObject btn = EventSystem.current.currentSelectedGameObject;
        // The button's name carries the officer id after the "general" prefix, so renaming buttons
        // in _addGeneralButtons or the prefab breaks this parse.
        short generlId = short.Parse(btn.name.Substring(GENERAL_PREFIX.Length));
        // In Multiple mode a click toggles the id, and a new id beyond _maxCount is dropped. For
        // example, with a max of 3 and three already picked, a fourth click leaves that row
        // unmarked.
        if (_selectMode == GeneralSelectMode.Multiple)
        {
            if (_selectGeneralIds.Contains(generlId))
            {
                _selectGeneralIds.Remove(generlId);
            }
            else if (_selectGeneralIds.Count < _maxCount)
            {
                _selectGeneralIds.Add(generlId);
            }
            _markButtonSelected(btn, _selectGeneralIds.Contains(generlId));
            this._confirm.GetComponent<Button>().interactable = _selectGeneralIds.Count >= _minCount;
        }
        else if (_selectMode == GeneralSelectMode.Single)
        {
            // Single mode keeps only this id and confirms right away, which is why its confirm
            // button is hidden.
            _selectGeneralIds.Clear();
            _selectGeneralIds.Add(generlId);
            confirmSelect();
        }
    }

    /// <summary>
    /// 按钮被选中时进行标记
    /// </summary>
    /// <param name="button">按钮</param>
    /// <param name="select">选中与否</param>
    private void _markButtonSelected(GameObject button, bool select)
    {
        button.transform.Find("imgSelected").gameObject.SetActive(select);
    }

    /// <summary>
    /// 修改兵力改变时更新远程兵力
    /// </summary>
    private void _updateRedif()
    {
        // Without a city there is no pool to show, and the text is left as it is.
        if (_currentCity != null)
        {
            _imgRedif.Find("txtRedif").GetComponent<Text>().text = _currentCity.Redif.ToString();
        }
    }

    /// <summary>
    /// 改变武将兵力回调
    /// </summary>
    /// <param name="source">触发滚动条</param>
    /// <param name="oldValue">改变前兵力</param>
    /// <param name="newValue">改变后兵力</param>
    /// <returns>改变一定需要兵力后的兵力</returns>
    private int _changeGeneralArmy(SliderBar source, int oldValue, int newValue)
    {
        // A positive delta takes troops from the city pool; a negative one returns them.
        int deltaArmy = newValue - oldValue;
        // The whole change fits. For example, Redif 500 with troops going from 1000 to 1400 leaves
        // Redif at 100.
        if (_currentCity.Redif - deltaArmy >= 0)
        {
            _currentCity.Redif -= deltaArmy;
            (source.Data as General).Army = newValue;
            _updateRedif();
            return newValue;
        }
        else if (_currentCity.Redif > 0)
        {
            // Only part fits. With Redif 500 and troops going from 1000 to 2000, the general gets
            // 1500, the pool drops to 0, and 1500 is returned for the slider to show.
            int canDistributed = oldValue + _currentCity.Redif;
            (source.Data as General).Army = canDistributed;
            _currentCity.Redif = 0;
            _updateRedif();
            return canDistributed;
        }
        else
        {
            // An empty pool refuses any increase, and the slider keeps its old value.
            return oldValue;
        }
    }

    /// <summary>
    /// Sorts _displayGenerals by the property named in OrderProperty. The checks are mutually
    /// exclusive, so at most one sort runs, and LINQ ordering is stable, so ties keep their
    /// filtered order.
    /// </summary>
    private void _orderGeneras()
    {
        if (_displayGenerals == null)
        {
            return;
        }
        if (OrderProperty == "Force")
        {
            _displayGenerals = (OrderDesc ? _displayGenerals.OrderByDescending(g => g.Force) : _displayGenerals.OrderBy(g => g.Force)).ToArray();
        }
        if (OrderProperty == "Intelligence")
        {
            _displayGenerals = (OrderDesc ? _displayGenerals.OrderByDescending(g => g.Intelligence) : _displayGenerals.OrderBy(g => g.Intelligence)).ToArray();
        }
        if (OrderProperty == "Morality")
        {
            _displayGenerals = (OrderDesc ? _displayGenerals.OrderByDescending(g => g.Morality) : _displayGenerals.OrderBy(g => g.Morality)).ToArray();
        }
        if (OrderProperty == "Loyal")
        {
            _displayGenerals = (OrderDesc ? _displayGenerals.OrderByDescending(g => g.Loyal) : _displayGenerals.OrderBy(g => g.Loyal)).ToArray();
        }
        if (OrderProperty == "Level")
        {
            _displayGenerals = (OrderDesc ? _displayGenerals.OrderByDescending(g => g.Level) : _displayGenerals.OrderBy(g => g.Level)).ToArray();
        }
        if (OrderProperty == "Army")
        {
            _displayGenerals = (OrderDesc ? _displayGenerals.OrderByDescending(g => g.Army) : _displayGenerals.OrderBy(g => g.Army)).ToArray();
        }
        if (OrderProperty == "Score")
        {
            _displayGenerals = (OrderDesc ? _displayGenerals.OrderByDescending(g => g.Score) : _displayGenerals.OrderBy(g => g.Score)).ToArray();
        }
        if (OrderProperty == "Military")
        {
            _displayGenerals = (OrderDesc ? _displayGenerals.OrderByDescending(g => g.MilitaryScore) : _displayGenerals.OrderBy(g => g.MilitaryScore)).ToArray();
        }
        if (OrderProperty == "CurrentStamina")
        {
            _displayGenerals = (OrderDesc ? _displayGenerals.OrderByDescending(g => g.CurrentStamina) : _displayGenerals.OrderBy(g => g.CurrentStamina)).ToArray();
        }
    }
    #endregion
}
