/*
 * Builds one to three resource slider rows for a command step, lets the player pick amounts, and
 * writes them back on confirm. ShowForRecruitment and ShowForResource keep the command, set the
 * prompt text, put slider prefabs into _scrollerBars at fixed indices and slide the panel in.
 * ConfirmSelect picks the indices to read by the command's CurrentStep, writes the values into the
 * DominationController's TargetCommand and moves it on one step. Hide destroys the sliders. The
 * show and confirm code must agree on the layout: gold at 0, food at 1 and treasure at 2 where
 * present, otherwise a single slider at 0.
 */
using Game;
using Game.Core;
using Game.Data;
using Game.Logic;
using System;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// 资源选择器控制器
/// </summary>
public class ResourceSelectController : MonoBehaviour
{
    #region 字段

    /// <summary>
    /// 要显示的文字
    /// </summary>
    private Text _description;

    /// <summary>
    /// The command whose CurrentStep decides which slider layout ConfirmSelect expects.
    /// </summary>
    private Command _currentCommand;
    /// <summary>
    /// Filled by _addResourceSlider at the given index; each show branch sets the array length
    /// before adding sliders.
    /// </summary>
    private GameObject[] _scrollerBars;
    /// <summary>
    /// ConfirmSelect writes into this controller's TargetCommand, not into _currentCommand.
    /// </summary>
    private DominationController _domination;


    /// <summary>
    /// 面板出现的位置
    /// </summary>
    public Vector2 ShowPosition = new Vector2(80, 32);

    #endregion


    #region Unity回调方法

    public void Awake()
    {
        _domination = GetComponentInParent<DominationController>();
        // Looked up in Awake, before any slider row exists as a child, so it finds a Text that is
        // already in the panel.
        _description = transform.GetComponentInChildren<Text>();
    }

    #endregion


    #region 方法

    /// <summary>
    /// 为招募资源
    /// </summary>
    public void ShowForRecruitment(Command command)
    {
        //如果已经显示,则不变
        if (gameObject.activeSelf)
            return;

        _currentCommand = command;
        // A positive gap adds the orange line with that count; zero or negative adds the red line
        // instead.
        var gap = CoreMethod.City_NeedArmy(command.CurrentCity);

        _description.text = string.Format("20金100兵 最多可招募<color=lime>{0}</color>兵", command.NeedArmy);
        if (gap > 0)
        {
            _description.text += string.Format("\n<color=orange>满编还需要招{0}兵</color>", gap);
        }
        else
        {
            _description.text += "\n<color=red>该城市的兵力已经满编</color>";
        }
        // Recruitment has a single slider at index 0, capped at command.NeedArmy and stepping by
        // GameParams.GENERAL_UNIT_AMOUNT.
        _scrollerBars = new GameObject[1];
        //兵
        _addResourceSlider(new Vector3(0, 0), 0, "招兵", command.NeedArmy, GameParams.GENERAL_UNIT_AMOUNT);

        UIHelper.MoveIn(gameObject, ShowPosition, Vector2.left);
    }

