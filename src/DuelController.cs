/*
 * Drives the duel scene. With no session it returns to the title scene; otherwise it plays the
 * scenario's duel music, zooms the camera in from a 180 degree field of view, and then has the
 * left general speak before the duel starts. When the duel ends, FinalizeDuel picks a closing line
 * from the loser's status. For a dead or captured, employed AI loser, it then offers the winner
 * that general's special weapon and then special armor through chained confirm boxes. Every branch
 * of that chain ends in over, which unloads the Duel scene.
 */
using UnityEngine;
using Game;
using Game.Logic;
using Game.Data;

/// <summary>
/// 一骑讨场景脚本
/// </summary>
public class DuelController : MonoBehaviour
{
    public GameObject DuelCamera;

    private bool _showingDual;
    private Camera _camera;
    private float _normalFieldOfView;

    void Awake()
    {
        //每个场景的首脚本都需要检查
        if (SecurityHelper.Session == null)
        {
            AlleriaScene.ToScene("Title");
            // Disabling the component in Awake keeps Unity from calling Start and Update, which
            // use the camera and duel UI that were never set up.
            enabled = false;
            return;
        }
        DuelScene.Init();
        var soundEffect = this.GetComponent<AudioSource>();
        soundEffect.clip = ResourceHelper.GetMusicByScenario(GameData.CurrentPlay.ScenarioId, "Duel");
        soundEffect.Play();
        _camera = DuelCamera.GetComponent<Camera>();
    }

    void Start()
    {
        DuelScene.UI_Skills.gameObject.SetActive(false);
        _normalFieldOfView = _camera.fieldOfView;
        // Starting wide at 180 lets Update narrow it back to the saved value as the opening
        // effect.
        _camera.fieldOfView = 180;
        _showingDual = true;
    }

    void Update()
    {
        if (_showingDual)
        {
            // Lerp by deltaTime closes the same share of the gap per second whatever the frame
            // rate. With a normal view of 60, the gap of 120 shrinks roughly as 120·e^(-t) and
            // falls under 0.5 after about ln(240) ≈ 5.5 seconds.
            _camera.fieldOfView = Mathf.Lerp(_camera.fieldOfView, _normalFieldOfView, Time.deltaTime);
            if (Mathf.Abs(_camera.fieldOfView - _normalFieldOfView) < 0.5f)
            {
                // Cleared first, so the talk and the duel start are triggered only once.
                _showingDual = false;
                //启动一骑讨
                DuelScene.LeftGeneralUI.Talk("{MYNAME}在此,汝胆敢独斗,实勇气可嘉!", DuelScene.StartDuel, 0.5f);
            }
        }
    }

    /// <summary>
    /// 一骑讨结束后的处理
    /// </summary>
    public void FinalizeDuel()
    {
        DuelGeneralController loser = DuelScene.GetGeneralControllerBySide(Duel.Current.Loser.Side);
        DuelGeneralUIController loserUI = DuelScene.GetGeneralUIControllerBySide(Duel.Current.Loser.Side);
        DuelGeneralUIController winnerUI = DuelScene.GetGeneralUIControllerBySide(Duel.Current.Winner.Side);
        // Dead and Capture lead to the equipment check, while Flee and Leave close the scene after
        // the line. Any other status does neither here.
        switch (Duel.Current.Loser.Status)
        {
            case FightUnitStatus.Dead:
                loser.Die();
                winnerUI.Talk("如此武艺,如插标卖首尔!", GetLoserEquipments, 3f);
                break;
            case FightUnitStatus.Capture:
                loserUI.Talk("事已至此,我愿归降,追随" + Duel.Current.Winner.General.Data.Sex.GetDescription() + "共保明主!", GetLoserEquipments, 3f);
                break;
            case FightUnitStatus.Flee:
                winnerUI.Talk("无胆鼠辈,今日且暂寄你项上人头!", over, 3f);
                break;
            case FightUnitStatus.Leave:
                loserUI.Talk("来日方长,不如双方暂时罢兵,改日再战!", over, 3f);
                break;
        }
    }

    #region Private Method

    /// <summary>
    /// 夺取战败武将的装备
    /// </summary>
    private void GetLoserEquipments()
    {
        GeneralWrapper loser = Duel.Current.Loser.General;
        //只有在任武将,且为电脑时可以获取其装备
        if (loser.Data.Status == GeneralStatus.Employed && loser.IsAI)
        {
            checkWeapon();
        }
        else
        {
            over();
        }
    }

    /// <summary>
    /// 检查对方武器
    /// </summary>
    private void checkWeapon()
    {
        General loser = Duel.Current.Loser.General.Data;
        Equipment loserWeapon = loser.GetWeapon();
        General winner = Duel.Current.Winner.General.Data;
        if (EquipmentLogic.IsSpecial(loserWeapon))
        {
            string message = string.Format("从<color=red>{0}</color>身上发现神兵利器<color=orange>{1}</color>,是否装备给<color=lime>{2}</color>? (当前兵器<color=lime>{3}</color>) ", loser.Name, loserWeapon.Name, winner.Name, winner.GetWeapon().Name);
            // Accepting hands the weapon over through getWeapon, and declining moves on. Both
            // continue to the armor check, so the weapon choice never skips it.
            UIHelper.ShowConfirmBox(message, getWeapon, checkArmor, ResourceHelper.GetEquipmentImage(loserWeapon));
        }
        else
        {
            checkArmor();
        }
    }

    /// <summary>
    /// 获取战败武将的武器
    /// </summary>
    private void getWeapon()
    {
        // The last argument is false here and true in getArmor; that is the only difference
        // between the two hand-over calls.
        GeneralLogic.GiveEquipment(Duel.Current.Loser.General.Data, Duel.Current.Winner.General.Data, false);
        checkArmor();
    }

    /// <summary>
    /// 检查对方防具
    /// </summary>
    private void checkArmor()
    {
        General loser = Duel.Current.Loser.General.Data;
        Equipment loserArmor = loser.GetArmor();
        General winner = Duel.Current.Winner.General.Data;
        if (EquipmentLogic.IsSpecial(loserArmor))
        {
            string message = string.Format("从<color=red>{0}</color>身上发现绝世防具<color=orange>{1}</color>,是否装备给<color=lime>{2}</color>? (当前防具<color=lime>{3}</color>) ", loser.Name, loserArmor.Name, winner.Name, winner.GetArmor().Name);
            // Accepting or declining both end in over, so the scene closes after the armor choice
            // either way.
            UIHelper.ShowConfirmBox(message, getArmor, over, ResourceHelper.GetEquipmentImage(loserArmor));
        }
        else
        {
            over();
        }
    }

    /// <summary>
    /// 获取战败武将的防具
    /// </summary>
    private void getArmor()
    {
        GeneralLogic.GiveEquipment(Duel.Current.Loser.General.Data, Duel.Current.Winner.General.Data, true);
        over();
    }

    private void over()
    {
        AlleriaScene.Unload("Duel");
    }
    #endregion
}
