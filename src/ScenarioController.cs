using System;
using Game;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The new-game panel of the title (palScenario): a button per scenario, usable only when the
/// scenario is available, and a toggle per difficulty. A scenario button starts that scenario at
/// the chosen difficulty and goes to the kingdom selection.
/// </summary>
public class ScenarioController : MonoBehaviour
{
    const string SCENARIO_PREFIX = "Scenario";

    void OnEnable()
    {
        var list = transform.Find("Scenarios");
        list.ClearChildren();
        var scenarios = GameData.GetAllScenarios();
        for (int i = 0; i < scenarios.Length; i++)
        {
            var scenario = scenarios[i];
            var btn = ObneLix.Instantiate<GameObject>("Title/btnScenario", list, new Vector3(0, -50 * i), true, true);
            btn.name = SCENARIO_PREFIX + scenario.Id;
            btn.GetComponentInChildren<Text>().text = scenario.StartYear + "年 " + scenario.LongName;
            btn.GetComponent<Button>().interactable = scenario.Available;
            btn.GetComponent<Button>().onClick.AddListener(() => StartGame(scenario));
        }
    }

    void StartGame(GameScenario scenario)
    {
        GameData.StartGamePlay(scenario, SelectedDifficulty());
        UIHelper.FadeOut("Select");
    }

    /// <summary>
    /// The difficulty whose toggle (Difficulty/Pawn ... Difficulty/God) is on; Pawn when none is.
    /// </summary>
    Difficulty SelectedDifficulty()
    {
        foreach (Difficulty difficulty in Enum.GetValues(typeof(Difficulty)))
        {
            if (difficulty != Difficulty.None && transform.Find("Difficulty/" + difficulty).GetComponent<Toggle>().isOn)
            {
                return difficulty;
            }
        }
        return Difficulty.Pawn;
    }
}
