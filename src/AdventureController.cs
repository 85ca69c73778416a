/*
 * Runs the adventure choice panel. Awake links each fixed option button to Choice with its
 * AdventureChoice value, and Show fills in the target general and enables options from the source
 * general's level, city gold and king status. Show must run before any click, because Choice
 * reports through the callback that Show stores. Every option except recall hides the panel and
 * reports (choice, 0). Recall first opens a picker of dead generals and reports the picked
 * general's id instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Game;
using Game.Data;
using Game.Logic;

public class AdventureController : MonoBehaviour {

    private Action<AdventureChoice, Int16> _onChoice;
    private Button Leave;
    private Button UpgrateGeneral;
    private Button RollArmyType;
    private Button RecallDeadGeneral;
    private Button ForgetSkill4;
    private Button ForgetSkill8;
    private Button ForgetSkill12;
    private Button GetFood;
    private Transform recallGeneralSelect;
    
    void Awake()
    {
        Leave = ObneLix.GetChildComponent<Button>(transform, "Leave");
        UpgrateGeneral = ObneLix.GetChildComponent<Button>(transform, "UpgrateGeneral");
        RollArmyType = ObneLix.GetChildComponent<Button>(transform, "RollArmyType");
        RecallDeadGeneral = ObneLix.GetChildComponent<Button>(transform, "RecallDeadGeneral");
        ForgetSkill4 = ObneLix.GetChildComponent<Button>(transform, "ForgetSkill4");
        ForgetSkill8 = ObneLix.GetChildComponent<Button>(transform, "ForgetSkill8");
        ForgetSkill12 = ObneLix.GetChildComponent<Button>(transform, "ForgetSkill12");
        GetFood = ObneLix.GetChildComponent<Button>(transform, "GetFood");
        recallGeneralSelect = transform.Find("RecallGeneralSelect");
        recallGeneralSelect.localPosition = Vector3.zero;
        recallGeneralSelect.gameObject.SetActive(false);
        // The picker's Close button counts as leaving the whole adventure: Choice(None) also hides
        // the main panel and reports None.
        ObneLix.GetChildComponent<Button>(recallGeneralSelect, "Close").onClick.AddListener(() =>
        {
            recallGeneralSelect.gameObject.SetActive(false);
            Choice(AdventureChoice.None);
        });
        // RecallDeadGeneral gets no listener here, because its handler depends on the fee that
        // Show reads.
        Leave.onClick.AddListener(() => Choice(AdventureChoice.None));
        UpgrateGeneral.onClick.AddListener(() => Choice(AdventureChoice.UpgradeGeneral));
        RollArmyType.onClick.AddListener(() => Choice(AdventureChoice.RollArmyType));
        ForgetSkill4.onClick.AddListener(() => Choice(AdventureChoice.ForgetSkill4));
        ForgetSkill8.onClick.AddListener(() => Choice(AdventureChoice.ForgetSkill8));
        ForgetSkill12.onClick.AddListener(() => Choice(AdventureChoice.ForgetSkill12));
        GetFood.onClick.AddListener(() => Choice(AdventureChoice.GetFood));
    }

    public void Show(General sourceGeneral, General targetGeneral, Action<AdventureChoice, Int16> OnChoice)
    {
        _onChoice = OnChoice;
        ObneLix.GetChildComponent<Image>(transform, "General").sprite = ResourceHelper.GetGeneralImage(targetGeneral);
        ObneLix.GetChildComponent<Text>(transform, "General/Name").text = targetGeneral.Name;
        // Upgrading is offered only while the source general is below
        // GameParams.GENERAL_MAX_LEVEL.
        UpgrateGeneral.interactable = sourceGeneral.Level < GameParams.GENERAL_MAX_LEVEL;
        var recallFee = Adventure.GetRecallDeadGeneralFee();
        // Recall stays clickable only when the source general's city holds at least the fee in
        // gold.
        RecallDeadGeneral.interactable = DataExtension.GetCity(sourceGeneral).Gold >= recallFee;
        // The fee label shows the amount, or "free", set afresh each time the panel shows.
        ObneLix.GetChildComponent<Text>(RecallDeadGeneral.transform, "Fee").text = recallFee > 0 ? recallFee + "金" : "免费";
        // The panel is shown again for each adventure: the last one's recall listener goes first.
        RecallDeadGeneral.onClick.RemoveAllListeners();
        // A paid recall asks for confirmation before going on to the picker; for example, a fee of
        // 100 shows "100金" and a confirm box. A free recall goes straight to Choice.
        if (recallFee > 0)
        {
            RecallDeadGeneral.onClick.AddListener(() =>
            {
                UIHelper.ShowConfirmBox(string.Format("是否消耗{0}金复活一个先将", recallFee), () => Choice(AdventureChoice.RecallDeadGeneral));
            });
        }
        else
        {
            RecallDeadGeneral.onClick.AddListener(() =>
            {
                Choice(AdventureChoice.RecallDeadGeneral);
            });
        }

        // The forget-skill options appear only for the player's own king, which needs both
        // IsCustom and IsKing.
        bool isMyKing = sourceGeneral.IsCustom && sourceGeneral.IsKing;

        // Only the first normal skill is offered, and its name goes into the button label in red.
        // The two blocks below do the same for the advanced and super tiers.
        Skill skill4 = sourceGeneral.Skills.FirstOrDefault(s => s.IsNormal);
        if (isMyKing && skill4 != null)
        {
            ForgetSkill4.gameObject.SetActive(true);
            ObneLix.GetChildComponent<Text>(ForgetSkill4.transform, "Text").text = string.Format("遗忘<color=red>{0}</color>", skill4.Name);
        }
        else
        {
            ForgetSkill4.gameObject.SetActive(false);
        }

        Skill skill8 = sourceGeneral.Skills.FirstOrDefault(s => s.IsAdvanced);
        if (isMyKing && skill8 != null)
        {
            ForgetSkill8.gameObject.SetActive(true);
            ObneLix.GetChildComponent<Text>(ForgetSkill8.transform, "Text").text = string.Format("遗忘<color=red>{0}</color>", skill8.Name);
        }
        else
        {
            ForgetSkill8.gameObject.SetActive(false);
        }

        Skill skill12 = sourceGeneral.Skills.FirstOrDefault(s => s.IsSuper);
        if (isMyKing && skill12 != null)
        {
            ForgetSkill12.gameObject.SetActive(true);
            ObneLix.GetChildComponent<Text>(ForgetSkill12.transform, "Text").text = string.Format("遗忘<color=red>{0}</color>", skill12.Name);
        }
        else
        {
            ForgetSkill12.gameObject.SetActive(false);
        }
        // The panel slides in only after all options are set, so it never shows the last
        // adventure's state.
        UIHelper.MoveIn(this.gameObject, Vector2.zero, Vector2.down);
    }

    private void Hide()
    {
        UIHelper.MoveOut(this.gameObject, Vector2.up, true);
    }

    /// <summary>
    /// Every path ends in Hide plus exactly one _onChoice call, except that recall defers both
    /// until a general is picked.
    /// </summary>
    private void Choice(AdventureChoice choice)
    {
        if (choice == AdventureChoice.RecallDeadGeneral)
        {
            // The main panel stays up behind the picker, and its id reaches _onChoice only after
            // Select is pressed.
            ShowRecallGeneralSelect((generalid) =>
            {
                Hide();
                _onChoice(choice, generalid);
            });
        }
        else
        {
            Hide();
            _onChoice(choice, 0);
        }
    }

    private void ShowRecallGeneralSelect(Action<Int16> onSelect)
    {
        recallGeneralSelect.gameObject.SetActive(true);
        // Candidates are generals that are dead and not advanced. RandomItems(5) draws the ones
        // that fill the slots below.
        var generals = GameData.GetAllGenerals().Where(g => !g.IsAdvanced && g.Status == GeneralStatus.Dead).RandomItems(5);
        var list = recallGeneralSelect.Find("List");
        // The number of slots is the child count of List. Slots with no candidate are hidden, so
        // with no dead generals only Close is left.
        for (var i = 0; i < list.childCount; i++)
        {
            var btn = list.GetChild(i);
            if (i < generals.Length)
            {
                var general = generals[i];
                btn.gameObject.SetActive(true);
                btn.GetComponent<Image>().sprite = ResourceHelper.GetGeneralImage(general);
                ObneLix.GetChildComponent<Text>(btn, "Name").text = general.Name;
                var head = btn.GetComponent<Button>();
                // Slots are reused on every opening, so old listeners are cleared before new ones
                // bind to this general.
                head.onClick.RemoveAllListeners();
                head.onClick.AddListener(() =>
                {
                    // Tapping the portrait only shows the general's details; Select is what
                    // commits the pick.
                    UIHelper.ShowGeneralPanel(new General[] { general });
                });
                var selectBtn = ObneLix.GetChildComponent<Button>(btn, "Select");
                selectBtn.onClick.RemoveAllListeners();
                selectBtn.onClick.AddListener(() =>
                {
                    recallGeneralSelect.gameObject.SetActive(false);
                    // The picker closes before reporting. The onSelect callback from Choice then
                    // hides the main panel and passes general.Id on.
                    onSelect(general.Id);
                });
            }
            else
            {
                btn.gameObject.SetActive(false);
            }
        }
    }
}
