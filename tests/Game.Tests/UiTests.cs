using Game.Logic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Game.Tests;

// The screens as the scripts open them through UIHelper, on the engine stand-in.
public class UiTests
{
    [Fact]
    public void AConfirmBoxRunsTheCallbackOfItsAnswer()
    {
        PlayerLoop.Reset();
        var answers = new List<string>();
        UIHelper.ShowConfirmBox("a", () => answers.Add("yes a"), () => answers.Add("no a"));
        UIHelper.ShowConfirmBox("b", () => answers.Add("yes b"), () => answers.Add("no b"));
        var boxes = GameObject.Find("UI").transform.GetComponentsInChildren<ConfirmBoxController>();

        boxes[0].transform.Find("Yes").GetComponent<Button>().onClick.Invoke();
        boxes[1].transform.Find("No").GetComponent<Button>().onClick.Invoke();
        PlayerLoop.RunFrame();

        Assert.Equal(new[] { "yes a", "no b" }, answers);
        Assert.Empty(GameObject.Find("UI").transform.GetComponentsInChildren<ConfirmBoxController>());
    }

    // The map's message box closes on its own countdown only, and a box that the closing one's callback shows stays.
    [Fact]
    public void AMessageBoxClosesOnItsOwnTime()
    {
        TestGame.Start(1);
        TestGame.MainScene();
        var box = MessageBox.Current;
        box.Show("a", 1.5f);
        PlayerLoop.RunFor(1);
        box.Show("b");
        PlayerLoop.RunFor(2);
        var stays = box.gameObject.activeSelf;

        box.Show("c", 0.5f, () => box.Show("d"));
        PlayerLoop.RunFor(2);
        SecurityHelper.Session = null;
        Assert.Equal((true, true, "d"), (stays, box.gameObject.activeSelf, box.TextBox.text));
    }

    // J3: Title.NewGame opens palScenario; a scenario button starts it at the chosen difficulty.
    [Fact]
    public void TheScenarioPanelStartsTheChosenScenarioAndGoesToSelect()
    {
        TestGame.Load("Title");
        var title = GameObject.Find("Title").GetComponent<Title>();

        title.NewGame();
        var panel = title.transform.Find("palScenario");
        panel.Find("Difficulty/King").GetComponent<Toggle>().isOn = true;
        TestGame.Click(panel.Find("Scenarios/Scenario1"));

        Assert.Equal("Select", SceneManager.GetActiveScene().name);
        Assert.Equal((1, Difficulty.King), (GameData.CurrentPlay.ScenarioId, GameData.CurrentPlay.Difficulty));
    }
}
