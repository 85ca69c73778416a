/*
 * Static registry for the duel scene's objects, plus the turn loop. Init looks up both general
 * controllers, the duel UI, the skill panel and both UI controllers by fixed hierarchy paths; it
 * must run before anything reads these fields, including the controllers' Start methods. StartDuel
 * and NextTurn advance Duel.Current and then call _action. _action either ends the duel, shows the
 * command panel for the left side, or has the AI choose a command for the right side.
 */
using Game;
using Game.AI;
using Game.Data;
using Game.Logic;
using UnityEngine;

/// <summary>
/// 单挑场景
/// </summary>
public static class DuelScene
{
    /// <summary>
    /// 单挑界面
    /// </summary>
    public static Transform DuelUI;

    /// <summary>
    /// DuelSide.Left武将
    /// </summary>
    public static Transform LeftGeneral;

    /// <summary>
    /// DuelSide.Right武将
    /// </summary>
    public static Transform RightGeneral;

    /// <summary>
    /// DuelSide.Left武将控制器
    /// </summary>
    public static DuelGeneralController LeftGeneralCtrl;

    /// <summary>
    /// DuelSide.Right武将控制器
    /// </summary>
    public static DuelGeneralController RightGeneralCtrl;

    /// <summary>
    /// 对战控制器
    /// </summary>
    public static DuelController DuelCtrl;

    /// <summary>
    /// 单挑指令
    /// </summary>
    public static Transform UI_Skills;

    /// <summary>
    /// 初始化场景
    /// </summary>
    public static void Init()
    {
        // The scene must contain Generals/LeftGeneral and Generals/RightGeneral, each with a
        // DuelGeneralController, and UI/Duel with Skills, LeftGeneral and RightGeneral children.
        var generals = GameObject.Find("Generals").transform;
        LeftGeneral = generals.Find("LeftGeneral");
        LeftGeneralCtrl = LeftGeneral.GetComponent<DuelGeneralController>();
        RightGeneral = generals.Find("RightGeneral");
        RightGeneralCtrl = RightGeneral.GetComponent<DuelGeneralController>();

        DuelUI = GameObject.Find("UI/Duel").transform;
        DuelCtrl = DuelUI.GetComponent<DuelController>();
        UI_Skills = DuelUI.Find("Skills");
        LeftGeneralUI = DuelUI.Find("LeftGeneral").GetComponent<DuelGeneralUIController>();
        RightGeneralUI = DuelUI.Find("RightGeneral").GetComponent<DuelGeneralUIController>();
    }

    /// <summary>
    /// DuelSide.Left武将UI
    /// </summary>
    public static DuelGeneralUIController LeftGeneralUI;
    /// <summary>
    /// DuelSide.Right武将UI
    /// </summary>
    public static DuelGeneralUIController RightGeneralUI;

    /// <summary>
    /// 得到指定阵营的武将控制器
    /// </summary>
    /// <param name="side"></param>
    /// <returns></returns>
    public static DuelGeneralController GetGeneralControllerBySide(DuelSide side)
    {
        // Any side other than Left maps to the right-side controller.
        return side == DuelSide.Left ? LeftGeneralCtrl : RightGeneralCtrl;
    }

    /// <summary>
    /// 得到指定阵营的武将UI控制器
    /// </summary>
    /// <param name="side"></param>
    /// <returns></returns>
    public static DuelGeneralUIController GetGeneralUIControllerBySide(DuelSide side)
    {
        return side == DuelSide.Left ? LeftGeneralUI : RightGeneralUI;
    }

    /// <summary>
    /// 开始单挑
    /// </summary>
    public static void StartDuel()
    {
        Duel.Current.Start();
        _action();
    }

    /// <summary>
    /// 下一回合
    /// </summary>
    public static void NextTurn()
    {
        Duel.Current.NextTurn();
        _action();
    }

    /// <summary>
    /// 行动
    /// </summary>
    private static void _action()
    {
        // IsOver is checked first, so no command is offered once the duel has ended. The left side
        // acts through the skills panel, which PerformCommand hides again.
        if (Duel.Current.IsOver)
            DuelCtrl.FinalizeDuel();
        else if (Duel.Current.CurrentActionSide == DuelSide.Left)
            UI_Skills.gameObject.SetActive(true);
        else
        {
            //右方武将行动
            var command = AIMethod.Duel_Command(Duel.Current.RightGeneral, Duel.Current.LeftGeneral);
            // The AI chooses with the right general as the actor and the left as its opponent; the
            // command enum is cast to int for PerformCommand.
            RightGeneralCtrl.PerformCommand((int)command);
        }
    }
}
