/*
 * Builds the map's city buttons and the lines joining neighbouring cities, then sends each click
 * either to plain city selection on Main or, while a command is choosing a target, into the
 * command flow run by DominationController. StartSelectForCommand marks which cities the current
 * command step allows and locks the screen. A valid click calls StopSelectForCommand, then either
 * shows city info or stores the target and advances the step. _selecingForCommand and
 * _curentCommand are the state these paths share, and the arrays built in Start follow the order
 * of GameData.GetAllCities.
 */
using System.Linq;
using Game;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;

public class CitiesController : MonoBehaviour
{
    /// <summary>
    /// One controller per city, in the order returned by GameData.GetAllCities; each button's click
    /// handler captures its index into this array.
    /// </summary>
    private CityController[] _cityCtrls;

    /// <summary>
    /// One line object per connected pair of cities, shown or hidden every frame by Update.
    /// </summary>
    private GameObject[] _cityLines;

    private GamePlay _gamePlay;

    private DominationController _domination;

    private Main _main;

    /// <summary>
    /// True between StartSelectForCommand and StopSelectForCommand; it switches Select from plain
    /// selection to target picking.
    /// </summary>
    private bool _selecingForCommand;

    private Command _curentCommand;

    public void Awake()
    {
        _gamePlay = Game.GameData.CurrentPlay;
        _selecingForCommand = false;
        // Searches the parent's hierarchy, so the DominationController may sit in a sibling branch
        // of this object.
        _domination = transform.parent.GetComponentInChildren<DominationController>();
        _main = transform.GetComponentInParent<Main>();
    }

    private void Start()
    {
        _addAllCities();
    }

    private void Update()
    {
        // Runs every frame, so a change to GameInstance.MapLine takes effect on the next frame
        // without any event.
        _toggleCityLines(GameInstance.MapLine);
    }

    /// <summary>
    /// Help-text callback set by StartSelectForCommand for the order whose Id is 10: it leaves
    /// target picking and returns control to the player's turn.
    /// </summary>
    private void _exitScout()
    {
        StopSelectForCommand();
        _main.PlayMyTurn();
    }

    /// <summary>
    /// Help-text callback set after a target is clicked for the order whose Id is 10: it restarts
    /// picking with the same command and hides the domination panel.
    /// </summary>
    private void _showScout()
    {
        StartSelectForCommand(_curentCommand);
        _domination.Hide();
    }

    private void _backOrder()
    {
        StopSelectForCommand();
        _domination.BackStep();
    }

    private void _addAllCities()
    {
        City[] cities = GameData.GetAllCities();

        // Buttons are shrunk on crowded maps: 40 cities keep scale 0.9, while 41 or more use 0.8.
        float scale = 0.9f;
        if (cities.Length > 40)
        {
            scale = 0.8f;
        }

        var cityLines = new System.Collections.Generic.List<GameObject>();

        for (int i = 0; i < cities.Length; i++)
        {
            var point = new Vector3(
               cities[i].MapPosition.X,
               cities[i].MapPosition.Y);
            // Only neighbours with a larger Id are taken, so each connected pair gets one line. If
            // cities 3 and 7 list each other, the line is drawn only while visiting 3. A link
            // listed only on the larger-Id side is never drawn.
            var neighbors = from id in cities[i].ConnectedCityIds
                            where id > cities[i].Id
                            select GameData.GetCityById(id);
            foreach (var neighbor in neighbors)
            {
                var point2 = new Vector3(
                    neighbor.MapPosition.X,
                    neighbor.MapPosition.Y);
                var line = ObneLix.Instantiate<GameObject>(
                    "Main/objMapLine",
                    transform,
                    true);
                line.GetComponent<UILineRenderer>().MakeSingleLine(point, point2);
                cityLines.Add(line);
            }
        }

        _cityLines = cityLines.ToArray();
        // Buttons are created after all lines, so they come later among the siblings and render
        // above the lines.
        _cityCtrls = new CityController[cities.Length];
        for (int i = 0; i < cities.Length; i++)
        {
            // Copy of i for the click lambda; capturing the loop variable itself would make every
            // button see its final value.
            int index = i;
            var cityButton = ObneLix.Instantiate<GameObject>(
                "Main/btnCity",
                transform,
                new Vector2(
                    cities[i].MapPosition.X,
                    cities[i].MapPosition.Y),
                true,
                true);
            cityButton.transform.Find("txtName").
                GetComponent<Text>().text = cities[i].Name;
            cityButton.GetComponent<Button>().onClick.AddListener(() => Select(index));
            CityController cityController = cityButton.GetComponent<CityController>();
            cityController.City = cities[i];
            cityButton.transform.localScale = Vector3.one * scale;
            _cityCtrls[i] = cityController;
        }
    }

