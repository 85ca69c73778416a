/*
 * Shows a panel of up to five randomly chosen skills from one tier and passes the picked skill to
 * a caller-supplied callback. Show stores the tier, cost, cost function and callback, then builds
 * the list, and the panel slides in only if at least one skill was found. The refresh button
 * rebuilds the list and asks the cost function to charge. Picking an item hides the panel before
 * the callback runs.
 */
using System;
using System.Linq;
using Game;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;

public class SkillSelect: MonoBehaviour
{
	public Action OnRefreshList { get; set; }
	private Action<Game.Data.Skill> _callback;
	private Func<bool, bool> _makeCost;
	private const int TOTAL_ITEMS = 5;
	public enum SkillLevel: int
	{
		Normal=1,
		Advanced=2,
		Super=3
	}
	
	private Transform _list;
	private Transform _item;
	private Text _refreshAmount;
	private Button _refresh;
	private int _cost;
	private SkillLevel _level;
	
	private void Awake()
	{
		_list = transform.Find("Back/List");
		// The first child is an inactive template that clones copy and are positioned from.
		_item = _list.GetChild(0);
		_item.gameObject.SetActive(false);
		_refreshAmount = transform.Find("Refresh/Amount").GetComponent<Text>();
		_refresh = transform.Find("Refresh/Button").GetComponent<Button>();
		_refresh.onClick.AddListener(RefreshList);
		gameObject.SetActive(false);
	}
	
	private void RefreshList()
	{
		LoadSkills(true);
	}
	
	public void Show(SkillLevel level, int cost, Func<bool, bool> makeCost, Action<Game.Data.Skill> callback)
	{
		_callback = callback;
		_makeCost = makeCost;
		_level = level;
		_cost = cost;
		if(LoadSkills(false))
			UIHelper.MoveIn(gameObject, Vector2.zero, Vector2.down);
	}
	
	private bool LoadSkills(bool useCost)
	{
		// The flag says whether to charge the refresh cost. The result decides whether the refresh
		// button can be pressed.
		var canRefresh = _makeCost(useCost);
		_refreshAmount.text = _cost.ToString();
		_refresh.interactable=canRefresh;
		// Only active children are destroyed, so the inactive template survives every rebuild.
		foreach(Transform t in _list)
			if(t.gameObject.activeSelf)
				DestroyObject(t.gameObject);
		var skills = GameData.GetAllSkills()
		.Where(s=>(_level==SkillLevel.Normal && s.IsNormal)
		          ||(_level==SkillLevel.Advanced && s.IsAdvanced)
		          ||(_level==SkillLevel.Super && s.IsSuper)
		      );
		var useSkills = GameMath.RandomItems<Game.Data.Skill>(skills, TOTAL_ITEMS);
		// With no skill of this tier, the callback receives null and the panel is not shown.
		if(useSkills.Length==0)
		{
			_callback(null);
			return false;
		}
		var pos = _item.localPosition;
		var size = _item.GetComponent<RectTransform>().sizeDelta;
		for(int i=0;i<useSkills.Length;i++)
		{
			var skill = useSkills[i];
			var item = Instantiate<Transform>(_item, _list);
			// Items stack downward with a 2-unit gap. For example, with a height of 40, item 2
			// sits at pos.y minus 84.
			item.localPosition = new Vector3(pos.x,pos.y-(size.y+2)*i);
			item.Find("Name/Text").GetComponent<Text>().text = skill.Name;
			item.Find("Comments").GetComponent<Text>().text = SkillLogic.GetFullDescription(skill);
			// The per-iteration local is captured, so each button selects its own skill.
			item.GetComponent<Button>().onClick.AddListener(()=>Select(skill));
			item.gameObject.SetActive(true);
		}
		return true;
	}

	internal void Hide()
	{
		gameObject.SetActive(false);
	}

	private void Select(Game.Data.Skill skill)
	{
		// Hiding first lets the callback reopen the panel through Show.
		Hide();
		_callback(skill);
	}
}
