/*
 * Fills a city info panel from a City and slides it on or off the screen. Awake caches each text
 * and image child by name. Show stores the city, writes every field once and moves the panel in,
 * and Hide moves it out. Values are not refreshed while the panel is open, so a changed city needs
 * another Show call.
 */
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;

public class CityDataController : MonoBehaviour
{
    private City _displayCity;

    private Text _txtCityName;

    private Text _txtKing;

    private Text _txtLeader;

    private Text _txtCommence;

    private Text _txtFarm;

    private Text _txtAntiDisaster;

    private Text _txtRule;

    private Text _txtPopulation;

    private Text _txtGenerals;

    private Text _txtArmy;

    private Text _txtGold;

    private Text _txtFood;

    private Image _imgLeaderFace;

    /// <summary>
    /// Anchored position the panel slides to when shown; it can be edited in the Inspector.
    /// </summary>
    public Vector2 ShowPosition = new Vector2(-250, 58);

    private void Awake()
    {
        _txtCityName = transform.Find("txtCityName").GetComponent<Text>();
        _txtKing = transform.Find("txtKing").GetComponent<Text>();
        _txtLeader = transform.Find("txtLeader").GetComponent<Text>();
        _txtCommence = transform.Find("txtCommence").GetComponent<Text>();
        _txtFarm = transform.Find("txtFarm").GetComponent<Text>();
        _txtAntiDisaster = transform.Find("txtAntiDisaster").GetComponent<Text>();
        _txtRule = transform.Find("txtRule").GetComponent<Text>();
        _txtPopulation = transform.Find("txtPopulation").GetComponent<Text>();
        _txtGenerals = transform.Find("txtGenerals").GetComponent<Text>();
        _txtArmy = transform.Find("txtArmy").GetComponent<Text>();
        _txtGold = transform.Find("txtGold").GetComponent<Text>();
        _txtFood = transform.Find("txtFood").GetComponent<Text>();
        _imgLeaderFace = transform.Find("imgLeaderFace").GetComponent<Image>();
    }

    private void Start()
    {
    }

    private void Update()
    {
    }

    public void Show(City city)
    {
        _displayCity = city;
        _displayCityData();
        UIHelper.MoveIn(gameObject, ShowPosition, Vector2.right);
    }

    public void Hide()
    {
        UIHelper.MoveOut(gameObject, Vector2.left, true);
    }

    /// <summary>
    /// Army is the sum of the generals' Army values, so two generals with 300 and 450 give 750.
    /// King and leader fall back to empty text when missing. The leader portrait is disabled rather
    /// than left showing the previous city's face.
    /// </summary>
    private void _displayCityData()
    {
        Kingdom kingdom = _displayCity.GetKingdom();
        General[] generals = _displayCity.GetGenerals();
        General leader = _displayCity.GetLeader();

        int army = 0;
        foreach (General general in generals)
        {
            army += general.Army;
        }
        _txtCityName.text = _displayCity.Name;
        _txtKing.text = kingdom != null ? kingdom.GetKing().Name : string.Empty;
        _txtLeader.text = leader != null ? leader.Name : string.Empty;
        _txtCommence.text = _displayCity.Commerce.ToString();
        _txtFarm.text = _displayCity.Farm.ToString();
        _txtAntiDisaster.text = formatCityProperty(_displayCity.AntiDisaster);
        _txtRule.text = formatCityProperty(_displayCity.Rule);
        _txtPopulation.text = _displayCity.Population.ToString();
        _txtGenerals.text = generals.Length.ToString();
        _txtArmy.text = army.ToString();
        _txtGold.text = _displayCity.Gold.ToString();
        _txtFood.text = _displayCity.Food.ToString();
        _imgLeaderFace.enabled = leader != null;
        if (leader != null)
            _imgLeaderFace.sprite = ResourceHelper.GetGeneralImage(leader);
    }

    /// <summary>
    /// Colours the number by range: 80 and above is lime, below 30 is red, 30 to 49 is orange, and
    /// 50 to 79 stays white. For example, 45 comes back wrapped in an orange color tag.
    /// </summary>
    private string formatCityProperty(int property)
    {
        string color = "white";
        if (property >= 80)
        {
            color = "lime";
        }
        else if (property < 30)
        {
            color = "red";
        }
        else if (property < 50)
        {
            color = "orange";
        }
        return "<color=" + color + ">" + property + "</color>";
    }
}