    /// <summary>
    /// Clicks are ignored while Main.DisableCities is set. During picking, a selectable city ends
    /// picking. For the order with Id 10 it then shows that city's info and offers help text to
    /// pick again. For any other order the city becomes the command's TargetCity and the domination
    /// flow moves on one step. An unselectable city only produces a help message naming it.
    /// </summary>
    private void Select(int index)
    {
        if (_main.DisableCities)
        {
            return;
        }

        CityController cityCtl = _cityCtrls[index];
        City city = cityCtl.City;
        if (_selecingForCommand)
        {
            if (cityCtl.IsSelectable)
            {
                // Picking is stopped before the follow-up calls, so the screen is unlocked and
                // buttons are re-enabled before the next step can start a new pick.
                StopSelectForCommand();
                if (_curentCommand.Order.Id == 10)
                {
                    _main.UpdateHelp("<color=lime>点击此处重新选择城市</color>", _showScout, true);
                    _domination.ShowInfo(city);
                }
                else
                {
                    _curentCommand.TargetCity = city;
                    _domination.NextStep(1);
                }
            }
            else
            {
                _main.UpdateHelp("该命令不能选择<color=red>" + city.Name + "</color>", null, true);
            }
        }
        else
        {
            _main.SelectCity(city);
        }
    }

    /// <summary>
    /// Stores the command and sets each city's IsSelectable from the command's CurrentStep, and the
    /// button's interactable flag mirrors it. A step not covered below leaves IsSelectable at its
    /// current value, which StopSelectForCommand resets to false.
    /// </summary>
    public void StartSelectForCommand(Command command)
    {
        _selecingForCommand = true;
        _curentCommand = command;
        // Fetched once outside the loop and reused by every step that needs adjacency.
        City[] connectedCities = command.CurrentCity.GetConnectedCities();
        foreach (CityController btn in _cityCtrls)
        {
            // btn is already a CityController, so this lookup returns a controller on the same
            // object.
            CityController cityCtl = btn.GetComponent<CityController>();
            City city = cityCtl.City;
            if (_curentCommand.CurrentStep == CommandStep.SelectSelfCity)
            {
                cityCtl.IsSelectable = _gamePlay.PlayerKingdom.HasCity(city);
            }
            else if (_curentCommand.CurrentStep == CommandStep.SelectSelfCityWithoutSelf)
            {
                cityCtl.IsSelectable = _gamePlay.PlayerKingdom.HasCity(city)
                    && city != _curentCommand.CurrentCity;
            }
            else if (_curentCommand.CurrentStep == CommandStep.SelectSelfConnectedCity)
            {
                cityCtl.IsSelectable = _gamePlay.PlayerKingdom.HasCity(city)
                    && connectedCities.Contains(city);
            }
            else if (_curentCommand.CurrentStep == CommandStep.SelectOtherCity)
            {
                cityCtl.IsSelectable = !_gamePlay.PlayerKingdom.HasCity(city);
            }
            else if (_curentCommand.CurrentStep == CommandStep.SelectAttackableCity)
            {
                // An attack target must be foreign and adjacent to the command's city. It must
                // also not be allied with the player according to KingdomLogic.IsAlliance, and
                // must not already be listed in CurrentMonthAttackCityIDs.
                cityCtl.IsSelectable = !_gamePlay.PlayerKingdom.HasCity(city) &&
                    connectedCities.Contains(city) &&
                    !KingdomLogic.IsAlliance(_gamePlay.PlayerKingdom, city.GetKingdom(), 0) &&
                    !_gamePlay.CurrentMonthAttackCityIDs.Contains(city.Id);
            }
            else if (_curentCommand.CurrentStep == CommandStep.SelectOtherKingdomCity)
            {
                // Only cities the player does not hold and whose KingdomId is nonzero qualify.
                cityCtl.IsSelectable = !_gamePlay.PlayerKingdom.HasCity(city)
                    && city.KingdomId != 0;
            }
            else if (_curentCommand.CurrentStep == CommandStep.SelectOtherKingdomConnectedCity)
            {
                // Unlike the other steps, this one compares KingdomId with the player kingdom's Id
                // instead of calling HasCity.
                cityCtl.IsSelectable = city.KingdomId != 0
                    && city.KingdomId != _gamePlay.PlayerKingdom.Id
                    && connectedCities.Contains(city);
            }
            btn.GetComponent<Button>().interactable = cityCtl.IsSelectable;
        }
        // The order with Id 10 also gets an exit callback in the help area; the screen is locked
        // for every order.
        if (command.Order.Id == 10)
        {
            _main.UpdateHelp("<color=orange>点击这里退出侦查界面</color>", _exitScout, true);
        }
        _main.LockScreen(true);
    }

    /// <summary>
    /// Resets every city to not selectable but leaves all buttons interactable for plain selection,
    /// then unlocks the screen.
    /// </summary>
    public void StopSelectForCommand()
    {
        _selecingForCommand = false;
        foreach (CityController cityCtl in _cityCtrls)
        {
            cityCtl.IsSelectable = false;
            cityCtl.GetComponent<Button>().interactable = true;
        }
        _main.LockScreen(false);
    }

    private void _toggleCityLines(bool show)
    {
        foreach (GameObject line in _cityLines)
        {
            line.SetActive(show);
        }
    }

    /// <summary>
    /// Linear search over the city controllers; returns null when no controller holds the given
    /// city.
    /// </summary>
    public CityController GetCityControllerByData(City city)
    {
        return _cityCtrls.FirstOrDefault(c => c.City == city);
    }
}
