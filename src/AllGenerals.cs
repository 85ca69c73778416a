/*
 * Lists every general whose IsAdvanced flag is false as a sortable table of twelve rows per page.
 * Show builds the filtered set and the page count, and Sort picks the order. Both then call
 * AddGenerals, which rebuilds the visible rows from _displayGenerals for the current _pageIndex.
 * The page buttons only move _pageIndex and call AddGenerals again. Rows are clones of an inactive
 * template found in Awake, so Awake must run before Show or Sort.
 */
using Game;
using Game.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class AllGenerals : MonoBehaviour
{
	/// <summary>
	/// This is a deferred LINQ query, so every Count, Skip or OrderBy over it enumerates the source
	/// again.
	/// </summary>
	private IEnumerable<General> _generals;
	private IEnumerable<General> _displayGenerals;
	private const int PAGE_SIZE = 12;
	private int _pageIndex;
	private int _maxPage;
	private Button _prev;
	private Button _next;
	private Button _first;
	private Button _last;
	private Button _confirm;
	private Text _page;
	private Transform _list;
	private Transform _template;
	private Vector2 _topPoint;
	private Vector2 _itemSize;
	private string OrderProperty = "Score";
	/// <summary>
	/// Sorting starts as descending score, so the first Show lists the highest scores first.
	/// </summary>
	private bool OrderDesc = true;

	private void Awake()
	{
		_prev = transform.Find("Prev").GetComponent<Button>();
		_next = transform.Find("Next").GetComponent<Button>();
		_first = transform.Find("First").GetComponent<Button>();
		_last = transform.Find("Last").GetComponent<Button>();
		_confirm = transform.Find("Confirm").GetComponent<Button>();
		_page = transform.Find("Page").GetComponent<Text>();
		_prev.onClick.AddListener(PrevPage);
		_next.onClick.AddListener(NextPage);
		_first.onClick.AddListener(FirstPage);
		_last.onClick.AddListener(LastPage);
		_confirm.onClick.AddListener(confirmSelect);
		_list = transform.Find("List");
		_template = _list.Find("General");
		// The template's own position marks the top row, and its height is the step between rows.
		_topPoint = _template.localPosition;
		_itemSize = _template.GetComponent<RectTransform>().sizeDelta;
		// Hiding the template keeps it out of the table, and _clearAllButtons removes only active
		// children, so the template survives each rebuild.
		_template.gameObject.SetActive(false);
	}

	public void Show()
	{
		UIHelper.MoveIn(gameObject, Vector2.zero, Vector2.down);
		_generals = GameData.GetAllGenerals().Where(g => !g.IsAdvanced);
		_orderGeneras();
		// This is ceiling division: 25 generals gives 25 / 12 = 2, plus 1 for the remainder, so 3
		// pages, while exactly 24 generals gives 2.
		_maxPage = _displayGenerals.Count() / PAGE_SIZE + (_displayGenerals.Count() % PAGE_SIZE > 0 ? 1 : 0);
		_pageIndex = 0;
		AddGenerals();
	}

	public void Sort(string property)
	{
		// Choosing the same column again flips the direction, and a new column always starts
		// descending. The page count from Show stays valid because reordering keeps the same
		// generals.
		if (OrderProperty == property)
		{
			OrderDesc = !OrderDesc;
		}
		else
		{
			OrderDesc = true;
			OrderProperty = property;
		}

		_orderGeneras();
		_pageIndex = 0;
		AddGenerals();
	}

	private void AddGenerals()
	{
		_clearAllButtons();
		// Page index 1 skips 12 generals and takes up to 12, so the last page may hold fewer rows.
		var displayGenerals = _displayGenerals.Skip(_pageIndex * PAGE_SIZE).Take(PAGE_SIZE).ToArray();

		for (var i = 0; i < displayGenerals.Length; i++)
		{
			var general = displayGenerals[i];
			var city = general.GetCity();
			var kingdom = general.GetKingdom();
			var row = Instantiate(_template, _list);
			// Rows stack downward from the template: with a row height of 40, the third row (i =
			// 2) sits 80 below the top.
			row.localPosition = new Vector2(_topPoint.x, _topPoint.y - _itemSize.y * i);
			row.gameObject.SetActive(true);
			row.Find("Face").GetComponent<Image>().sprite = ResourceHelper.GetGeneralImage(general);
			row.Find("Name").GetComponent<Text>().text = "<color=lime>" + general.Name + "</color>";
			row.Find("Form/Text").GetComponent<Text>().text = general.Form.GetDescription().Substring(0, 1);
			row.Find("Level").GetComponent<Text>().text = general.Level.ToString();
			row.Find("Stamina").GetComponent<Text>().text = UIHelper.FormatProperty(general.Stamina);
			row.Find("Force").GetComponent<Text>().text = UIHelper.FormatProperty(general.Force);
			row.Find("Intelligence").GetComponent<Text>().text = UIHelper.FormatProperty(general.Intelligence);
			row.Find("Morality").GetComponent<Text>().text = UIHelper.FormatProperty(general.Morality);
			// A loyalty of exactly 100 shows as a dash.
			row.Find("Loyal").GetComponent<Text>().text = general.Loyal == 100 ? "--" : UIHelper.FormatProperty(general.Loyal);
			row.Find("Activity").GetComponent<Text>().text = general.Activity.ToString();
			row.Find("ArmyType").GetComponent<Text>().text = general.ArmyType.GetDescription();
			row.Find("Weapon").GetComponent<Image>().sprite = ResourceHelper.GetEquipmentImage(general.GetWeapon());
			row.Find("Armor").GetComponent<Image>().sprite = ResourceHelper.GetEquipmentImage(general.GetArmor());
			row.Find("Status").GetComponent<Text>().text = general.Status.GetDescription();
			row.Find("City").GetComponent<Text>().text = general.Status != GeneralStatus.Dead && general.Status != GeneralStatus.Dismissed && city != null ? city.Name : "--";
			// The column shows the start year, then the kingdom name only while the general is
			// employed.
			row.Find("Kingdom").GetComponent<Text>().text = general.StartYear + "/" + (general.Status == GeneralStatus.Employed && kingdom != null ? kingdom.Name : "--");
			var skills = general.Skills;

			// There are two fixed skill slots, and a general with fewer skills leaves the rest
			// blank.
			for (var j = 0; j < 2; j++)
			{
				row.Find("Skill" + j + "/Text").GetComponent<Text>().text = skills.Length > j ? skills[j].Name : string.Empty;
			}

			// general is declared inside the loop, so each row opens the panel for its own
			// general.
			row.GetComponent<Button>().onClick.AddListener(() =>
			{
				UIHelper.ShowGeneralPanel(new[] { general });
			});
		}

		_prev.interactable = _pageIndex > 0;
		_next.interactable = _pageIndex < _maxPage - 1;
		_first.interactable = _pageIndex > 0;
		_last.interactable = _pageIndex < _maxPage - 1;
		_page.text = string.Format("{0} / {1}", _pageIndex + 1, _maxPage);
	}

	private void PrevPage()
	{
		// The clamp keeps repeated clicks from going below page zero.
		_pageIndex = GameMath.Clamp(_pageIndex - 1, 0, _maxPage);
		AddGenerals();
	}

	private void NextPage()
	{
		_pageIndex = GameMath.Clamp(_pageIndex + 1, 0, _maxPage);
		AddGenerals();
	}

	private void FirstPage()
	{
		_pageIndex = 0;
		AddGenerals();
	}

	private void LastPage()
	{
		_pageIndex = _maxPage - 1;
		AddGenerals();
	}

	private void confirmSelect()
	{
		Destroy(gameObject);
	}

	private void _clearAllButtons()
	{
		foreach (Transform child in _list)
		{
			if (child.gameObject.activeSelf)
				Destroy(child.gameObject);
		}
	}

	private void _orderGeneras()
	{
		// A property that matches no branch below leaves the filtered order unchanged.
		_displayGenerals = _generals;

		if (OrderProperty == "Force")
		{
			// Force sorting ranks by force plus stamina.
			_displayGenerals = OrderDesc ? _generals.OrderByDescending(g => g.Force + g.Stamina) : _generals.OrderBy(g => g.Force + g.Stamina);
		}

		if (OrderProperty == "Intelligence")
		{
			_displayGenerals = OrderDesc ? _generals.OrderByDescending(g => g.Intelligence) : _generals.OrderBy(g => g.Intelligence);
		}

		if (OrderProperty == "Morality")
		{
			_displayGenerals = OrderDesc ? _generals.OrderByDescending(g => g.Morality) : _generals.OrderBy(g => g.Morality);
		}

		if (OrderProperty == "Loyal")
		{
			_displayGenerals = OrderDesc ? _generals.OrderByDescending(g => g.Loyal) : _generals.OrderBy(g => g.Loyal);
		}

		if (OrderProperty == "Score")
		{
			_displayGenerals = OrderDesc ? _generals.OrderByDescending(g => g.Score) : _generals.OrderBy(g => g.Score);
		}

		if (OrderProperty == "StartYear")
		{
			_displayGenerals = OrderDesc ? _generals.OrderByDescending(g => g.StartYear) : _generals.OrderBy(g => g.StartYear);
		}

		if (OrderProperty == "Kingdom")
		{
			// Employed generals in a city with a nonzero kingdom id get (100 - KingdomId) * 100 +
			// CityId, and all others get -1. Kingdom 3, city 12 gives 9712, and kingdom 5, city 4
			// gives 9504. Descending order therefore puts lower kingdom ids first, groups each
			// kingdom by city while city ids stay below 100, and sends the -1 generals last.
			_displayGenerals = OrderDesc ? _generals.OrderByDescending(g => { return g.GetCity() != null && g.GetCity().KingdomId != 0 && g.Status == GeneralStatus.Employed ? (100 - g.GetCity().KingdomId) * 100 + g.CityId : -1; }) : _generals.OrderBy(g => { return g.GetCity() != null && g.GetCity().KingdomId != 0 && g.Status == GeneralStatus.Employed ? (100 - g.GetCity().KingdomId) * 100 + g.CityId : -1; });
		}
	}
}
