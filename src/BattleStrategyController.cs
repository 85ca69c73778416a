/*
 * Offers the selected army's general's strategies as a sliding panel of buttons, and turns a click
 * into either an ambush confirmation or a target range selection. Each child button's name must be
 * the prefix followed by the integer value of a BattleStrategy, because Show and the click handler
 * both parse it.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Logic;
using Game.Data;
using System.Linq;
using Game.Core;
using UnityEngine.EventSystems;

/// <summary>
/// 战斗地图计策选择
/// </summary>
public class BattleStrategyController : MonoBehaviour
{
    private const string NAME_PREFIX = "Strategy";
    public Vector2 DisplayPostion;

    void Awake()
    {
        this.gameObject.SetActive(false);
        foreach (Transform child in transform)
        {
            // Every child is expected to carry a Button. They all share one handler, which
            // identifies the clicked child by its name.
            child.GetComponent<Button>().onClick.AddListener(_useStrategy);
        }
    }

    public void Show()
    {
        UIHelper.MoveIn(this.gameObject, DisplayPostion, Vector2.down);
        var army = BattleLogic.GetSelectedBattleArmy();
        var strategies = CoreMethod.Battle_GetStrategiesByGeneral(army.General);
        foreach (Transform child in transform)
        {
            // A child named "Strategy3" maps to (BattleStrategy)3; a name without a number after
            // the prefix makes int.Parse throw.
            var strategy = (BattleStrategy)int.Parse(child.name.Substring(NAME_PREFIX.Length));
            child.gameObject.SetActive(strategies.Contains(strategy));
        }
    }

    public void Hide()
    {
        UIHelper.MoveOut(this.gameObject, Vector2.up, true);
    }

    #region Private Methods

    private void _useStrategy()
    {
        this.gameObject.SetActive(false);
        // The listener receives no arguments, so the clicked button is taken from the event
        // system's current selection.
        var btn = EventSystem.current.currentSelectedGameObject;
        var strategy = (BattleStrategy)int.Parse(btn.name.Substring(NAME_PREFIX.Length));
        // Stored before branching, so it is set on both the ambush path and the range path.
        BattleStrategyLogic.CurrentStrategy = strategy;
        if (strategy == BattleStrategy.Ambush)
        {
            var fromArmy = BattleLogic.GetSelectedBattleArmy();
            // Ambush uses the selected army as both source and target, so it skips range selection
            // and goes straight to confirmation when usable.
            if (BattleStrategyLogic.CheckStrategyUsable(fromArmy, fromArmy, strategy))
            {
                BattleInstance.ShowCommandConfirm(fromArmy);
            }
            else
            {
                BattleInstance.ShowOnlyMessage(UIHelper.Warning("无法在当前地形释放或兵力不足."));
            }
        }
        else
        {
            BattleInstance.ShowStrategyRangeSelection();
        }
    }
    #endregion
}
