/*
 * Represents one row in the kingdom list of the selection screen. A null Kingdom stands for the
 * random-kingdom entry, which uses the flag slot just after the highest kingdom id. The selected
 * row turns its text green and cycles the flag frames. SelectKingdom restarts the animation and
 * reports the row's Kingdom through OnSelected.
 */
using UnityEngine;
using System;
using System.Linq;
using UnityEngine.UI;
using Game;
using Game.Data;

public class KingdomController : MonoBehaviour
{

	public Kingdom Kingdom;
	public bool Selected;
	public Action<Kingdom> OnSelected;

	Sprite[] _flags;
	Text[] _textNames;
	Image _imgFlag;
	int _randomKingdomId;
	float _flagAnimationSpeed = 8;
	int _flagAnimationNum = 4;
	float _flagAnimation;
	int _flagKingdomNum;

	void Start()
	{
		_flags = ObneLix.LoadAll<Sprite>("Scenario/KingdomFlags", true);
		_flagKingdomNum = _flags.Length / _flagAnimationNum;
		_textNames = GetComponentsInChildren<Text>();
		_imgFlag = transform.Find("imgFlag").GetComponent<Image>();
		// Flags are indexed by id minus one. With kingdom ids 1..8, the random row uses fid 9,
		// which is sprite 8.
		_randomKingdomId = GameData.GetAllKingdoms().Max(k => k.Id) + 1;

		if (Kingdom != null)
		{
			transform.Find("txtName").GetComponent<Text>().text = Kingdom.Name;
			transform.Find("txtCityNum").GetComponent<Text>().text = "X " +  Kingdom.GetCities().Length;
		}
		else
		{
			transform.Find("txtName").GetComponent<Text>().text = "随机势力";
			transform.Find("txtCityNum").GetComponent<Text>().text = "X 1";
		}

	}

	void Update()
	{
		foreach (var t in _textNames)
		{
			t.color = (Selected ? Color.green : Color.white);
		}

		var fid = (Kingdom == null ? _randomKingdomId : Kingdom.Id);
		// Frame blocks are _flagKingdomNum sprites apart; rows that are not selected stay on frame
		// 0.
		_imgFlag.sprite = Selected ? _flags[fid - 1 + (int)_flagAnimation * _flagKingdomNum] : _flags[fid - 1];
		_flagAnimation += _flagAnimationSpeed * Time.deltaTime;
		// The modulo wraps the animation value into [0, 4), so the frame offset never passes the
		// last block.
		_flagAnimation = _flagAnimation % _flagAnimationNum;
	}

	public void SelectKingdom()
	{
		_flagAnimation = 0;
		if (OnSelected != null)
		{
			// Passes null for the random row, which the handler treats as a custom kingdom.
			OnSelected(Kingdom);
		}
	}
}
