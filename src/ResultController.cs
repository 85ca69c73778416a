/*
 * Shows a modal message panel over the map for events, kingdom turns and the stages of a player
 * command, and highlights related cities while it is up. Each Show method sets _needClick,
 * _nextAction and _showingResult, then _show resets the panel and highlights the cities collected
 * in _eventCities. A message finishes through _endMessage, reached by a click after
 * MessageController calls _waitMessage, by the Update timer, or by Invoke. For commands,
 * _nextAction is _nextStep, which hides the panel and either ends the player's move through Main
 * or advances DominationController.
 */
using System;
using System.Collections.Generic;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class ResultController : MonoBehaviour
{
    private Transform _imgMessage;

    private Transform _imgResult;

    private Transform _imgClick;

    private Transform _btnOK;

    private Transform _btnCancel;

    private Main _main;

    private AudioClip _sound;

    /// <summary>
    /// When true, finishing the text moves the panel to WaitClick, and a click then ends it.
    /// </summary>
    private bool _needClick;

    private Command _currentCommand;

    /// <summary>
    /// End means _endMessage has already run; it keeps _nextAction from running twice.
    /// </summary>
    private ResultStatus _showingResult;

    private DominationController _domination;

    private MessageController _message;

    private CitiesController _cites;

    private Action _nextAction;

    /// <summary>
    /// Seconds that ShowCommandProcessing waits, taken from the result sound's length.
    /// </summary>
    private float _waitTime;

    private float _waitTimer;

    /// <summary>
    /// Cities highlighted while the panel is open; the list is emptied when highlighting is turned
    /// off.
    /// </summary>
    private List<City> _eventCities;

    /// <summary>
    /// Showing means the text is still appearing; WaitClick means the text is done and a click is
    /// awaited; ShowingWaitClick is a timed display that a click can cut short; End means finished.
    /// </summary>
    private enum ResultStatus
    {
        End,
        Showing,
        WaitClick,
        ShowingWaitClick
    }

    public bool Showing
    {
        get { return gameObject.activeSelf; }
    }

    public void Awake()
    {
        _imgMessage = transform.Find("imgMessage");
        _message = _imgMessage.GetComponentInChildren<MessageController>();
        _imgResult = transform.Find("imgResult");
        _imgClick = transform.Find("imgClick");
        _btnOK = transform.Find("btnOK");
        _btnCancel = transform.Find("btnCancel");
        _main = transform.GetComponentInParent<Main>();
        _cites = transform.parent.GetComponentInChildren<CitiesController>();
        // Only OK is wired here; Cancel's listener is replaced for each command in
        // ShowCommandConfirm.
        _btnOK.GetComponent<Button>().onClick.AddListener(_nextStep);

        _domination = transform.parent.GetComponentInChildren<DominationController>();
        _imgResult.gameObject.SetActive(false);
        _btnOK.gameObject.SetActive(false);
        _btnCancel.gameObject.SetActive(false);
        _imgClick.gameObject.SetActive(false);

        _eventCities = new List<City>();
    }

    private void Update()
    {
        // A click ends a message only after its text has fully appeared and the panel is waiting
        // for a click.
        if (Input.GetMouseButtonDown(0))
            if (_needClick && _showingResult == ResultStatus.WaitClick && !_message.Showing)
            {
                _endMessage();
            }
        if (_showingResult == ResultStatus.ShowingWaitClick)
        {
            _waitTimer += Time.deltaTime;
            // A timed display ends when the timer passes _waitTime, or on a click after 0.6
            // seconds. With a 2.5 second sound, a click at 0.4 s is ignored and one at 0.7 s ends
            // it.
            if (_waitTimer > _waitTime || Input.GetMouseButtonDown(0) && _waitTimer > 0.6f)
            {
                _endMessage();
            }
        }
    }

    public void Hide()
    {
        _main.ToggleHelp(true);
        HighlightCity(false);
        ObneLix.SetActiveWithChildren(gameObject, false, true);
    }

    /// <summary>
    /// Shows text under the generic people portrait; the player must click once the text finishes,
    /// and then nextAction runs.
    /// </summary>
    public void ShowMessage(string message, Action nextAction)
    {
        _needClick = true;
        _showingResult = ResultStatus.Showing;
        _nextAction = nextAction;
        _imgMessage.Find("imgGeneralFace").GetComponent<Image>().sprite = ResourceHelper.GetPeopleImage();
        _imgMessage.Find("txtGeneralName").GetComponent<Text>().text = "各地民众";
        _show();
        _startShowMessage(message);
    }

    /// <summary>
    /// Collects the battle's target city and the event's related cities for highlighting. When a
    /// battle is attached, its attacking leader replaces the reporter. The message is not
    /// click-driven and ends through Invoke.
    /// </summary>
    public void ShowEventMessage(GameEvent eve, Action nextAction)
    {
        _needClick = false;
        _nextAction = nextAction;
        _showingResult = ResultStatus.Showing;

        General reporter = eve.Reporter;
        if (eve.RelatedBattle != null)
        {
            Battle battle = eve.RelatedBattle;
            reporter = battle.AttackCorps.Leader.General.Data;
            _eventCities.Add(battle.TargetCity);
        }
        _eventCities.AddRange(eve.RelatedCities);

        _imgMessage.Find("imgGeneralFace").GetComponent<Image>().sprite = reporter != null ? ResourceHelper.GetGeneralImage(reporter) : ResourceHelper.GetPeopleImage();
        _imgMessage.Find("txtGeneralName").GetComponent<Text>().text = eve.Name;
        _show();
        _startShowMessage(eve.Description);
        UIHelper.ScaleIn(_imgResult.gameObject);
        if (eve.ShowImage)
        {
            _imgResult.GetComponent<Image>().sprite = ResourceHelper.GetEventImage(eve.Type);
        }

        float time = eve.WaitTime;
        if (eve.PlaySound)
        {
            _main.ToggleMusic(false);
            _sound = ResourceHelper.GetMainEventSound(eve.Type);
            // With WaitTime 5 and a 3 second sound, the message ends after 3 seconds.
            time = Mathf.Min(time, _sound.length);
            ObneLix.PlaySound(gameObject, _sound, 0.6f);
        }
        // _endMessage is called by name after time seconds; clicks cannot end it because
        // _needClick is false.
        Invoke("_endMessage", time);
    }

    /// <summary>
    /// The callback goes straight to MessageController rather than to _nextAction, which is cleared
    /// so a later _endMessage runs nothing.
    /// </summary>
    public void ShowKingdomMessage(Kingdom kingdom, Action callback)
    {
        _needClick = false;
        _showingResult = ResultStatus.Showing;
        _nextAction = null;

        General king = kingdom.GetKing();
        _imgMessage.Find("imgGeneralFace").GetComponent<Image>().sprite = ResourceHelper.GetGeneralImage(king);
        _imgMessage.Find("txtGeneralName").GetComponent<Text>().text = king.Name;
        _show();
        _message.ShowMessage(UIHelper.Success(kingdom.Name) + "战略中!", callback, 0f, 0f, false);
    }

    /// <summary>
    /// Highlights the command's own and target cities and shows OK and Cancel. OK runs _nextStep
    /// through the listener added in Awake. Cancel runs the given action, and earlier listeners are
    /// removed so only this one fires.
    /// </summary>
    public void ShowCommandConfirm(Command command, UnityAction cancel)
    {
        _needClick = false;
        _currentCommand = command;
        _nextAction = _nextStep;
        _showingResult = ResultStatus.Showing;

        General commander = command.CurrentGeneral;
        _eventCities.Add(command.CurrentCity);
        _eventCities.Add(command.TargetCity);
        _btnCancel.GetComponent<Button>().onClick.RemoveAllListeners();
        _btnCancel.GetComponent<Button>().onClick.AddListener(cancel);
        _imgMessage.Find("imgGeneralFace").GetComponent<Image>().sprite = ResourceHelper.GetGeneralImage(commander);
        _imgMessage.Find("txtGeneralName").GetComponent<Text>().text = commander.Name;
        _startShowMessage(command.Description);
        _show();
        _btnOK.gameObject.SetActive(true);
        _btnCancel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Shows the order's result image and plays its sound, then ends after the sound's length, or
    /// sooner on a click after 0.6 seconds; _nextStep runs afterwards.
    /// </summary>
    public void ShowCommandProcessing(Command command)
    {
        _needClick = false;
        _currentCommand = command;
        _nextAction = _nextStep;

        _show();
        _main.ToggleMusic(false);
        UIHelper.ScaleIn(_imgResult.gameObject);
        _imgResult.GetComponent<Image>().sprite = ResourceHelper.GetOrderResultImage(command.Order);
        _sound = ResourceHelper.GetOrderResultSound(command.Order);
        ObneLix.PlaySound(gameObject, _sound, 0.6f);
        _waitTime = _sound.length;
        _waitTimer = 0;
        _showingResult = ResultStatus.ShowingWaitClick;
    }

    /// <summary>
    /// Shows the command's result text under its general; once the text is out, a click is needed
    /// before _nextStep runs.
    /// </summary>
    public void ShowCommandResult(Command command)
    {
        _needClick = true;
        _currentCommand = command;
        _showingResult = ResultStatus.Showing;
        _nextAction = _nextStep;

        _imgMessage.Find("imgGeneralFace").GetComponent<Image>().sprite =
            ResourceHelper.GetGeneralImage(_currentCommand.CurrentGeneral);
        _imgMessage.Find("txtGeneralName").GetComponent<Text>().text =
            _currentCommand.CurrentGeneral.Name;
        _show();
        _startShowMessage(command.ResultDescription);
    }

    /// <summary>
    /// Resets the children to the bare message layout and hides Main's help while the panel is up;
    /// callers turn on any extra parts after this.
    /// </summary>
    private void _show()
    {
        gameObject.SetActive(true);
        _btnOK.gameObject.SetActive(false);
        _btnCancel.gameObject.SetActive(false);
        _imgResult.gameObject.SetActive(false);
        _imgMessage.gameObject.SetActive(true);
        _imgClick.gameObject.SetActive(false);

        _main.ToggleHelp(false);
        HighlightCity();
    }

    /// <summary>
    /// Runs at most once per message, because the End check makes later clicks, timers or Invoke
    /// calls do nothing. It restores music and clears highlights before calling _nextAction, since
    /// _nextAction may open the next message.
    /// </summary>
    private void _endMessage()
    {
        if (_showingResult != ResultStatus.End)
        {
            _showingResult = ResultStatus.End;
            _main.ToggleMusic(true);
            HighlightCity(false);
            if (_nextAction != null)
                _nextAction();
        }
    }

    /// <summary>
    /// Callback from MessageController when the text finishes; only a click-driven message still in
    /// Showing moves to WaitClick and shows the click hint.
    /// </summary>
    private void _waitMessage()
    {
        if (_showingResult == ResultStatus.Showing)
        {
            _needClick = true;
            _showingResult = ResultStatus.WaitClick;
            _main.ToggleMusic(true);
            _imgClick.gameObject.SetActive(true);
            _imgClick.GetComponent<Animation>().Show();
        }
    }

    /// <summary>
    /// Hide runs first, clearing highlights and restoring help. Then a Completed command ends the
    /// move; otherwise the header is refreshed and the domination flow advances one step.
    /// </summary>
    private void _nextStep()
    {
        Hide();
        if (_currentCommand.Completed)
        {
            _main.PlayMyTurn();
        }
        else
        {
            _main.UpdateHeader();
            _domination.NextStep(1);
        }
    }

    private void _startShowMessage(string message)
    {
        // Longer text gets a smaller font: more than 50 as counted by UIHelper.CountText uses 16,
        // otherwise 18.
        int fontSize = UIHelper.CountText(message) > 50 ? 16 : 18;
        _imgMessage.Find("txtMessage").GetComponent<Text>().fontSize = fontSize;
        // Only click-driven messages get _waitMessage as their completion callback.
        if (_needClick)
            _message.ShowMessage(message, _waitMessage, 0f, 0f, false);
        else
            _message.ShowMessage(message, null, 0f, 0f, false);
    }

    /// <summary>
    /// Sets IsTarget on the controller of each listed city, skipping null entries such as a missing
    /// TargetCity. Turning highlighting off also empties the list, so the next message starts with
    /// no highlights.
    /// </summary>
    private void HighlightCity(bool highlight = true)
    {
        foreach (City city in _eventCities)
        {
            if (city != null)
            {
                CityController cityController = _cites.GetCityControllerByData(city);
                cityController.IsTarget = highlight;
            }
        }
        if (!highlight)
            _eventCities.Clear();
    }
}
