/*
 * Shows one side's portrait, stamina bar and count, force, equipment, first duel skill, and a
 * speech bubble. Talk fills the {MYNAME} and {OPNAME} placeholders, shows the bubble, and keeps a
 * single pending callback that _endTalk runs; a newer Talk replaces it. ShowHurt tweens the bar
 * from its current fill to the general's stamina, then updates the count and may taunt. Start
 * reads the general from Duel.Current, so the duel must exist before this component starts.
 */
using Game;
using Game.Data;
using Game.Logic;
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 单挑武将控制器
/// </summary>
public class DuelGeneralUIController : MonoBehaviour
{
    private Transform _talk;
    /// <summary>
    /// Holds one slot, so only the most recent Talk's callback runs.
    /// </summary>
    private Action _callback;

    #region 参数

    /// <summary>
    /// 战斗单位
    /// </summary>
    public DuelSide Side;

    /// <summary>
    /// 单挑武将
    /// </summary>
    private DuelGeneral _duelGeneral;

    #endregion

    #region Unity方法

    private void Awake()
    {
        _talk = this.transform.Find("Talk");
        // Clicking the portrait opens the general info panel.
        this.transform.Find("Face").GetComponent<Button>().onClick.AddListener(ShowGeneral);
    }

    private void Start()
    {
        _duelGeneral = Duel.Current.GetGeneralBySide(Side);
        _talk.gameObject.SetActive(false);
        _loadGeneral();
    }

    private void LateUpdate()
    {
        // Refreshing the force every frame keeps it current during the duel without explicit
        // calls.
        this.RefreshGeneral();
    }

    #endregion

    #region 说话

    /// <summary>
    /// 说话
    /// </summary>
    /// <param name="message"></param>
    /// <param name="callback"></param>
    public void Talk(string message, Action callback = null, float delay = 0.5f)
    {
        _talk.gameObject.SetActive(true);
        _callback = callback;

        var general = Duel.Current.GetGeneralBySide(this.Side);
        var opside = Duel.GetOpponentSide(this.Side);
        var otherGeneral = Duel.Current.GetGeneralBySide(opside);
        // Own name is styled with UIHelper.Success and the opponent's with UIHelper.Warning.
        message = message.Replace("{MYNAME}", UIHelper.Success(general.General.Data.Name));
        message = message.Replace("{OPNAME}", UIHelper.Warning (otherGeneral.General.Data.Name));

        // The MessageController is given _endTalk to call when the message finishes, which hides
        // the bubble and then runs the stored callback.
        _talk.GetComponentInChildren<MessageController>().ShowMessage(message, _endTalk, delay);
    }

    #endregion

    #region 血量显示

    /// <summary>
    /// 显示掉血
    /// </summary>
    public void ShowHurt()
    {
        var fill = transform.Find("Stamina/Fill").GetComponent<Image>();
        float old = fill.fillAmount;
        float current = _duelGeneral.General.CurrentStamina / 100f;
        // Stamina is on a 0–100 scale and fill on 0–1. For example, fill 0.8 with stamina 65 gives
        // damage 80 − 65 = 15, and the bar tweens 0.8 → 0.65 over 1.5 s.
        int damage = GameMath.Int((100f * old) - _duelGeneral.General.CurrentStamina);
        // The computed damage reaches _endShowHurt as the tween-complete argument.
        iTweenHelper.AttachiTweenCompleteEvent(this.gameObject, _endShowHurt, damage);
        iTweenHelper.ValueTo(this.gameObject, _showStamina, old, current, 1.5f, easetype: iTween.EaseType.easeInOutExpo);
    }

    private void _showStamina(float amount)
    {
        transform.Find("Stamina/Fill").GetComponent<Image>().fillAmount = amount;
    }

    private void _showStaminaCount(int count)
    {
        // A count of zero or below shows the text for death instead of a number.
        transform.Find("Stamina/Count").GetComponent<Text>().text = (count > 0 ? count.ToString() : "死");
        iTweenHelper.ScaleFrom(transform.Find("Stamina/Count").gameObject, Vector3.one * 2, 0.6f, ease: iTween.EaseType.easeInOutBounce);
    }

    private void _endShowHurt(object damage)
    {
        this._showStaminaCount(_duelGeneral.General.CurrentStamina);

        // A living general that lost no stamina, as after a block, taunts the attacker.
        if (_duelGeneral.Status != FightUnitStatus.Dead)
        {
            // The damage arrives boxed as an object and is parsed back through its string form.
            int value = int.Parse(damage.ToString());
            if (value == 0)
                Talk("汝之微末武艺,早已被我看穿!");
        }
    }

    #endregion

    private void _endTalk()
    {
        _talk.gameObject.SetActive(false);
        if (_callback != null)
            _callback();
    }

    #region 武将信息

    /// <summary>
    /// 读取武将
    /// </summary>
    private void _loadGeneral()
    {
        this.transform.Find("Face").GetComponent<Image>().sprite = ResourceHelper.GetGeneralImage(_duelGeneral.General.Data);
        this.transform.Find("Face/Name").GetComponent<Text>().text = _duelGeneral.General.Data.Name;

        _showStamina(_duelGeneral.General.CurrentStamina / 100f);
        _showStaminaCount(_duelGeneral.General.CurrentStamina);
        this.transform.Find("Equipment/Weapon").GetComponent<EquipmentSlot>().Show(_duelGeneral.General.Data.GetWeapon());
        this.transform.Find("Equipment/Armor").GetComponent<EquipmentSlot>().Show(_duelGeneral.General.Data.GetArmor());

        // Only the first available duel skill is shown, in yellow when it is a super skill; the
        // slot is hidden when there is none.
        var skills = SkillLogic.GetAvailableSkillsByType(_duelGeneral.General.Data, SkillType.Duel);
        this.transform.Find("Skill").gameObject.SetActive(skills.Length > 0);
        if (skills.Length > 0)
        {
            this.transform.Find("Skill/Text").GetComponent<Text>().text = skills[0].Name;
            this.transform.Find("Skill/Text").GetComponent<Text>().color = skills[0].IsSuper ? Color.yellow : Color.white;
        }

        this.RefreshGeneral();
    }

    /// <summary>
    /// 刷新武将
    /// </summary>
    private void RefreshGeneral()
    {
        this.transform.Find("Force").GetComponent<Text>().text = "武" + _duelGeneral.General.Force;
    }

    /// <summary>
    /// 显示武将数据
    /// </summary>
    private void ShowGeneral()
    {
        UIHelper.ShowGeneralPanel(new General[] { _duelGeneral.General.Data });
    }

    #endregion
}
