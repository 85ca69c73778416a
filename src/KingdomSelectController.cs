/*
 * Shows a scrolling list of every active kingdom so the player can pick a diplomacy target. Each
 * button shows a flag, name, city and general counts, and any current alliance. Every kingdom's id
 * is written into its button name. _selectKingdom reads the id back from the selected UI object,
 * stores the kingdom on the DominationController's TargetCommand and advances it one step.
 * ShowForDiplomacy and Hide both destroy the previous buttons, so each showing rebuilds the list.
 */
using Game;
using Game.Data;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;


/// <summary>
/// 选择势力的面板控制
/// </summary>
public class KingdomSelectController : MonoBehaviour
{
    #region 字段

    /// <summary>
    /// Parent controller found in Awake. It receives the chosen kingdom and the step advance.
    /// </summary>
    private DominationController _domination;               //DominationController脚本
    private GameObject[] _kingdomButtoms;                   //势力按钮
    /// <summary>
    /// Reloaded on every ShowForDiplomacy and indexed by each kingdom's FlagIndex.
    /// </summary>
    private Sprite[] _flags;                                //旗帜图像

    private Transform _content;                             //按钮渲染的内容
    /// <summary>
    /// A button's name is this prefix plus the kingdom Id, such as "kingdom12"; _selectKingdom
    /// strips the prefix to get the Id back.
    /// </summary>
    private const string KINGDOM_PREFIX = "kingdom";        //按钮前缀

    /// <summary>
    /// 面板出现的位置
    /// </summary>
    public Vector2 ShowPosition = new Vector2(0, 10);

    #endregion


    #region Unity回调方法

    private void Awake()
    {
        _content = transform.Find("ListView/Viewport/Content");
        _domination = GetComponentInParent<DominationController>();
    }

    #endregion


    #region 方法

    /// <summary>
    /// 为外交准备的方法
    /// </summary>
    public void ShowForDiplomacy()
    {
        UIHelper.MoveIn(gameObject, ShowPosition, Vector2.down);
        _destoryKingdomButtons();

        var player = GameData.CurrentPlay;
        _flags = ObneLix.LoadAll<Sprite>("Scenario/KingdomFlags");
        var targetKingdoms = GameData.GetAllActiveKingdoms();
        var currentKingdom = player.PlayerKingdom;
        _kingdomButtoms = new GameObject[targetKingdoms.Length];
        for (int i = 0; i < targetKingdoms.Length; i++)
        {
            //以下设置按钮
            var localKingdom = targetKingdoms[i];
            // Buttons are spaced 32 apart: kingdom i sits at y = -10 - 32i, so the third one (i =
            // 2) is at -74.
            GameObject button = ObneLix.Instantiate<GameObject>("Main/btnKingdomSelect", //路径
                                _content,                              //父物体
                                new Vector2(80, -10 - (i * 32)), true, true); //位置
            button.name = KINGDOM_PREFIX + localKingdom.Id;
            button.transform.Find("imgFlag").GetComponent<Image>().sprite = _flags[localKingdom.FlagIndex];
            button.transform.Find("txtName").GetComponent<Text>().text = localKingdom.Name;
            button.transform.Find("txtCityNum").GetComponent<Text>().text = "x " + localKingdom.GetCities().Length;
            button.transform.Find("txtGeneralNum").GetComponent<Text>().text = "x " + localKingdom.GetGenerals().Length;
            //如果现在有同盟
            var alliance = currentKingdom.Diplomacies.Where(d => d.TagertKingdomId == localKingdom.Id).FirstOrDefault();
            // alliance is the first Diplomacies entry aimed at this kingdom, or null; when there
            // is none the label shows "--".
            button.transform.Find("txtAlliance").GetComponent<Text>().text = "同盟 " + (alliance == null ? "--" : (alliance.LeftMonths + "个月"));
            // Disabled for the player's own kingdom and for any kingdom that already has such an
            // entry.
            button.GetComponent<Button>().interactable = localKingdom != currentKingdom && alliance == null;//如果自己就不让选，如果有同盟也不让选
            // The listener takes no argument; the chosen kingdom is worked out later from the
            // selected object's name.
            button.GetComponent<Button>().onClick.AddListener(() => _selectKingdom());
            _kingdomButtoms[i] = button;
        }

        //动态控制content的尺寸
        Vector2 size = _content.GetComponent<RectTransform>().sizeDelta;
        // Adds one extra row of height: 6 kingdoms give (6 + 1) * 32 = 224.
        size.y = (targetKingdoms.Length + 1) * 32;
        _content.GetComponent<RectTransform>().sizeDelta = size;
    }

    /// <summary>
    /// 选择势力
    /// </summary>
    private void _selectKingdom()
    {
        GameObject selected = EventSystem.current.currentSelectedGameObject;
        // Example: "kingdom12".Substring(7) gives "12", which Int16.Parse turns into 12.
        var kingdomId = Int16.Parse(selected.name.Substring(KINGDOM_PREFIX.Length));
        _domination.TargetCommand.TargetKingdom = GameData.GetKingdomById(kingdomId);
        // Advances only after the target kingdom has been set on the command.
        _domination.NextStep(1);
    }

    /// <summary>
    /// 隐藏面板
    /// </summary>
    public void Hide()
    {
        _destoryKingdomButtons();
        UIHelper.MoveOut(gameObject, Vector2.up);
    }

    /// <summary>
    /// 清掉所有的势力按钮
    /// </summary>
    private void _destoryKingdomButtons()
    {
        // Null only before the first showing.
        if (_kingdomButtoms != null)
            foreach (var kingdomButton in _kingdomButtoms)
                DestroyObject(kingdomButton);
    }

    #endregion
}