    /// <summary>
    /// 为军师策资源
    /// </summary>
    public void ShowForResource(Command command)
    {
        //如果已经显示,则不变
        if (gameObject.activeSelf)
            return;

        _currentCommand = command;

        // The step branches are separate ifs. A step matching none of them leaves the text and
        // _scrollerBars as they were and still slides the panel in.
        if (_currentCommand.CurrentStep == CommandStep.SelectFood)
        {
            _description.text = string.Format("请选择<color=lime>{0}</color>需要的米", command.Order.Name);

            _scrollerBars = new GameObject[1];

            _addResourceSlider(new Vector3(0, 0), 0, "米", command.CurrentCity.Food, 10);
        }

        if (_currentCommand.CurrentStep == CommandStep.SelectGold)
        {
            _description.text = string.Format("请选择<color=lime>{0}</color>需要的金", command.Order.Name);

            _scrollerBars = new GameObject[1];

            // For order Id 27 the cap is the smaller of the city's gold and
            // GameParams.GENERAL_AWARD_MAX_GOLD; for any other order it is all of the city's gold.
            int maxValue = command.Order.Id == 27 ? GameMath.Min(command.CurrentCity.Gold, GameParams.GENERAL_AWARD_MAX_GOLD) : command.CurrentCity.Gold;
            _addResourceSlider(new Vector3(0, 0), 0, "金", maxValue, 10);
        }

        if (_currentCommand.CurrentStep == CommandStep.SelectTreasure)
        {
            _description.text = string.Format("请选择<color=lime>{0}</color>需要的宝", command.Order.Name);
            _scrollerBars = new GameObject[1];

            // Same rule for treasure with order Id 28 and GameParams.GENERAL_AWARD_MAX_TREASURE;
            // treasure steps by 1, not 10.
            int maxValue = command.Order.Id == 28 ? GameMath.Min(command.CurrentCity.Treasure, GameParams.GENERAL_AWARD_MAX_TREASURE) : command.CurrentCity.Treasure;
            _addResourceSlider(new Vector3(0, 0), 0, "宝", maxValue, 1);
        }

        if (_currentCommand.CurrentStep == CommandStep.SelectGoldFood)
        {
            _description.text = string.Format("请选择<color=lime>{0}</color>需要的金和米", command.Order.Name);
            // This extra warning line is added only for order Id 8.
            if (command.Order.Id == 8) _description.text += "\n<color=red>弓兵射一箭需要一金，请根据兵力准备</color>";
            _scrollerBars = new GameObject[2];
            //金米
            _addResourceSlider(new Vector3(0, -32), 0, "金", command.CurrentCity.Gold, 10);
            _addResourceSlider(new Vector3(0, 18), 1, "米", command.CurrentCity.Food, 10);
        }

        if (_currentCommand.CurrentStep == CommandStep.SelectGoldFoodTreasure)
        {
            _description.text = string.Format("请选择<color=lime>{0}</color>需要的金,米,宝", command.Order.Name);
            _scrollerBars = new GameObject[3];
            //金米宝
            _addResourceSlider(new Vector3(0, -45), 0, "金", command.CurrentCity.Gold, 10);
            _addResourceSlider(new Vector3(0, 0), 1, "米", command.CurrentCity.Food, 10);
            _addResourceSlider(new Vector3(0, 45), 2, "宝", command.CurrentCity.Treasure, 1);
        }

        UIHelper.MoveIn(gameObject, ShowPosition, Vector2.left);
    }

    /// <summary>
    /// Instantiates the slider prefab under this panel and sets it up with the label, max, step and
    /// 0. The caller must already have sized _scrollerBars to cover the index.
    /// </summary>
    private void _addResourceSlider(Vector3 positon, int index, string name, int max, int step)
    {

        GameObject sliderObj = ObneLix.Instantiate<GameObject>("Main/objResourceSelect", //路径
            transform,                                    //父物体
            positon, true, true);       //位置

        sliderObj.GetComponent<ResourceSelect>().ShowResourceSelect(name, max, step, 0);
        _scrollerBars[index] = sliderObj;
    }

    private int _getSliderValueByIndex(int index)
    {
        // Reads the SliderBar on the row's "sliderInt" child, so values are taken at confirm time
        // rather than tracked while the player drags.
        return _scrollerBars[index].transform.Find("sliderInt").GetComponent<SliderBar>().CurrentValue;
    }


    /// <summary>
    /// 确认选择
    /// </summary>
    public void ConfirmSelect()
    {
        if (_currentCommand.CurrentStep == CommandStep.SelectRecruiment)
        {
            // The recruitment step takes NeedArmy from its only slider.
            _domination.TargetCommand.NeedArmy = _getSliderValueByIndex(0);
        }
        if (_currentCommand.CurrentStep == CommandStep.SelectFood)
        {
            _domination.TargetCommand.NeedFood = _getSliderValueByIndex(0);
        }
        if (_currentCommand.CurrentStep == CommandStep.SelectGold)
        {
            _domination.TargetCommand.NeedGold = _getSliderValueByIndex(0);
        }
        if (_currentCommand.CurrentStep == CommandStep.SelectTreasure)
        {
            _domination.TargetCommand.NeedTreasure = _getSliderValueByIndex(0);
        }
        // Both multi-resource steps share the gold and food reads; the three-slider step reads
        // treasure separately below.
        if (_currentCommand.CurrentStep == CommandStep.SelectGoldFood || _currentCommand.CurrentStep == CommandStep.SelectGoldFoodTreasure)
        {
            _domination.TargetCommand.NeedGold = _getSliderValueByIndex(0);
            _domination.TargetCommand.NeedFood = _getSliderValueByIndex(1);
        }

        if (_currentCommand.CurrentStep == CommandStep.SelectGoldFoodTreasure)
        {
            _domination.TargetCommand.NeedTreasure = _getSliderValueByIndex(2);
        }

        // Advances only after all values are written; the panel is not hidden here.
        _domination.NextStep(1);
    }

    /// <summary>
    /// 隐藏资源选择面板
    /// </summary>
    public void Hide()
    {
        // Destroys the slider rows but keeps the array; the next show replaces it.
        if (_scrollerBars != null)
            foreach (var scroller in _scrollerBars)
                UnityEngine.Object.DestroyObject(scroller);
        UIHelper.MoveOut(gameObject, Vector2.right);
    }

    #endregion
}
