/*
 * Shows a panel of buttons for the cities an army can flee to from the current battle and passes
 * the chosen city to a caller-supplied callback. Show filters the cities connected to the battle's
 * target city, rebuilds one button per city and slides the panel in. Each button's name carries
 * its city id, and the shared click handler reads the id back from the name. Show must run before
 * any click, because the click handler invokes the callback stored there.
 */
using Game;
using Game.Data;
using Game.Logic;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FleeCitySelectController : MonoBehaviour
{
    /// <summary>
    /// Prefix of each button name; the characters after it are the city id.
    /// </summary>
    private const string FLEE_CITY_NAME = "btnFleeCity";
    private GameObject[] _btnFleetCities;
    private Action<City> _callback;
    public UnityEngine.Vector2 DisplayPositioin;

    /// <summary>
    /// Reads the id from the clicked button's name, e.g. "btnFleeCity12" gives 12, then hides the
    /// panel before handing the city to the callback.
    /// </summary>
    private void _selectFleetCity()
    {
        GameObject currentSelectedGameObject = EventSystem.current.currentSelectedGameObject;
        short id = short.Parse(currentSelectedGameObject.name.Substring("btnFleeCity".Length));
        this.Hide();
        this._callback.Invoke(GameData.GetCityById(id));
    }

    private void Awake()
    {
        // Starts hidden, so the panel only appears through Show.
        this.Hide();
    }

    internal void Hide()
    {
        GameUI.MoveOut(base.gameObject, Vector2.down, true);
    }

    public void Show(BattleArmy army, Action<City> callback)
    {
        this._callback = callback;
        // Buttons from an earlier Show are destroyed so the rows never pile up.
        for (int j = 0; (this._btnFleetCities != null) && (j < this._btnFleetCities.Length); j++)
        {
            UnityEngine.Object.DestroyObject(this._btnFleetCities[j]);
        }
        Battle currentBattle = BattleLogic.CurrentBattle;
        City fromCity = army.General.GetCity();
        // Keeps neighbours that are unowned (kingdom 0) or owned by the fleeing general's own
        // kingdom.
        City[] cityArray = currentBattle.TargetCity.GetConnectedCities().Where<City>(delegate (City c) {
            return (c.KingdomId == 0) || (c.KingdomId == fromCity.KingdomId);
        }).ToArray<City>();
        if (cityArray.Length == 0)
        {
            // With nowhere to flee the callback gets null at once and the panel is never moved in.
            this._callback(null);
        }
        else
        {
            this._btnFleetCities = new GameObject[cityArray.Length];
            for (int i = 0; i < cityArray.Length; i++)
            {
                City city = cityArray[i];
                // Buttons sit 100 units apart from x = -238, so the third one (i = 2) lands at
                // -38.
                GameObject obj2 = ObneLix.Instantiate<GameObject>("Battle/btnFleeCity", base.transform, new Vector3((float) (-238 + (100 * i)), -3f), true);
                obj2.name = "btnFleeCity" + city.Id;
                // Rich text marks the general's own cities in lime; unowned cities keep plain
                // text.
                obj2.transform.FindChild("txtCityName").GetComponent<Text>().text = (city.KingdomId == fromCity.KingdomId) ? ("<color=lime>" + city.Name + "</color>") : city.Name;
                obj2.GetComponent<Button>().onClick.AddListener(new UnityEngine.Events.UnityAction(this._selectFleetCity));
                this._btnFleetCities[i] = obj2;
            }
            GameUI.MoveIn(base.gameObject, this.DisplayPositioin, Vector2.up);
        }
    }
}
