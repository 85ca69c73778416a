/*
 * Fills a popup with each side's battle results and returns to the main scene when Close is
 * pressed. Show places the popup, scales it in and binds the attacker and defender panels from
 * BattleLogic.Current. Closing sets the play status to BattleToMain before fading out to "Main".
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Game.Data;

public class BattleResultController : MonoBehaviour
{
    public BattleResultController()
    {
    }

    private void Awake()
    {
        this.transform.Find("Close").GetComponent<Button>().onClick.AddListener(this._backToMain);
    }

    public void Show()
    {
        transform.localPosition = new Vector2(0, 44);
        iTweenHelper.ScaleFrom(this.gameObject, Vector3.zero, 0.6f, 0, false, iTween.EaseType.easeOutCubic);
        //attacker
        var attacker = this.transform.Find("Attacker");
        this.bindResult(attacker, Game.Logic.BattleLogic.Current.AttackCorps);
        var defender = this.transform.Find("Defender");
        this.bindResult(defender, Game.Logic.BattleLogic.Current.DefendCorps);
    }

    private void bindResult(Transform trans, Game.Logic.BattleCorps coprs)
    {
        trans.Find("Name").GetComponent<Text>().text = coprs.Leader.General.Data.GetKingdom().Name;
        // Shows one of two labels, depending on whether this corps' side matches WinSide.
        trans.Find("Result/Text").GetComponent<Text>().text = Game.Logic.BattleLogic.Current.WinSide == coprs.Side ? "胜利" : "失败";
        // Losses are the sum over all armies of original minus remaining troops. An army that
        // starts at 1000 and ends at 600 adds 400.
        trans.Find("LoseArmy/Text").GetComponent<Text>().text = coprs.AllArmies.Sum(a => a.OriginalArmy - a.General.Army).ToString();
        trans.Find("DieGeneral/Text").GetComponent<Text>().text = coprs.AllArmies.Count(a=>a.Status == Game.Data.BattleArmyStatus.Dead).ToString();
        trans.Find("CaptureGeneral/Text").GetComponent<Text>().text = coprs.AllArmies.Count(a => a.Status == Game.Data.BattleArmyStatus.Captured).ToString();
    }

    private void _backToMain()
    {
        // Once the button is disabled, further clicks do nothing while the fade runs.
        transform.Find("Close").GetComponent<Button>().interactable = false;
        Game.GameData.CurrentPlay.Status = Game.Logic.GamePlayStatus.BattleToMain;
        UIHelper.FadeOut("Main");
    }
}
