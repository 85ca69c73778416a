/*
 * Shows a paged, sortable table of every city in a UI panel, twelve rows per page. Show loads the
 * cities, orders them and draws the first page. Sort and the four page buttons change the order or
 * page index and redraw through AddCities, which destroys the old rows and clones a hidden
 * template row for each city on the page. Awake must run first, since it finds the buttons, list
 * and template by name and records the template's position and size that every row layout uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Game;
using Game.Data;
using Transform = UnityEngine.Transform;

public class AllCities : MonoBehaviour {

    private bool OrderDesc;
    private string OrderProperty = "Id";

    /// <summary>
    /// _cities is the unsorted source; _displaycities is the ordered LINQ query over it, which is
    /// deferred, so each Count or Skip runs the ordering again.
    /// </summary>
    private IEnumerable<City> _cities;
    private IEnumerable<City> _displaycities;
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

    private void Awake() {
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
        _confirm.onClick.AddListener(Confirm);
        _list = transform.Find("List");
        // The template is a child of List named City. It is hidden once its position and size are
        // read, so it never shows as a row and survives _clearAllButtons.
        _template = _list.Find("City");
        _topPoint = _template.localPosition;
        _itemSize = _template.GetComponent<RectTransform>().sizeDelta;
        _template.gameObject.SetActive(false);
    }

    public void Show() {
        UIHelper.MoveIn(gameObject, Vector2.zero, Vector2.down);
        _cities = GameData.GetAllCities();
        _orderCities();
        // This is a ceiling of count over PAGE_SIZE: 25 cities give 25 / 12 = 2, plus 1 for the
        // remainder, so 3 pages; 24 give exactly 2.
        _maxPage = _displaycities.Count() / PAGE_SIZE + (_displaycities.Count() % PAGE_SIZE > 0 ? 1 : 0);
        _pageIndex = 0;
        AddCities();
    }

    /// <summary>
    /// Clicking the key already in use flips the direction, and a new key always starts descending.
    /// Either way the view returns to the first page.
    /// </summary>
    public void Sort(string property) {
        if (OrderProperty == property) {
            OrderDesc = !OrderDesc;
        }
        else {
            OrderDesc = true;
            OrderProperty = property;
        }
        _orderCities();
        _pageIndex = 0;
        AddCities();
    }

    private void AddCities() {
        _clearAllButtons();
        var idx = 0;
        // For page index 1 this skips 12 cities and takes up to 12, so the last page may hold
        // fewer rows.
        var cities = _displaycities.Skip(_pageIndex * PAGE_SIZE).Take(PAGE_SIZE).ToArray();
        foreach (var city in cities) {
            var kingdom = city.GetKingdom();
            var leader = city.GetLeader();
            var label = Instantiate(_template, _list);
            // Rows stack downward: with a row height of 40, the row at idx 2 sits 80 units below
            // the template's position.
            label.localPosition = new Vector2(_topPoint.x, _topPoint.y - _itemSize.y * idx);
            label.gameObject.SetActive(true);
            // The portrait is hidden when the city has no leader, and only a city with a leader
            // gets a sprite.
            label.Find("Leader").GetComponent<Image>().enabled = leader != null;
            if (leader != null) {
                label.Find("Leader").GetComponent<Image>().sprite = ResourceHelper.GetGeneralImage(leader);
            }
            label.Find("Name").GetComponent<Text>().text = "<color=lime>" + city.Name + "</color>";
            label.Find("Farm").GetComponent<Text>().text = city.Farm.ToString();
            label.Find("Commerce").GetComponent<Text>().text = city.Commerce.ToString();
            label.Find("Population").GetComponent<Text>().text = city.Population.ToString();
            label.Find("AntiDisaster").GetComponent<Text>().text = city.AntiDisaster.FormatProperty();
            label.Find("Rule").GetComponent<Text>().text = city.Rule.FormatProperty();
            label.Find("Gold").GetComponent<Text>().text = city.Gold.ToString();
            label.Find("Food").GetComponent<Text>().text = city.Food.ToString();
            label.Find("Treasure").GetComponent<Text>().text = city.Treasure.ToString();
            label.Find("Markets").GetComponent<Text>().text =
                string.Join(string.Empty, city.Markets.Select(c => ((CityMarket)c).GetDescription()).ToArray());
            label.Find("Kingdom").GetComponent<Text>().text = kingdom == null ? "--" : kingdom.Name;
            label.Find("General").GetComponent<Text>().text = city.GetGenerals().Length.ToString();
            label.Find("Army").GetComponent<Text>().text = city.GetGenerals().Sum(g => g.Army).ToString();

            idx += 1;
        }
        // Prev and First are disabled on the first page, and Next and Last on the final one; with
        // 3 pages and index 2 the label reads 3 / 3.
        _prev.interactable = _pageIndex > 0;
        _next.interactable = _pageIndex < _maxPage - 1;
        _first.interactable = _pageIndex > 0;
        _last.interactable = _pageIndex < _maxPage - 1;
        _page.text = string.Format("{0} / {1}", _pageIndex + 1, _maxPage);
    }

    private void PrevPage() {
        _pageIndex = GameMath.Clamp(_pageIndex - 1, 0, _maxPage);
        AddCities();
    }

    private void NextPage() {
        _pageIndex = GameMath.Clamp(_pageIndex + 1, 0, _maxPage);
        AddCities();
    }

    private void FirstPage() {
        _pageIndex = 0;
        AddCities();
    }

    private void LastPage() {
        _pageIndex = _maxPage - 1;
        AddCities();
    }

    private void Confirm() {
        Destroy(gameObject);
    }

    #region private methods
    private void _clearAllButtons() {
        // Only active children are destroyed, so the hidden template stays for the next redraw.
        // Unity destroys objects at the end of the frame, so the old rows still exist while the
        // new ones are cloned.
        foreach (Transform child in _list) {
            if (child.gameObject.activeSelf) {
                Destroy(child.gameObject);
            }
        }
    }

    private void _orderCities() {
        // Only Id, Gold, Food, General and Army are sorted; any other key keeps the source order.
        // General sorts by the number of generals and Army by their summed army, matching the
        // table's columns.
        _displaycities = _cities;
        if (OrderProperty == "Id") {
            _displaycities = OrderDesc ? _cities.OrderByDescending(c => c.Id) : _cities.OrderBy(c => c.Id);
        }
        if (OrderProperty == "Gold") {
            _displaycities = OrderDesc ? _cities.OrderByDescending(c => c.Gold) : _cities.OrderBy(c => c.Gold);
        }
        if (OrderProperty == "Food") {
            _displaycities = OrderDesc ? _cities.OrderByDescending(c => c.Food) : _cities.OrderBy(c => c.Food);
        }
        if (OrderProperty == "General") {
            _displaycities = OrderDesc ? _cities.OrderByDescending(c => c.GetGenerals().Length) : _cities.OrderBy(c => c.GetGenerals().Length);
        }
        if (OrderProperty == "Army") {
            _displaycities = OrderDesc ? _cities.OrderByDescending(c => c.GetGenerals().Sum(g => g.Army)) : _cities.OrderBy(c => c.GetGenerals().Sum(g => g.Army));
        }
    }
    #endregion
}
