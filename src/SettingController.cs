using UnityEngine;
using UnityEngine.UI;
using Game;
using Game.Logic;

/// <summary>
/// Settings panel: Update pushes the control states into GameInstance every frame, and OnDisable
/// saves them.
/// </summary>
public class SettingController : MonoBehaviour
{
    private Toggle _music;

    private Toggle _mapLine;

    private Toggle _generalNeverDie;

    private SliderBar _volSilder;

    private Toggle[] _betrayLevels;

    private Toggle[] _gameModes;

    private Toggle[] _eventDetails;

    public string SceneName { get; set; }

    public bool NeedLoadGame { get; set; }

    private void Awake()
    {
        _music = transform.Find("Options/Music").GetComponent<Toggle>();
        _mapLine = transform.Find("Options/MapLine").GetComponent<Toggle>();
        _generalNeverDie = transform.Find("Options/GeneralNeverDie").GetComponent<Toggle>();
        _volSilder = transform.Find("Options/Volumn/Silder").GetComponent<SliderBar>();
        _betrayLevels = transform.Find("Options/BetrayLevel").GetComponentsInChildren<Toggle>();
        _gameModes = transform.Find("Options/GameMode").GetComponentsInChildren<Toggle>();
        _eventDetails = transform.Find("Options/EventDetail").GetComponentsInChildren<Toggle>();

        // Defaults set in Awake so a caller can override them after instantiating and before Start
        // reads them.
        NeedLoadGame = true;
        SceneName = string.Empty;
    }

    void Start()
    {
        // Settings are reloaded before the controls are set so they show the stored values.
        GameInstance.LoadSetting();

        _music.isOn = GameInstance.Music;
        _mapLine.isOn = GameInstance.MapLine;
        _generalNeverDie.isOn = GameInstance.GeneralNeverDie;
        // Volume is kept as 0..1 and shown as a 0..100 integer; e.g. 0.75 shows as 75.
        _volSilder.CurrentValue = (int)(GameInstance.Volumn * 100);

        // Toggle index equals the stored level, so the child order under each group must match the
        // level numbering.
        for (int i = 0; i < _betrayLevels.Length; i++)
        {
            _betrayLevels[i].isOn = (i == GameInstance.BetrayLevel);
        }

        for (int i = 0; i < _eventDetails.Length; i++)
        {
            _eventDetails[i].isOn = (i == GameInstance.EventDetailLevel);
        }

        for (int i = 0; i < _gameModes.Length; i++)
        {
            _gameModes[i].isOn = (i == (int)GameInstance.Mode);
        }

        // Battle save appears only in the Battle scene during the player's turn.
        transform.Find("BattleSave").gameObject.SetActive(SceneName == "Battle" && BattleLogic.Current != null && BattleLogic.GetCurrentSide() == BattleLogic.Current.PlayerSide);
        transform.Find("Load").gameObject.SetActive(NeedLoadGame);
    }

    private void OnDisable()
    {
        GameInstance.SaveSetting();
    }

    void Update()
    {
        GameInstance.Music = _music.isOn;      
        GameInstance.MapLine = _mapLine.isOn;
        GameInstance.GeneralNeverDie = _generalNeverDie.isOn;
        GameInstance.Volumn = _volSilder.CurrentValue / 100f ;

        ObneLix.SetGlobalAudioVolumn(GameInstance.Volumn);

        for (int i = 0; i < _betrayLevels.Length; i++)
        {
            if (_betrayLevels[i].isOn)
            {
                GameInstance.BetrayLevel = i;
            }
        }

        for ( int i = 0; i < _eventDetails.Length ;i ++)
        {
            if ( _eventDetails[i].isOn)
            {
                GameInstance.EventDetailLevel = i;
            }
        }

        for (int i = 0; i < _gameModes.Length; i++)
        {
            if (_gameModes[i].isOn)
            {
                GameInstance.Mode = (GameMode)i;
            }
        }
    }

    public void Close()
    {
        // Deactivating first fires OnDisable right away, so settings are saved before the deferred
        // destroy.
        gameObject.SetActive(false);
        GameObject.DestroyObject(gameObject);

    }

    public void Restart()
    {
        UIHelper.ShowConfirmBox("是否回到标题画面重新开始", () => {
            Close();
            UIHelper.FadeOut("Title");
        });
    }

    public void LoadGame()
    {
        UIHelper.ShowGameLoad();
    }

    public void SaveBattle()
    {
        if (SecurityHelper.InFunctions(1))
        {
            UIHelper.ShowConfirmBox("是否中断当前的战役，并回到标题画面？", () => {
                Close();
                GameData.SaveCurrentBattle(BattleLogic.Current.Data);
                UIHelper.FadeOut("Title");
            });
        }

    }
}
