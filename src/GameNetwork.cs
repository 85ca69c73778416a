/*
 * Wraps the game's web service. It defines JSON-shaped types for results, products, product
 * requests and sessions, endpoint URLs built from a base address, and helpers that post to or get
 * a URL. Each helper parses the response as a GameResult and passes it to a callback. HttpPost and
 * HttpGet yield on the request, so they must be run as coroutines, for example through
 * StartCoroutine.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Text;
using System.Collections.Generic;

public class GameResult
{
    /// <summary>
    /// JsonUtility fills these fields from matching keys in the response. Content stays a string,
    /// so any nested payload needs a second parse by the caller.
    /// </summary>
    public bool Success;
    public string Message;
    public string Content;
}

/// <summary>
/// Marked serializable so JsonUtility can read it as a nested or array element.
/// </summary>
[Serializable]
public class GameProduct
{
    public int ProductID;
    public string FuncNameString;
    public string Description;
    public int NeedPoint;
}

public class GameProductRequest
{
    public string Mobile;
    public int ProductID;
}

public class GameSession
{
    public string Mobile;
    public string DeviceIdentity;
    public string EncUserSecretKey;
    public string EncFuncString;            //点卡用
    public int TotalPoints;
}

public static class NetworkHelper
{
    public static string BASE
    {
        get
        {
            // Editor runs and UseLocalService both point at a service on this machine; every other
            // build uses the remote host over HTTPS. All endpoint URLs are built from this value
            // when read.
            return Application.isEditor || Game.GameInstance.UseLocalService ? "http://localhost:8888/api/" : "https://game-service.example:8888/api/";
        }
    }

    /// <summary>
    ///　获取公钥
    /// </summary>
    public static string GET_PUBLIC_KEY { get { return BASE + "sanguo2dream/getpublickey"; } }

    //设备快速登陆
    public static string DEVICE_LOGIN { get { return BASE + "sanguo2dream/devicelogin"; } }

    //发送短信
    public static string SEND_SMS { get { return BASE + "sanguo2dream/SendLoginSMS"; } }

    //短信登陆
    public static string SMS_LOGIN { get { return BASE + "sanguo2dream/SMSLogin"; } }

    //获取点卡商品
    public static string GET_PRODUCTS { get { return BASE + "sanguo2dream/GetProducts"; } }

    //兑换点卡
    public static string EXCHANGE_PRODUCT { get { return BASE + "sanguo2dream/ExchangeProduct"; } }

    public static IEnumerator HttpPost(string url, string content, Action<GameResult> callback = null, Action<string> error = null)
    {
        // The body is sent as UTF-8 bytes with a JSON content type, so the caller passes
        // ready-made JSON, for example from JsonUtility.ToJson.
        Dictionary<string, string> postHeader = new Dictionary<string, string>();
        postHeader.Add("Content-Type", "application/json");
        WWW download = new WWW(url, Encoding.UTF8.GetBytes(content), postHeader);
        // Yielding the WWW suspends the coroutine until the request finishes or fails.
        yield return download;
        // An error goes only to the error callback; the result callback is skipped.
        if (!string.IsNullOrEmpty(download.error))
        {
            Debug.Log("Error Sending Error to Server: " + download.error + "@" + url);
            if (error != null) error.Invoke(download.error);
            yield break;
        }
        else
        {
            Debug.Log(download.text);

            if (callback != null)
            {
                // The body is parsed only when a callback is given. A reply with Success false
                // still arrives here, so callers check Success themselves.
                GameResult result = JsonUtility.FromJson<GameResult>(download.text);
                callback(result);
            }
        }
    }

    public static IEnumerator HttpGet(string url, Action<GameResult> callback = null, Action<string> error = null)
    {
        // The GET sends no body or headers; otherwise the flow matches HttpPost.
        WWW download = new WWW(url);
        yield return download;
        if (!string.IsNullOrEmpty(download.error))
        {
            Debug.Log("Error Sending Error to Server: " + download.error + "@" + url);
            if (error != null) error.Invoke(download.error);
            yield break;
        }
        else
        {
            Debug.Log(download.text);
            if (callback != null)
            {
                GameResult result = JsonUtility.FromJson<GameResult>(download.text);
                callback(result);
            }
        }
    }
}
