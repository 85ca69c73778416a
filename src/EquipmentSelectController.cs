/*
 * Builds a two-column grid of equipment buttons for a general, and reports the chosen equipment id
 * to the SelectEquipment handler. Show gets the available items from EquipmentLogic and names each
 * button with a prefix plus the item id. _selectEquipment reads that name back to recover the id.
 * Each button shows the item's stat and how it differs from the general's current weapon or armor.
 * Hide destroys the buttons and slides the panel out.
 */
using System;
using UnityEngine;
using Game.Data;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Game.Logic;

public class EquipmentSelectController : MonoBehaviour
{
    public Vector2 ShowPosition = new Vector2(0, 10);
    public Action<Int16> SelectEquipment;
    private GameObject[] _equipmentButtoms;
    private const String EQUIPMENT_PREFIX = "equipment";

    public void Show(EquipmentGainMethod gain, EquipmentType type, City city, General general)
    {
        // Returning while the panel is active keeps a second Show from adding duplicate buttons.
        if (this.gameObject.activeSelf) return;
        UIHelper.MoveIn(this.gameObject, this.ShowPosition, Vector2.down);
        var equipments = EquipmentLogic.GetAvailableEquipments(gain, type, city, general);
        this._equipmentButtoms = new GameObject[equipments.Length];
        for (var i = 0; i < equipments.Length; i++)
        {
            var equipment = equipments[i];
            var button = ObneLix.Instantiate<GameObject>(
                "Main/btnEquipmentSelect",
                this.transform,
                new Vector2(i % 2 == 0 ? -140 : 140, 120 - i / 2 * 64), true, true);
            button.name = EQUIPMENT_PREFIX + equipment.Id;
            button.transform.Find("imgEquipment").GetComponent<Image>().sprite = ResourceHelper.GetEquipmentImage(equipment);
            button.transform.Find("txtProperty").GetComponent<Text>().text = this._formatEquipmentProperty(equipment, general);
            button.transform.Find("txtPrice").GetComponent<Text>().text = String.Format("价格: {0}", equipment.PlayerPrice);
            button.GetComponent<Button>().onClick.AddListener(this._selectEquipment);
            // Items the general already wears as weapon or armor are shown but cannot be clicked.
            button.GetComponent<Button>().interactable =
                general.GetWeapon() != equipment
                && general.GetArmor() != equipment;
            this._equipmentButtoms[i] = button;
        }
    }

    private String _formatEquipmentProperty(Equipment equipment, General general)
    {
        var str = String.Empty;
        Equipment currEquip;
        if (equipment.Type == EquipmentType.Armor)
        {
            str = String.Format("<color=lime>防御: {0}</color>", equipment.Property);
            currEquip = general.GetArmor();
        }
        else
        {
            str = String.Format("<color=fuchsia>攻击: {0}</color>", equipment.Property);
            currEquip = general.GetWeapon();
        }
        if (currEquip == equipment)
        {
            str += "<color=orange>(装备)</color>";
        }
        else
        {
            // The difference is measured against the currently equipped item of the same type. A
            // value of 8 against 5 gives a lime "(+3)", while zero or less shows in red, such as
            // "(-2)".
            var diff = equipment.Property - currEquip.Property;
            str += diff > 0 ? "<color=lime>(+" + diff + ")</color>" : "<color=red>(" + diff + ")</color>";
        }
        return str;
    }

    private void _selectEquipment()
    {
        var select = EventSystem.current.currentSelectedGameObject;
        // The id is the text after the prefix, so a button named "equipment12" yields 12. This
        // depends on the clicked button being the EventSystem's selected object.
        var equipId = Int16.Parse(select.name.Substring(EQUIPMENT_PREFIX.Length));
        if (this.SelectEquipment != null) this.SelectEquipment(equipId);
    }

    public void Hide()
    {
        if (this._equipmentButtoms != null)
        {
            foreach (var item in this._equipmentButtoms)
            {
                UnityEngine.Object.DestroyObject(item);
            }
        }
        UIHelper.MoveOut(this.gameObject, Vector2.up, true);
    }
}
