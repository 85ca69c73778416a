/*
 * Shows the battle message line together with a portrait and two info lines for the army set by
 * ShowGeneralMessage. While an army is set, LateUpdate refreshes the portrait and stats at most
 * every 0.2 seconds. Clicking the portrait opens the general panel. ShowOnlyMessage just forwards
 * to MessageController and leaves the current army unchanged.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using Game.Data;
using Game.Logic;

/// <summary>
/// battle message panel: show message and general image
/// </summary>
public class BattleMessageController : MonoBehaviour
{
  Image _imgGeneral;
  Text _txtGeneralInfo;
  Text _txtGeneralInfo2;
  MessageController _messageController;

  /// <summary>
  /// Set only by ShowGeneralMessage; it drives both the refresh and the portrait click.
  /// </summary>
  BattleArmy _currentArmy;
  /// <summary>
  /// Time since the last refresh. It is reset only after a refresh, so changes appear within about
  /// 0.2 seconds.
  /// </summary>
  float _updateTimer;

  #region game flow
  /// <summary>
  /// make the script awake when it is loaded
  /// </summary>
  void Awake()
  {
    _imgGeneral = transform.Find("imgGeneral").GetComponent<Image>();
    _txtGeneralInfo = transform.Find("txtGeneralInfo").GetComponent<Text>();
    _txtGeneralInfo2 = transform.Find("txtGeneralInfo2").GetComponent<Text>();
    _messageController = transform.Find("txtMessage").GetComponent<MessageController>();

    _imgGeneral.GetComponent<Button>().onClick.AddListener(ClickGeneral);
  }

  void LateUpdate()
  {
    if (_currentArmy != null)
    {
      _updateTimer += Time.deltaTime;
      if (_updateTimer > 0.2f)
      {
        var general = _currentArmy.General;
        _imgGeneral.sprite = ResourceHelper.GetGeneralImage(general.Data);

        // A loyalty of 100 or more is shown as "--" instead of a number.
        _txtGeneralInfo.text = string.Format("<color=orange>{0}</color> 体{1} 武{2} 智{3} 德{4} 忠{5}", general.Data.Name,
          UIHelper.FormatStamina(general.CurrentStamina, general.Stamina),
          UIHelper.FormatProperty(general.Force),
          UIHelper.FormatProperty(general.Intelligence),
          UIHelper.FormatProperty(general.Morality),
          general.Loyal >= 100 ? "--" : UIHelper.FormatProperty(general.Loyal));

        // The placeholders are out of argument order: {6} is Activity, the last argument. The
        // level is padded to two digits, so 7 shows "07", and experience is shown divided by 100.
        _txtGeneralInfo2.text = string.Format("LV{0} {1} {2} 经 {3} 机 {6} <color=red>{4}</color> <color=green>{5}</color>",
          general.Level.ToString().PadLeft(2, '0'), general.Data.ArmyType.GetDescription(), general.Army,
          general.Data.Experience / 100, general.Data.GetWeapon().Name, general.Data.GetArmor().Name, general.Activity);

        _updateTimer = 0;
      }
    }
  }

  #endregion

  #region showmessage
  internal void ShowGeneralMessage(BattleArmy army, string message = "", Action callback = null, float time = 0)
  {
    // An empty or null message is replaced by the default prompt for choosing a unit.
    if (string.IsNullOrEmpty(message))
      message = "大人,请选择需要下令的部队";

    _currentArmy = army;
    ShowOnlyMessage(message, callback, time);
  }

  internal void ShowOnlyMessage(string message = "", Action callback = null, float time = 0)
  {
    _messageController.ShowMessage(message, callback, time);
  }
  #endregion

  void ClickGeneral()
  {
    // Does nothing until an army has been shown, because _currentArmy starts null.
    if (_currentArmy != null)
    {
      UIHelper.ShowGeneralPanel(new General[] { _currentArmy.General.Data });
    }
  }
}
