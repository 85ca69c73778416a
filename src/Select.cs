/*
 * Runs the scenario selection screen. Start clears the custom-kingdom state and places a marker
 * per city on the map. It then builds one KingdomController button per kingdom plus a trailing
 * null entry for the custom kingdom, and selects the first. Selecting a kingdom updates every
 * button's Selected flag and fills the king panel and city highlights. The null entry generates a
 * custom kingdom through CustomKingdomLogic and shows the CustomKing button. StartGame begins a
 * new game with the chosen kingdom only while the play has no player kingdom.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Game;
using Game.Logic;
using Game.Data;

public class Select : MonoBehaviour
{
	/// <summary>
	/// Indexed by kingdom difficulty minus one; the custom kingdom always uses index 4.
	/// </summary>
	public Sprite[] Difficulty;

	GamePlay _gamePlay;
	City[] _cities;
	GameObject[] _cityImages;

	const string CITY_PREFIX = "SmallCity";

	Kingdom _selectedKingom;

	public Kingdom SelectedKingdom
	{
		get { return _selectedKingom; }
		set { _selectedKingom = value; }
	}

	private void Awake()
	{
		transform.Find("CustomKing").GetComponent<Button>().onClick.AddListener(() =>
		{
			// Opens the sibling KingMake panel, whose Confirm later calls RefreshKingdom.
			transform.parent.Find("KingMake").gameObject.SetActive(true);
		});
	}

	private void Start()
	{
		CustomKingdomLogic.ClearAll();
		_cities = GameData.GetAllCities();
		_gamePlay = GameData.CurrentPlay;
		_randomHead = ResourceHelper.GetRandomImage();
		_showAllCities();
		_loadAllKingdomButtons();

		transform.Find("txtStartYear").GetComponent<Text>().text = _gamePlay.Year + "年";
		transform.Find("txtScenarioName").GetComponent<Text>().text = _gamePlay.ScenarioName + "(" + _gamePlay.Difficulty.GetDescription() + ")";
		UIHelper.FadeIn();
	}

	Sprite _randomHead;

	GameObject[] _kingdomButtoms;

	void _loadAllKingdomButtons()
	{
		var kingdoms = new List<Kingdom>(GameData.GetAllKingdoms());
		// Sized before null is appended, so its length equals the list length after the append.
		_kingdomButtoms = new GameObject[kingdoms.Count + 1];
		kingdoms.Add(null);
		var content = transform.Find("Kingdoms/Viewport/Content");
		for (int i = 0; i < kingdoms.Count; i++)
		{
			// Rows sit 30 units apart, starting 10 below the top.
			var btn = ObneLix.Instantiate<GameObject>("Select/btnKingdomSelect", content, new Vector3(15, -10 - (i * 30)), true, true);
			var controller = btn.transform.GetComponent<KingdomController>();
			controller.Kingdom = kingdoms[i];
			controller.OnSelected = _selectKingdom;
			_kingdomButtoms[i] = btn;
		}

		var contentSize = content.GetComponent<RectTransform>().sizeDelta;
		// Count already includes the null entry. With 8 kingdoms there are 9 entries, so the
		// height is 300.
		contentSize.y = (30 * (kingdoms.Count + 1));
		content.GetComponent<RectTransform>().sizeDelta = contentSize;
		// Preselects the first real kingdom, or the custom entry when the scenario has no
		// kingdoms.
		_selectKingdom(kingdoms[0]);
	}

	void _selectKingdom(Kingdom kingdom)
	{
		SelectedKingdom = kingdom;
		foreach (var kingdomButton in _kingdomButtoms)
		{
			var controller = kingdomButton.transform.GetComponent<KingdomController>();
			// Only one button is marked selected; the null-kingdom button matches when the custom
			// entry is chosen.
			controller.Selected = (controller.Kingdom == SelectedKingdom);
		}
		_fillSelectedKingdom();
	}

	void _showAllCities()
	{
		var mapMask = transform.Find("MapMask");
		var maskSize = mapMask.GetComponent<RectTransform>().sizeDelta;

		_cityImages = new GameObject[_cities.Length];
		for (int i = 0; i < _cities.Length; i++)
		{
			var city = _cities[i];

			// City positions are given in an 800 × 480 space and scaled to the mask. For example,
			// X 400 with a 600-wide mask gives 300.
			var x = city.MapPosition.X * maskSize.x / 800;
			var y = city.MapPosition.Y * maskSize.y / 480;

			var cityImg = ObneLix.Instantiate<GameObject>("Select/imgCity", mapMask, new Vector2(x, y), true, true);
			// The name carries the city id, which _fillSelectedKingdom parses back after the
			// prefix.
			cityImg.name = CITY_PREFIX + city.Id;
			cityImg.transform.Find("txtName").GetComponent<Text>().text = city.Name;
			_cityImages[i] = cityImg;
		}
	}

	void _fillSelectedKingdom()
	{
		if (SelectedKingdom != null)
		{
			var king = SelectedKingdom.GetKing();

			transform.Find("imgKingHead/Image").GetComponent<Image>().sprite = ResourceHelper.GetGeneralImage(king);
			transform.Find("txtKingName").GetComponent<Text>().text = king.Name;
			transform.Find("txtKingForce").GetComponent<Text>().text = king.Force.ToString();
			transform.Find("txtKingIntelligence").GetComponent<Text>().text = king.Intelligence.ToString();
			transform.Find("txtKingMorality").GetComponent<Text>().text = king.Morality.ToString();
			transform.Find("txtCityNum").GetComponent<Text>().text = _selectedKingom.GetCities().Length.ToString();
			transform.Find("txtGeneralNum").GetComponent<Text>().text = _selectedKingom.GetGenerals().Length.ToString();
			// Kingdom difficulty is 1-based here.
			transform.Find("imgDifficulty").GetComponent<Image>().sprite = Difficulty[_selectedKingom.Difficulty - 1];
			
			foreach (var cityImg in _cityImages)
			{
				var cityId = short.Parse(cityImg.name.Substring(CITY_PREFIX.Length));
				var city = GameData.GetCityById(cityId);
				cityImg.transform.Find("imgSelect").gameObject.SetActive(_selectedKingom.HasCity(city));
			}
			transform.Find("CustomKing").gameObject.SetActive(false);
			// Choosing a real kingdom clears any generated custom generals.
			CustomKingdomLogic.ClearGeneral();
		}
		else
		{
			transform.Find("CustomKing").gameObject.SetActive(true);
			// Generate runs on every selection of the custom entry. Without CustomInfo, the panel
			// shows the random head and question-mark placeholders.
			CustomKingdomLogic.Generate();
			var king = CustomKingdomLogic.CustomizedKing;

			var hasCustomInfo = CustomKingdomLogic.CustomInfo != null;
			
			transform.Find("imgKingHead/Image").GetComponent<Image>().sprite = hasCustomInfo ? ResourceHelper.GetGeneralImage(king) : _randomHead;
			transform.Find("txtKingName").GetComponent<Text>().text = hasCustomInfo ? king.Name : "随机武将";
			transform.Find("txtKingForce").GetComponent<Text>().text = hasCustomInfo ? king.Force.ToString() : " ? ";
			transform.Find("txtKingIntelligence").GetComponent<Text>().text = hasCustomInfo ? king.Intelligence.ToString() : " ? ";
			transform.Find("txtKingMorality").GetComponent<Text>().text = hasCustomInfo ? king.Morality.ToString() : " ? ";
			// The custom kingdom is shown as one city and three generals.
			transform.Find("txtCityNum").GetComponent<Text>().text = "1";
			transform.Find("txtGeneralNum").GetComponent<Text>().text = "3";
			transform.Find("imgDifficulty").GetComponent<Image>().sprite = Difficulty[4];
			
			foreach (var cityImg in _cityImages)
			{
				cityImg.transform.Find("imgSelect").gameObject.SetActive(false);
			}
		}
	}

	public void RefreshKingdom()
	{
		_fillSelectedKingdom();
	}

	public void StartGame()
	{
		// The guard lets StartGame create the game only once, while no player kingdom exists.
		if (_gamePlay.PlayerKingdom == null)
		{
			GamePlayLogic.NewGame(_gamePlay, SelectedKingdom);
			UIHelper.FadeOut("Main");
		}
	}

	public void BackToTitle()
	{
		UIHelper.FadeOut("Title");
	}

}
