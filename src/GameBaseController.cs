/*
 * Scene controller that, each frame, syncs global audio with the game's music setting and counts
 * play time in whole seconds while recording. It also maps F1, F2 and Escape to screen modes. In
 * editor or debug builds it adds a debug-mode toggle and a cheat command box.
 */
using UnityEngine;
using Game;
using Game.Data;

public class GameBaseController : MonoBehaviour
{

    public bool RecordGamePlay = false;

    private AudioSource MainAudio;

    private bool _musicOn = true;
    private float _timer = 0;

    #region life cycle
    void Awake()
    {
        if (MainAudio == null)
            MainAudio = GetComponent<AudioSource>();
        // _musicOn is not updated here, so when music is off Update applies the setting once more
        // on the first frame and then tracks changes.
        ObneLix.ToggleGlobalAudio(Game.GameInstance.Music);
    }

    // Update is called once per frame
    void Update()
    {
        if (Game.GameInstance.Music != _musicOn)
        {
            //刷新音乐状态
            ObneLix.ToggleGlobalAudio(Game.GameInstance.Music);
            _musicOn = Game.GameInstance.Music;
        }

        GamePlay play = GameData.CurrentPlay;
        if (play != null && RecordGamePlay)
        {
            _timer += Time.deltaTime;
            // Time past a full second is kept: 0.98 + 0.05 = 1.03 adds a second and leaves 0.03,
            // so the frame rate does not skew the count.
            if (_timer >= 1)
            {
                play.PlayTime++;
                _timer -= 1;
            }
        }

        //全屏
        if (Input.GetKeyDown(KeyCode.F1))
            UIHelper.SetScreenResolution(ScreenMode.FullScreen);
        if (Input.GetKeyDown(KeyCode.F2))
            UIHelper.SetScreenResolution(ScreenMode.Min);
        if (Input.GetKeyDown(KeyCode.Escape))
            UIHelper.SetScreenResolution(ScreenMode.Normal);

        // F1 is the same key as full screen above, so in editor or debug builds one press both
        // switches to full screen and toggles debug mode.
        if (Application.platform == RuntimePlatform.WindowsEditor || Debug.isDebugBuild)
        {
            if (Input.GetKeyDown(KeyCode.F1))
            {
                Game.GameInstance.DebugMode = !Game.GameInstance.DebugMode;
                ObneLix.PlaySound(gameObject, "Sound/Ding");
            }
        }

        if (Application.platform == RuntimePlatform.WindowsEditor || Debug.isDebugBuild)
        {
            if (Input.GetKeyDown(KeyCode.F12))
            {
                // F12 opens an input box whose text goes to CheatLogic.PerformCommand.
                UIHelper.ShowInputBox("请输入命令", (string str) =>
                {
                    Game.Logic.CheatLogic.PerformCommand(str);
                });
            }
        }
    }

    #endregion
    /// <summary>
    /// Pauses or resumes only this object's AudioSource, apart from the global toggle applied in
    /// Update.
    /// </summary>
    public void ToggleAudio(bool play)
    {
        if (MainAudio != null)
        {
            if (play)
                MainAudio.UnPause();
            else
                MainAudio.Pause();
        }
    }

}
