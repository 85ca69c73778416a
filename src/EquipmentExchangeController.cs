/*
 * Lets the player swap weapons and armor between two generals and reports the choice through a
 * callback. Awake caches the child transforms, wires the three buttons and records where the icons
 * start. Show puts the icons back on those spots, fills in portraits, names and equipment images,
 * clears _mode and slides the panel in. Each exchange click flips one bit in _mode and animates
 * the two icons trading places, so the icons always match the pending choice. Confirm slides the
 * panel out and then hands the collected _mode to the callback that Show stored.
 */
using Game.Data;
using Game.Logic;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 装备交换控制器
/// </summary>
public class EquipmentExchangeController : MonoBehaviour
{
    #region 字段

    /// <summary>
    /// Set by Show and invoked on each Confirm; it is not replaced if Show is called while the
    /// panel is already visible.
    /// </summary>
    private Action<EquipmentExchangeMode> _callback;
    /// <summary>
    /// Bit set of the pending exchanges. A second click on the same button clears its bit again, so
    /// an even number of clicks means no exchange.
    /// </summary>
    private EquipmentExchangeMode _mode;

    private Transform _leftGeneralUI, _rightGeneralUI;
    private Transform _leftWeaponUI, _rightWeaponUI;
    private Transform _leftArmorUI, _rightArmorUI;
    private Button _weaponExchange, _armorExchange;

    /// <summary>
    /// Recorded once in Awake so Show can undo icon swaps left over from the last time the panel
    /// was open.
    /// </summary>
    private Vector2 _oldLeftWeaponPos, _oldRightWeaponPos;//默认位置
    private Vector2 _oldLeftArmorPos, _oldRightArmorPos;

    /// <summary>
    /// 面板出现的位置
    /// </summary>
    public Vector2 ShowPosition = new Vector2(0, 44);

    #endregion


    #region Unity回调方法

    private void Awake()
    {
        _leftGeneralUI = transform.Find("General/Left");
        _rightGeneralUI = transform.Find("General/Right");
        _leftWeaponUI = transform.Find("Weapon/Left");
        _rightWeaponUI = transform.Find("Weapon/Right");
        _leftArmorUI = transform.Find("Armor/Left");
        _rightArmorUI = transform.Find("Armor/Right");
        _weaponExchange = transform.Find("Weapon/Exchange").GetComponent<Button>();
        _armorExchange = transform.Find("Armor/Exchange").GetComponent<Button>();

        transform.Find("Confirm").GetComponent<Button>().onClick.AddListener(Confirm);
        _weaponExchange.onClick.AddListener(ExchangeWeapon);
        _armorExchange.onClick.AddListener(ExchangeArmor);

        // These reads must come after the Find calls above and before any tween has moved the
        // icons.
        _oldLeftWeaponPos = _leftWeaponUI.localPosition;
        _oldRightWeaponPos = _rightWeaponUI.localPosition;
        _oldLeftArmorPos = _leftArmorUI.localPosition;
        _oldRightArmorPos = _rightArmorUI.localPosition;
    }

    #endregion


    #region 方法

