/*
 * Shows one general's full profile at a time from a list handed to LoadGenerals. Previous and next
 * buttons wrap around that list. LoadGenerals replaces the list, picks the starting index and
 * calls DisplayGeneral, which reads _generalList[_currentIndex] into named child objects. The
 * static Current field points at this panel from Awake until it is destroyed. The close button and
 * a right mouse click both destroy the panel.
 */
using Game;
using Game.Data;
using Game.Logic;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class GeneralPanel : MonoBehaviour
{
	/// <summary>
	/// Current is cleared in OnDestroy, so a null check tells whether a panel is open.
	/// </summary>
	public static GeneralPanel Current;
	private List<General> _generalList;
	private int _currentIndex;
	private Button _close;
	private Button _prev;
	private Button _next;

	private void Awake()
	{
		Current = this;
		_generalList = new List<General>();
		_currentIndex = 0;
		_close = transform.Find("Close").GetComponent<Button>();
		_prev = transform.Find("Prev").GetComponent<Button>();
		_next = transform.Find("Next").GetComponent<Button>();
		_close.onClick.AddListener(Close);
		_prev.onClick.AddListener(Prev);
		_next.onClick.AddListener(Next);
	}

	private void OnDestroy()
	{
		Current = null;
	}

	private void Update()
	{
		if (Input.GetMouseButtonDown(1))
		{
			Close();
		}
	}

	public void LoadGenerals(General[] generals, General current = null)
	{
		// Every load replays the scale-in tween from zero, including a reload of an already open
		// panel.
		iTweenHelper.ScaleFrom(gameObject, Vector3.zero, 0.3f, 0f, false, iTween.EaseType.easeOutCubic);
		_generalList.Clear();
		_generalList.AddRange(generals);
		// Without a current general the first entry is shown; otherwise the panel starts at the
		// given general's position in the list.
		_currentIndex = current == null ? 0 : _generalList.IndexOf(current);
		// The browsing buttons appear only when there is more than one general to step through.
		_prev.gameObject.SetActive(_generalList.Count > 1);
		_next.gameObject.SetActive(_generalList.Count > 1);
		DisplayGeneral();
	}

	private void DisplayGeneral()
	{
		General general = _generalList[_currentIndex];
		Kingdom kingdom = general.GetKingdom();
		City city = general.GetCity();
		transform.Find("Face/Image").GetComponent<Image>().sprite = ResourceHelper.GetGeneralImage(general);
		transform.Find("Name").GetComponent<Text>().text = general.Name;

		var matrix = transform.Find("Properties/Matrix").GetComponent<UIPolygon>();
		// Each distance is a stat divided by GENERAL_MAX_PROPERTY_HIGH1, so a stat equal to that
		// constant reaches 1 and half of it gives 0.5. The chart uses CurrentStamina, while the
		// text below shows Stamina.
		matrix.VerticesDistances[0] = matrix.VerticesDistances[4] = (float)general.CurrentStamina / GameParams.GENERAL_MAX_PROPERTY_HIGH1;
		matrix.VerticesDistances[1] = (float)general.Morality / GameParams.GENERAL_MAX_PROPERTY_HIGH1;
		matrix.VerticesDistances[2] = (float)general.Intelligence / GameParams.GENERAL_MAX_PROPERTY_HIGH1;
		matrix.VerticesDistances[3] = (float)general.Force / GameParams.GENERAL_MAX_PROPERTY_HIGH1;
		// Marking the vertices dirty makes the polygon redraw with the new distances.
		matrix.SetVerticesDirty();
		var modal = transform.Find("Modal");
		modal.Find("Level/Amount").GetComponent<Text>().text = general.Level.ToString();
		// This uses integer division, so 250 experience shows as 2.
		modal.Find("Exp/Amount").GetComponent<Text>().text = (general.Experience / 100).ToString();
		modal.Find("Name1/Text").GetComponent<Text>().text = general.IsSuper ? "名将" : "普将";
		modal.Find("Name2/Text").GetComponent<Text>().text = general.Form.GetDescription();
		var basic = transform.Find("Basic");
		basic.Find("Kingdom/Text").GetComponent<Text>().text = kingdom != null ? kingdom.Name : "--";
		basic.Find("City/Text").GetComponent<Text>().text = city != null ? city.Name : "--";
		var positionText = "武将";
		// Later checks override earlier ones, so a general who is both leader and king gets the
		// king label, and the emperor label beats both.
		if (general.IsLeader) positionText = "太守";
		if (general.IsKing) positionText = "君主";
		if (general.IsEmperor) positionText = "皇帝";
		basic.Find("Position/Text").GetComponent<Text>().text = positionText;
		var property = transform.Find("Property");
		property.Find("Stamina/Text").GetComponent<Text>().text = UIHelper.FormatProperty(general.Stamina);
		property.Find("Force/Text").GetComponent<Text>().text = UIHelper.FormatProperty(general.Force);
		property.Find("Intelligence/Text").GetComponent<Text>().text = UIHelper.FormatProperty(general.Intelligence);
		property.Find("Morality/Text").GetComponent<Text>().text = UIHelper.FormatProperty(general.Morality);
		var army = transform.Find("Army");
		army.Find("Type/Text").GetComponent<Text>().text = general.ArmyType.GetDescription();
		// The adaptation descriptions are joined with no separator.
		army.Find("Weapon/Text").GetComponent<Text>().text = string.Join(string.Empty, general.EquipmentAdaptions.Select(e => e.GetDescription()).ToArray());
		army.Find("Amount/Text").GetComponent<Text>().text = general.Army.ToString();
		army.Find("Action/Text").GetComponent<Text>().text = general.Activity.ToString();
		var equipments = transform.Find("Equipment");
		equipments.Find("Weapon").GetComponent<Image>().sprite = ResourceHelper.GetEquipmentImage(general.GetWeapon());
		equipments.Find("Armor").GetComponent<Image>().sprite = ResourceHelper.GetEquipmentImage(general.GetArmor());
		var skillGroup = transform.Find("Skill");
		var skills = general.Skills;

		for (var i = 0; i < skillGroup.childCount; i++)
		{
			var skillBtn = skillGroup.GetChild(i);
			// Buttons past the general's skill count are hidden. The rest are usable only when
			// SkillLogic allows this general to use the skill.
			skillBtn.gameObject.SetActive(i < skills.Length);

			if (i < skills.Length)
			{
				var skill = skills[i];
				skillBtn.GetComponent<Button>().interactable = SkillLogic.CanUseByGeneral(skill, general);
				skillBtn.Find("Text").GetComponent<Text>().text = skill.Name;
				var color = Color.white;
				// The checks run in rising priority, so a skill that is both super and special
				// turns magenta.
				if (skill.IsAdvanced) color = Color.cyan;
				if (skill.IsSuper) color = Color.yellow;
				if (skill.IsSpecial) color = Color.magenta;
				skillBtn.Find("Text").GetComponent<Text>().color = color;
				// Pressing a skill shows its full description near the button, 10 left and 20 up
				// from its spot inside the Skill group. skill and skillBtn are per-iteration
				// variables, so each trigger keeps its own skill.
				ObneLix.AddEventTrigger(skillBtn.gameObject, () => UIHelper.ShowComments((Vector2)(skillGroup.localPosition + skillBtn.localPosition + Vector3.left * 10 + Vector3.up * 20), SkillLogic.GetFullDescription(skill)), EventTriggerType.PointerDown, true);
			}
		}
		var career = transform.Find("Career");
		career.Find("ArmyKillByFight/Text").GetComponent<Text>().text = general.Career.ArmyKillByFight.ToString();
		career.Find("ArmyKillByStategy/Text").GetComponent<Text>().text = general.Career.ArmyKillByStategy.ToString();
		career.Find("GeneralKill/Text").GetComponent<Text>().text = general.Career.GeneralKill.ToString();
		career.Find("GeneralCapture/Text").GetComponent<Text>().text = general.Career.GeneralCapture.ToString();
		career.Find("FightWin/Text").GetComponent<Text>().text = general.Career.FightWin.ToString();
		career.Find("DuelWin/Text").GetComponent<Text>().text = general.Career.DuelWin.ToString();
		career.Find("BattleWin/Text").GetComponent<Text>().text = general.Career.BattleWin.ToString();
		career.Find("StrategySuccess/Text").GetComponent<Text>().text = general.Career.StrategySuccess.ToString();
		career.Find("Development/Text").GetComponent<Text>().text = general.Career.Development.ToString();
		career.Find("DiplomacySuccess/Text").GetComponent<Text>().text = general.Career.DiplomacySuccess.ToString();
		// The comment box is hidden for generals whose comment is empty or null.
		transform.Find("Comments").gameObject.SetActive(!string.IsNullOrEmpty(general.Comment));
		transform.Find("Comments/Text").GetComponent<Text>().text = general.Comment;
	}

	private void Prev()
	{
		_currentIndex--;

		// Stepping back from the first general wraps to the last.
		if (_currentIndex < 0)
		{
			_currentIndex = _generalList.Count - 1;
		}

		DisplayGeneral();
	}

	private void Next()
	{
		_currentIndex++;

		// Stepping past the last general wraps to the first.
		if (_currentIndex >= _generalList.Count)
		{
			_currentIndex = 0;
		}

		DisplayGeneral();
	}

	private void Close()
	{
		Destroy(gameObject);
	}
}
