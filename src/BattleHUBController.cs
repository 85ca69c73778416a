/*
 * Refreshes a battle status panel with the date, action points, food and gold of the side whose
 * turn it is. It also moves the panel left or right depending on where the battlefield is
 * scrolled.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Data;
using Game.Logic;

/// <summary>
/// 战斗信息显示脚本
/// </summary>
public class BattleHUBController : MonoBehaviour {

    private const float UPDATE_TIME = 0.2f;
    /// <summary>
    /// Seconds since the last text refresh. It is reset to zero rather than reduced, so any time
    /// past UPDATE_TIME is dropped.
    /// </summary>
    private float _updateTimer;

    void LateUpdate()
    {
        _updateTimer += Time.deltaTime;
        if (_updateTimer > UPDATE_TIME)
        {
            BattleSide side = BattleLogic.GetCurrentSide();
            BattleCorps corps = BattleLogic.Current.GetCorpsBySide(side);
            BattleArmy army = BattleLogic.GetSelectedBattleArmy();            
            this.transform.Find("txtDate").GetComponent<Text>().text = BattleLogic.Current.Date + " 日";
            // Shows the selected army's points before the corps total, as in "机 3/12", or only the
            // corps total when no army is selected.
            this.transform.Find("txtAction").GetComponent<Text>().text = "机 " + (army != null ? army.ActionPoint + "/" : string.Empty) + corps.ActionPoint;
            this.transform.Find("txtFood").GetComponent<Text>().text = "米 " + corps.Food;
            this.transform.Find("txtGold").GetComponent<Text>().text = "金 " + corps.Gold;
            _updateTimer = 0f;
        }
        // Runs every frame, unlike the text refresh. When the battlefield's local x is below 400
        // the panel sits at x -352, otherwise at 322.
        float battleFieldX = BattleInstance.BattleField.localPosition.x;
        this.transform.localPosition = new Vector2(battleFieldX < 400f ? -352 : 322, transform.localPosition.y);
    }
}
