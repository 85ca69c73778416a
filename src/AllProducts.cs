/*
 * Shows a product list panel that gates features. CheckFunction tests a function ID and, if the
 * function is missing, opens the panel. The panel downloads an encrypted product list, decrypts
 * and parses it, and builds one row per product from a hidden template. Each row's exchange button
 * asks for confirmation, then posts an encrypted request with the session mobile and product ID.
 * On success it resets the security state and returns to the Title scene. Awake must run before
 * any other call, since it caches the child references and publishes the instance through Current.
 */
using System;
using Game.Data;
using UnityEngine;
using UnityEngine.UI;

public class AllProducts : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so other code can reach the panel through it only
    /// while this object exists.
    /// </summary>
    public static AllProducts Current;
    private Transform _content;
    private Transform _tempalte;
    private Button _confirm;
    private Button _shop;
    private static Action wh;
    private void Awake()
    {
        Current = this;
        _content = transform.Find("ListView/Viewport/Content");
        // The first child of the content is the row template; it is deactivated below and cloned
        // once per product.
        _tempalte = _content.GetChild(0);
        _confirm = transform.Find("Confirm").GetComponent<Button>();
        _confirm.onClick.AddListener(Hide);
        _shop = transform.Find("Shop").GetComponent<Button>();
        _shop.onClick.AddListener(ToShop);
        _tempalte.gameObject.SetActive(false);
        // The panel starts hidden, and Show reactivates it.
        gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        Current = null;
    }

    /// <summary>
    /// Returns whether SecurityHelper.InFunctions allows the function; when it does not, it also
    /// shows a message and opens the product panel before returning false.
    /// </summary>
    public bool CheckFunction(int functioinID)
    {
        var flag = SecurityHelper.InFunctions(functioinID);
        if (!flag)
        {
            MessageBox.Current.Show("你尚未拥有该项功能,请兑换相关产品", 1.5f, null);
            Show();
        }

        return flag;
    }

    private void Show()
    {
        gameObject.SetActive(true);
        transform.localPosition = Vector3.zero;
        StartCoroutine(NetworkHelper.HttpGet(NetworkHelper.GET_PRODUCTS, result =>
            {
                if (result.Success)
                {
                    // The response body is Base64 text of AES-encrypted UTF-8 JSON, which is
                    // decoded with SecurityHelper.DLK before parsing.
                    var t = System.Text.Encoding.UTF8.GetString(SecurityHelper.AESDecrypt(Convert.FromBase64String(result.Content), SecurityHelper.DLK));
                    Debug.Log(t);
                    var list = JsonHelper.GetJsonArray<GameProduct>(t);
                    // The hidden template stays; the rows of an earlier opening go before the fresh ones come.
                    foreach (Transform child in _content)
                        if (child.gameObject.activeSelf) Destroy(child.gameObject);
                    var position = _tempalte.localPosition;
                    var sizeDelta = _tempalte.GetComponent<RectTransform>().sizeDelta;
                    for (int i = 0; i < list.Length; i++)
                    {
                        var gameProduct = list[i];
                        var transform = Instantiate(_tempalte, _content);
                        // Rows stack downward with a 3-unit gap: with a template 40 high, row 2
                        // sits 86 below the template's position.
                        transform.localPosition = new Vector3(position.x, position.y - (sizeDelta.y + 3) * i, 0);
                        transform.Find("Name/Text").GetComponent<Text>().text = gameProduct.Description;
                        transform.Find("Point/Text").GetComponent<Text>().text = gameProduct.NeedPoint.ToString();
                        transform.Find("Comments").GetComponent<Text>().text = gameProduct.FuncNameString;
                        // gameProduct is declared inside the loop, so each listener captures its
                        // own product rather than the last one in the list.
                        transform.Find("Exchange").GetComponent<Button>().onClick.AddListener(() => { ExchangeProduct(gameProduct); });
                        transform.gameObject.SetActive(true);
                    }

                    var transformsizeDelta = _content.GetComponent<RectTransform>().sizeDelta;
                    // The content is resized to cover every row so the scroll view can reach them
                    // all; 5 rows of height 40 give 215.
                    transformsizeDelta.y = list.Length * (sizeDelta.y + 3);
                    _content.GetComponent<RectTransform>().sizeDelta = transformsizeDelta;
                }
                else
                {
                    MessageBox.Current.Show(result.Message, 1.5f, null);
                }
            }));
    }

    private void Hide()
    {
        gameObject.SetActive(false);
    }

    private void ExchangeProduct(GameProduct product)
    {
        UIHelper.ShowConfirmBoxInTop($"是否考虑用{product.NeedPoint}个梦想兑换{product.Description},购买成功以后自动回到标题画面!", () =>
        {
            var request = new GameProductRequest()
            {
                Mobile = SecurityHelper.Session.Mobile,
                ProductID = product.ProductID
            };
            // The request JSON is RSA-encrypted before it is posted.
            var encode = SecurityHelper.RSAEncrypt(JsonUtility.ToJson(request));
            StartCoroutine(NetworkHelper.HttpPost(NetworkHelper.EXCHANGE_PRODUCT, encode, result =>
            {
                // The reset and scene change wait for the message box callback, so the player sees
                // the result first; on failure only the message is shown.
                MessageBox.Current.Show(result.Message,1.5f, () =>
                {
                    if (result.Success)
                    {
                        SecurityHelper.Reset();
                        AlleriaScene.ToScene("Title");
                    }
                });
            }));
        }, null, null);
    }

    private void ToShop()
    {
        string str = "1. 通过微店接受少量捐助来持续优化和提高游戏\n";
        str += $"2.只要手机注册即可\n";
        str += $"3.姓名地址可任意填写\n";
        str += $"4.如果梦想没有及时兑换请联系群管理\n";
        str += $"5.玩上游戏以后请及时确认支持我们的开发" ;
        UIHelper.ShowNotification("梦想获取方法说明", str,
            () =>
            {
                // The editor opens a local server page, while builds open the remote one.
                Application.OpenURL(Application.isEditor ? "http://localhost:8888/dream.html" : "http://points.example:8888/dream.html");
            });
    }
}
