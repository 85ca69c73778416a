using System;
using System.Text;
using UnityEngine;

namespace UIControls
{
    /// <summary>
    /// Sign-in by phone, offered when the device sign-in is refused: asks for the phone number, has
    /// the service send a code to it, then asks for the code and signs in with both.
    /// </summary>
    public class MobileLogin : MonoBehaviour
    {
        public static MobileLogin Current;

        void Awake()
        {
            Current = this;
        }

        void OnDestroy()
        {
            Current = null;
        }

        public void Show()
        {
            UIHelper.ShowInputBox("请输入手机号", mobile =>
                StartCoroutine(NetworkHelper.HttpPost(NetworkHelper.SEND_SMS, Body(mobile, null), result =>
                {
                    if (result.Success)
                    {
                        UIHelper.ShowInputBox("请输入短信验证码", code => Login(mobile, code));
                    }
                    else
                    {
                        MessageBox.Current.Show(result.Message, 1.5f);
                    }
                })));
        }

        void Login(string mobile, string code)
        {
            StartCoroutine(NetworkHelper.HttpPost(NetworkHelper.SMS_LOGIN, Body(mobile, code), result =>
            {
                if (result.Success)
                {
                    MessageBox.Current.Show("登录成功", 1.5f);
                    // The session comes as the device sign-in's does: Base64, then AES with DLK.
                    var json = Encoding.UTF8.GetString(SecurityHelper.AESDecrypt(Convert.FromBase64String(result.Content), SecurityHelper.DLK));
                    SecurityHelper.Session = JsonUtility.FromJson<GameSession>(json);
                }
                else
                {
                    MessageBox.Current.Show(result.Message, 1.5f);
                }
            }));
        }

        /// <summary>
        /// The sign-in info of this device with the phone number and code, as RSA-encrypted JSON.
        /// </summary>
        static string Body(string mobile, string code)
        {
            return SecurityHelper.RSAEncrypt(JsonUtility.ToJson(SecurityHelper.GetMobileLoginInfo(mobile, code)));
        }
    }
}