    /// <summary>
    /// 显示交换窗口
    /// </summary>
    /// <param name="leftGeneral">左侧将领</param>
    /// <param name="rightGeneral">右侧将领</param>
    /// <param name="callback">回调方法</param>
    public void Show(General leftGeneral, General rightGeneral, Action<EquipmentExchangeMode> callback)
    {
        //如果已经显示,则不变
        if (gameObject.activeSelf)
            return;

        _callback = callback;
        // Reset on every showing because the same instance is reused; without it, choices from the
        // last confirm would carry over.
        _mode = EquipmentExchangeMode.None;

        //复原
        _leftWeaponUI.localPosition = _oldLeftWeaponPos;
        _rightWeaponUI.localPosition = _oldRightWeaponPos;
        _leftArmorUI.localPosition = _oldLeftArmorPos;
        _rightArmorUI.localPosition = _oldRightArmorPos;

        //将领信息
        _leftGeneralUI.GetComponent<Image>().sprite = ResourceHelper.GetGeneralImage(leftGeneral);
        _leftGeneralUI.Find("Text").GetComponent<Text>().text = leftGeneral.Name;
        _rightGeneralUI.GetComponent<Image>().sprite = ResourceHelper.GetGeneralImage(rightGeneral);
        _rightGeneralUI.Find("Text").GetComponent<Text>().text = rightGeneral.Name;

        //武器
        _leftWeaponUI.GetComponent<Image>().sprite = ResourceHelper.GetEquipmentImage(leftGeneral.GetWeapon());
        _rightWeaponUI.GetComponent<Image>().sprite = ResourceHelper.GetEquipmentImage(rightGeneral.GetWeapon());
        //防具
        _leftArmorUI.GetComponent<Image>().sprite = ResourceHelper.GetEquipmentImage(leftGeneral.GetArmor());
        _rightArmorUI.GetComponent<Image>().sprite = ResourceHelper.GetEquipmentImage(rightGeneral.GetArmor());

        //让按钮可以点击
        _weaponExchange.interactable = true;
        // Re-enabled explicitly so a new showing never starts with a button still disabled by
        // ShowExchange.
        _armorExchange.interactable = true;

        UIHelper.MoveIn(gameObject, ShowPosition, Vector2.down);
    }

    /// <summary>
    /// 交换武器信息
    /// </summary>
    private void ExchangeWeapon()
    {
        // EquipmentExchangeMode is treated as bit flags. Example: when _mode is None the test
        // fails and the Weapon bit is set; a second click finds the bit set and clears it with the
        // complemented mask.
        if ((_mode & EquipmentExchangeMode.Weapon) > 0)
        {
            _mode &= ~EquipmentExchangeMode.Weapon;
        }
        else
        {
            _mode |= EquipmentExchangeMode.Weapon;
        }
        // Runs on every click, whether the bit was set or cleared, so the icons move in step with
        // the bit.
        ShowExchange(_leftWeaponUI, _rightWeaponUI, _weaponExchange);
    }

    /// <summary>
    /// 交换防具信息
    /// </summary>
    private void ExchangeArmor()
    {
        if ((_mode & EquipmentExchangeMode.Armor) > 0)
        {
            _mode &= ~EquipmentExchangeMode.Armor;
        }
        else
        {
            _mode |= EquipmentExchangeMode.Armor;
        }
        ShowExchange(_leftArmorUI, _rightArmorUI, _armorExchange);
    }

    /// <summary>
    /// 确认交换
    /// </summary>
    private void Confirm()
    {
        // Hide runs before the callback, so the callback sees the panel already moving out.
        Hide();
        if (_callback != null)
            _callback(_mode);
    }

    /// <summary>
    /// 通用的交换方法
    /// </summary>
    /// <param name="one"></param>
    /// <param name="two"></param>
    private void ShowExchange(Transform one, Transform two, Button excahngeButton)
    {
        //禁用按钮
        excahngeButton.interactable = false;
        //获取基础信息
        var pos = one.localPosition;
        //动画效果
        iTweenHelper.LocalMoveTo(one.gameObject, two.localPosition, 0.6F);
        // pos holds the first icon's position from before either tween started, so the second icon
        // moves to where the first one was rather than to a midway point.
        iTweenHelper.LocalMoveTo(two.gameObject, pos, 0.6F);
        //一段时间后，
        ObneLix.Invoke(this, () =>
        {
            // Re-enabled after the same 0.6 seconds the tweens take, so another click can't start
            // a swap while the icons are still between spots.
            excahngeButton.interactable = true;
        }, 0.6F);
    }


    /// <summary>
    /// 隐藏窗体
    /// </summary>
    public void Hide()
    {
        // Only slides the panel out; _mode and the icon positions stay as they are until the next
        // Show resets them.
        UIHelper.MoveOut(gameObject, Vector2.up);
    }
    #endregion
}
