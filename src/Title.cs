/*
 * Drives the title screen. Awake loads settings and game data and wires up the notification and
 * device buttons; Start begins the server handshake and animates the menu; Update watches debug
 * keys that work only on Windows. The handshake runs as two chained coroutines. EnterGame fetches
 * the public key and decrypts it into SecurityHelper.PK, and only its success callback calls
 * DeviceLogin, which posts the encrypted device info and stores the returned session. The other
 * public methods are menu actions.
 */
using Game;
using Game.Data;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.IO;
using UIControls;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Game.Logic;

/// <summary>
/// Expects these children under palBack: Notification, Device, FullScreen, Version, Functions and
/// BattleLoad, plus palScenario directly under its transform.
/// </summary>
[DisallowMultipleComponent]
public class Title: MonoBehaviour
{
    public void Awake()
    {
        // The mobile save path is set before LoadSetting and InitGameData run.
        if (Application.isMobilePlatform)
        {
            GameData.SAVE_PATH = Application.persistentDataPath;
        }
        GameInstance.LoadSetting();
        GameData.InitGameData();

        ResourceHelper.UnloadAll();
        GameInstance.RecyleResource();

        // Find returns null for a missing path, and GetComponent would then throw.
        this._notification = this.transform.Find("palBack/Notification").GetComponent<UnityEngine.UI.Button>();
        _notification.onClick.AddListener(ShowNotification);
        this._device = this.transform.Find("palBack/Device").GetComponent<UnityEngine.UI.Button>();
        _device.onClick.AddListener(ShowDeviceInfo);
    }

    void Start()
    {
        // Returns at once when a session already exists; otherwise it starts the network
        // handshake.
        EnterGame();
        UIHelper.InitGameUI();

        this.transform.Find("palBack/FullScreen").gameObject.SetActive(Application.platform == RuntimePlatform.WindowsPlayer);
        this.transform.Find("palBack/Version").GetComponent<Text>().text = string.Format("ver {0}", Application.version);
        iTweenHelper.PunchScale(this.transform.Find("palBack/Version").gameObject, Vector3.one * 2, 1.5f, 0, false);
        // Slides the menu up from half a screen below its resting place over 0.6 seconds.
        iTweenHelper.LocalMoveFrom(this.transform.Find("palBack/Functions").gameObject, this.transform.Find("palBack/Functions").localPosition + Vector3.down * Screen.height / 2, 0.6f, 0, false, iTween.EaseType.easeOutCubic);
        this.transform.Find("palBack/BattleLoad").gameObject.SetActive(GameData.HasBattleSave());
        // The button is enabled only if a notification JSON is stored under this key.
        _notification.interactable = PlayerPrefs.HasKey(NOTIFICATIOIN_JSON);
    }

    const string NOTIFICATIOIN_JSON = "notificatioin_json";
    private Button _notification;
    private Button _device;

    void Update()
    {
        if(Application.platform==RuntimePlatform.WindowsPlayer  || Application.platform ==  RuntimePlatform.WindowsEditor)
        {
            // F12 switches to data from a Data folder beside the program, once only, and only if
            // that folder exists; InitGameData(true) then reloads the data.
            if(Input.GetKeyUp(KeyCode.F12) && Directory.Exists("Data") && !GameInstance.UseExternalData)
            {
                UIHelper.ShowNotification("打开外部数据方式", "请把数据复制到程序同级的Data目录下");
                GameInstance.UseExternalData = true;
                GameData.InitGameData(true);
            }
        }

        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
        {
            // The local-service flag, security reset and scene reload run only inside the
            // notification's callback, not on the key press itself.
            if (Input.GetKeyUp(KeyCode.F11) && !GameInstance.UseLocalService)
            {
                UIHelper.ShowNotification("本地服务模式", "请先运行本地服务", () =>
                {
                    GameInstance.UseLocalService = true;
                    SecurityHelper.Reset();
                    AlleriaScene.Reload();

                });
            }
        }
    }

    public void ExitGame()
    {
        Application.Quit();
    }

    public void NewGame()
    {
        var palScenario = this.transform.Find("palScenario");
        palScenario.localPosition = Vector3.zero;
        palScenario.gameObject.SetActive(true);
    }

