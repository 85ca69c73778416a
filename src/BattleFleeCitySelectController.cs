/*
 * Lists the cities a fleeing army can move to as a row of buttons, and reports the choice through
 * a callback. Awake keeps the first child as a hidden template. Show removes buttons built
 * earlier, filters the target city's neighbours and clones the template for each one. A click
 * hides the panel and passes the city on. If no city qualifies, the callback receives null and the
 * panel stays hidden.
 */
using System;
using System.Linq;
using UnityEngine;
using Game.Data;
using Game.Logic;
using UnityEngine.UI;

public class BattleFleeCitySelectController : MonoBehaviour
{
    public Vector2 DisplayPositioin;
    private Action<City> _callback;
    private Transform _item;

    public BattleFleeCitySelectController()
    { }

    private void Awake()
    {
        this._item = this.transform.GetChild(0);
        this._item.gameObject.SetActive(false);
    }

    public void Show(BattleArmy army, Action<City> callback)
    {
        this._callback = callback;
        // Only active children are destroyed, so the inactive template survives for the next Show.
        foreach (var item in this.transform)
        {
            if (((Transform)item).gameObject.activeSelf) 
                UnityEngine.Object.DestroyObject(((Transform)item).gameObject);
        }
        var battle = army.Corps.Battle;
        var fromCity = army.General.Data.GetCity();
        // Keeps neighbours that have kingdom id 0 or belong to the fleeing general's kingdom.
        var cities = battle.TargetCity.GetConnectedCities().Where(c => c.KingdomId == 0 || c.KingdomId == fromCity.KingdomId).ToArray();
        if (cities.Length == 0)
        {
            this._callback(null);
            return;
        }
        var initPos = this._item.localPosition;
        var itemSize = this._item.GetComponent<RectTransform>().sizeDelta;
        for (var i = 0; i < cities.Length; i++)
        {
            var city = cities[i];
            var citem = UnityEngine.Object.Instantiate(this._item, this.transform);
            // Buttons are laid out left to right with a 3-unit gap. For an item 80 wide, the
            // button at i = 2 sits at initPos.x + 166.
            citem.localPosition = new Vector3(initPos.x + (itemSize.x + 3) * i, initPos.y);
            citem.Find("Name").GetComponent<Text>().text = city.KingdomId == fromCity.KingdomId ? "<color=lime>" + city.Name + "</color>" : city.Name;
            // `city` is declared inside the loop, so each listener keeps its own city.
            citem.GetComponent<Button>().onClick.AddListener(() => this.Select(city));
            citem.gameObject.SetActive(true);
        }
        UIHelper.MoveIn(this.gameObject, this.DisplayPositioin, Vector2.up);
    }

    internal void Hide()
    {
        UIHelper.MoveOut(this.gameObject, Vector2.down, true);
    }

    private void Select(City city)
    {
        Hide();
        this._callback(city);
    }
}
