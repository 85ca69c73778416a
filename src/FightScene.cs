/*
 * Holds static references to the fight scene's transforms and controllers, which Init finds under
 * FightRoot and which every other member reads. It answers each strategy use with talk lines. It
 * also provides the info screen that FightController uses for the pause, prepare, duel and end
 * prompts.
 */
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 战斗场景相关的Static类   
/// </summary>
public static class FightScene
{
    public static Transform Fight;
    public static Transform FightField;
    public static Transform FightCommand;
    public static Transform FightInfo;
    public static Transform FightFormat;

    public static FightController FightCtrl;
    public static FightCommandController CommandCtrl;
    public static GameBaseController BaseCtrl;

    public static void Init()
    {
        Transform fightRoot = GameObject.Find("FightRoot").transform;
        Fight = fightRoot.Find("Fight");
        FightField = Fight.Find("FightField");
        FightCommand = Fight.Find("FightCommand");
        FightInfo = Fight.Find("FightInfo");
        FightFormat = fightRoot.Find("FightFormat");

        FightCtrl = Fight.GetComponent<FightController>();
        CommandCtrl = FightCommand.GetComponent<FightCommandController>();
        BaseCtrl = Fight.GetComponent<GameBaseController>();

        // The event is static and Init runs for every fight: the last fight's handler goes first.
        FightArmyLogic.OnUseStragegy -= FightArmyLogic_OnUseStragegy;
        FightArmyLogic.OnUseStragegy += FightArmyLogic_OnUseStragegy;
    }

    /// <summary>
    /// Bomb, FireArrow, LongBow and Raise give the user's side one line; Challenge and Stop also
    /// give the opponent a reply one second later, chosen by success.
    /// </summary>
    private static void FightArmyLogic_OnUseStragegy(FightArmy army, FightStrategy strategy, bool success)
    {
        var opponent = army.OpponentArmy;
        switch (strategy)
        {
            case FightStrategy.Bomb:
                FightScene.Talk(army.Side, "神仙难躲一溜烟！");
                break;
            case FightStrategy.Challenge:
                FightScene.Talk(army.Side, "来将可敢与我单挑？");
                FightScene.Talk(opponent.Side, success ? "你这是自寻死路！" : "匹夫之勇，毫无意义", 1);
                break;
            case FightStrategy.FireArrow:
                FightScene.Talk(army.Side, "火箭启动！");
                break;
            case FightStrategy.LongBow:
                FightScene.Talk(army.Side, "强弩启动！");
                break;
            case FightStrategy.Raise:
                FightScene.Talk(army.Side, "全军奋勇向前！");
                break;
            case FightStrategy.Stop:
                FightScene.Talk(army.Side, "来将休走！");
                FightScene.Talk(opponent.Side, success ? "我无法动弹！" : "雕虫小技岂能阻我！", 1);
                break;
        }
    }

    /// <summary>
    /// 显示战斗信息
    /// </summary>
    /// <param name="message"></param>
    /// <param name="action"></param>
    public static void ShowFightInfo(string message, string action, bool lockScreen = true)
    {
        // The field's click-to-pause button is disabled while the screen shows; lockScreen toggles
        // the Mask, and Resign is disabled once the status is End.
        FightField.GetComponent<Button>().interactable = false;

        FightInfo.Find("Mask").gameObject.SetActive(lockScreen);
        FightInfo.Find("Title").GetComponent<Text>().text = message;
        FightInfo.Find("Resume/Text").GetComponent<Text>().text = action;
        FightInfo.Find("Resign").GetComponent<Button>().interactable = FightLogic.Current.Status != FightStatus.End;

        FightInfo.gameObject.SetActive(true);
    }

    /// <summary>
    /// 隐藏战斗信息
    /// </summary>
    public static void HideFightInfo()
    {
        // Re-enables the field's click-to-pause button.
        FightField.GetComponent<Button>().interactable = true;
        FightInfo.gameObject.SetActive(false);
    }

    public static void Talk(FightSide side, string message, float delay = 0)
    {
        // The command panel places the bubble on the left or right panel according to the side.
        CommandCtrl.Talk(side, message, delay);
    }
}