    public void LoadGame()
    {
        UIHelper.ShowGameLoad();
    }

    public void ShowSetting()
    {
        UIHelper.ShowSetting("Title");
    }

    public void LoadBattle()
    {
        // On confirm, the saved battle is loaded and started. If the load returns null, nothing
        // happens and the title screen stays.
        UIHelper.ShowConfirmBox("是否继续之前的战役,继续游戏后该存档会被清除？", () =>
            {
                var battleData = GameData.LoadCurrentBattle();
                if (battleData != null)
                {
                    var battle = new Game.Logic.Battle(battleData, true);
                    BattleLogic.StartBattle(battle);

                    UIHelper.FadeOut("Battle");
                }
            }
        );
    }

    private void EnterGame()
    {
        if (SecurityHelper.Session != null && "dream-service.example" != null)
        {
            return;
        }

        // This message stays up until the key arrives or the error text replaces it; no retry
        // follows an error.
        MessageBox.Current.Show("连接霸王的梦想服务器...");
        StartCoroutine(NetworkHelper.HttpGet(NetworkHelper.GET_PUBLIC_KEY, result =>
        {
            // The response content is Base64; it is AES-decrypted with SecurityHelper.DLK and read
            // as UTF-8 to give the public key.
            SecurityHelper.PK = System.Text.Encoding.UTF8.GetString(SecurityHelper.AESDecrypt(System.Convert.FromBase64String(result.Content), SecurityHelper.DLK));
            Debug.Log("dream-service.example");
            MessageBox.Current.Hide();
            DeviceLogin();
        }, error =>
        {
            MessageBox.Current.Show("无法连接梦想服务器,请检查网络环境!");
        }));
    }

    private void DeviceLogin()
    {
        MessageBox.Current.Show("以本机登录游戏...");
        var deviceLogin = SecurityHelper.GetDeviceLoginInfo();
        // The device login info is serialized to JSON and RSA-encrypted before posting.
        string body = SecurityHelper.RSAEncrypt(JsonUtility.ToJson(deviceLogin));
        StartCoroutine(NetworkHelper.HttpPost(NetworkHelper.DEVICE_LOGIN, body, result =>
        {
            Debug.Log(result.Content);
            if (result.Success)
            {
                MessageBox.Current.Show("欢迎你再次进入霸王的梦想", time: 1.5f);
                // A successful reply is decoded the same way as the public key, Base64 then AES
                // then UTF-8, and parsed into the session.
                var json = System.Text.Encoding.UTF8.GetString(SecurityHelper.AESDecrypt(System.Convert.FromBase64String(result.Content), SecurityHelper.DLK));
                SecurityHelper.Session = JsonUtility.FromJson<GameSession>(json);
            }
            else
            {
                MobileLogin.Current.Show();
                MessageBox.Current.Show(result.Message + " 请用手机登录!", time: 1.5f);
            }
        }));
    }

    private void ShowNotification()
    {
        //读本地
        if (!PlayerPrefs.HasKey(NOTIFICATIOIN_JSON))
        {
            return;
        }

        // The title and content are shown only when parsing yields an object.
        var notification = JsonUtility.FromJson<GameNotification>(PlayerPrefs.GetString(NOTIFICATIOIN_JSON));
        if (notification != null)
        {
            UIHelper.ShowNotification(notification.NotificationTitle, notification.NotificationContent);
        }
    }

    private void ShowDeviceInfo()
    {
        // Shows this device's ID and name, then the session's device and mobile if logged in,
        // otherwise a hint to restart.
        string info = "当前设备号:" + SecurityHelper.GetDeviceID() + "\n";
        info += "当前设备名:" + SystemInfo.deviceName + "\n\n";
        if (SecurityHelper.Session != null)
        {
            info += "登录设备号:" + SecurityHelper.Session.DeviceIdentity + "\n";
            info += "登录手机号:" + SecurityHelper.Session.Mobile + "\n";
        }
        else
        {
            info += "无登录信息,请重开游戏";
        }

        UIHelper.ShowNotification("设备和登录信息",info);
    }

}
