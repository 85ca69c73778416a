using System;
using Game.Data;
using UnityEngine;

/// <summary>
/// The screen side of UIHelper: opens the game's dialogs and panels, slides and scales panels, and
/// changes scenes behind a camera fade. A dialog or panel is made from its prefab under the scene's
/// UI root and found by its controller, which destroys it again on close.
/// </summary>
public static partial class UIHelper
{
    private const string UI_ROOT = "UI";
    private const float SHOW_TIME = 0.6f;
    private const float FADE_TIME = 0.5f;
    /// <summary>
    /// How far a panel slides in or out, in canvas units; enough to leave the screen.
    /// </summary>
    private const float MOVE_DISTANCE = 1600f;
    private const int SCREEN_WIDTH = 1600;
    private const int SCREEN_HEIGHT = 960;

    public static void InitGameUI()
    {
        SetScreenResolution(Application.isMobilePlatform ? ScreenMode.Mobile : ScreenMode.Normal);
    }

    /// <summary>
    /// Min is a half-size window; mobile screens always fill the screen.
    /// </summary>
    public static void SetScreenResolution(ScreenMode mode)
    {
        switch (mode)
        {
            case ScreenMode.Normal:
                Screen.SetResolution(SCREEN_WIDTH, SCREEN_HEIGHT, false);
                break;
            case ScreenMode.Min:
                Screen.SetResolution(SCREEN_WIDTH / 2, SCREEN_HEIGHT / 2, false);
                break;
            default:
                Screen.SetResolution(SCREEN_WIDTH, SCREEN_HEIGHT, true);
                break;
        }
    }

    /// <summary>
    /// Shows the panel and slides it to showPos, moving in the direction dir.
    /// </summary>
    public static void MoveIn(GameObject go, Vector2 showPos, Vector2 dir)
    {
        go.SetActive(true);
        go.transform.localPosition = showPos;
        iTweenHelper.LocalMoveFrom(go, showPos - dir * MOVE_DISTANCE, SHOW_TIME);
    }

    /// <summary>
    /// Slides the panel off the screen in the direction dir; unless hide is false it is deactivated once out.
    /// </summary>
    public static void MoveOut(GameObject go, Vector2 dir, bool hide = true)
    {
        if (hide)
        {
            go.AttachiTweenCompleteEvent(() => go.SetActive(false));
        }
        iTweenHelper.LocalMoveTo(go, (Vector2)go.transform.localPosition + dir * MOVE_DISTANCE, SHOW_TIME);
    }

    public static void ScaleIn(GameObject go)
    {
        iTweenHelper.ScaleFrom(go, Vector3.zero, SHOW_TIME);
    }

    /// <summary>
    /// Called by a scene's controller when it starts.
    /// </summary>
    public static void FadeIn()
    {
        new GameObject("Fade").CameraFadeIn(FADE_TIME);
    }

    /// <summary>
    /// Fades the screen out, then changes to the scene.
    /// </summary>
    public static void FadeOut(string sceneName)
    {
        var fade = new GameObject("Fade");
        fade.AttachiTweenCompleteEvent(() => SceneHelper.ToScene(sceneName));
        fade.CameraFadeOut(FADE_TIME);
    }

    public static void ShowConfirmBox(string message, Action yes, Action no = null, Sprite image = null)
    {
        _showConfirmBox(null, message, yes, no, image);
    }

    /// <summary>
    /// Over a panel that is itself on top: the box goes where the message box is.
    /// </summary>
    public static void ShowConfirmBoxInTop(string message, Action yes, Action no = null, Sprite image = null)
    {
        _showConfirmBox(MessageBox.Current.transform.parent, message, yes, no, image);
    }

    private static void _showConfirmBox(Transform parent, string message, Action yes, Action no, Sprite image)
    {
        var box = _open<ConfirmBoxController>("UI/palConfirm", parent);
        box.Image = image;
        box.Show(message, yes, no);
    }

    public static void ShowInputBox(string message, Action<string> input)
    {
        _open<ConfirmBoxController>("UI/palConfirm").Input(message, input);
    }

    public static void ShowNotification(string title, string content, Action callback = null)
    {
        _open<NotificationController>("UI/palNotification").Show(title, content, callback);
    }

    /// <summary>
    /// An open general panel is reused, so only one is on the screen.
    /// </summary>
    public static void ShowGeneralPanel(General[] generals, General current = null)
    {
        (GeneralPanel.Current ?? _open<GeneralPanel>("UI/palGeneral")).LoadGenerals(generals, current);
    }

    public static void ShowComments(Vector2 position, string message)
    {
        _open<Comments>("UI/palComments").Spawn(position, message);
    }

    /// <summary>
    /// scene names the scene the settings are opened from; needLoadGame shows the load button.
    /// </summary>
    public static void ShowSetting(string scene, bool needLoadGame = false)
    {
        var setting = _open<SettingController>("UI/palSetting");
        setting.SceneName = scene;
        setting.NeedLoadGame = needLoadGame;
    }

    public static void ShowGameLoad()
    {
        _open<SaveSelectController>("Title/palSave").Show(SaveSelectController.Usage.Load);
    }

    public static void ShowAllGenerals()
    {
        _open<AllGenerals>("Main/palAllGenerals").Show();
    }

    public static void ShowAllCities()
    {
        _open<AllCities>("Main/palAllCities").Show();
    }

    public static void ShowAllTasks()
    {
        _open<AllTasks>("Main/palAllTasks").Show();
    }

    /// <summary>
    /// Makes the prefab under parent, or under the scene's UI root, and gives its controller.
    /// </summary>
    private static T _open<T>(string prefab, Transform parent = null) where T : Component
    {
        if (parent == null)
        {
            parent = GameObject.Find(UI_ROOT).transform;
        }
        return ObneLix.Instantiate<GameObject>(prefab, parent).GetComponent<T>();
    }
}
