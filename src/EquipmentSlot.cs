/*
 * Fills a slot's child Image and its Property and Weight texts from one Equipment, colouring the
 * property green for armor and red otherwise.
 */
using Game.Data;
using UnityEngine;
using UnityEngine.UI;

public class EquipmentSlot : MonoBehaviour
{
    public void Show(Equipment equipment)
    {
        transform.GetChildComponent<Image>("Image").sprite = ResourceHelper.GetEquipmentImage(equipment);
        transform.GetChildComponent<Text>("Property").text = equipment.Property.ToString();
        transform.GetChildComponent<Text>("Property").color = equipment.isArmor ? Color.green : Color.red;
        transform.GetChildComponent<Text>("Weight").text = equipment.Weight.ToString();
    }
}
