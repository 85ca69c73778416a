/*
 * Lists the generals of one city in pages of five rows, and also shows the city's Redif and
 * Treasure values. Each row shows a portrait, stats, troops, equipment and an optional note. Show
 * takes the city's generals, works out the page count and builds the first page. PageUp and
 * PageDown move _pageIndex and rebuild the page. Every rebuild destroys the previous rows and
 * instantiates fresh ones. Clicking a row passes the whole list and that general to
 * UIHelper.ShowGeneralPanel.
 */
using Game;
using Game.Core;
using Game.Data;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;



/// <summary>
/// 将领详情面板的控制器
/// </summary>
public class GeneralDetailsController : MonoBehaviour
{
    #region 字段

    /// <summary>
    /// Kept whole for paging and for ClickGeneral, which receives every general of the city, not
    /// only the current page.
    /// </summary>
    private General[] _generals;                //所有将领
    /// <summary>
    /// Rows of the page on screen. It stays null until the first page is built, which
    /// _clearAllButtons checks for.
    /// </summary>
    private GameObject[] _btnGenerals;          //将领按钮
    private Transform _btnPageup, _btnPagedown; //翻页按钮

    private const int PAGE_SIZE = 5;        //每页数量
    /// <summary>
    /// Vertical spacing: row i sits i*48 below TOP_POSITION, so row 2 is at (-37, 9).
    /// </summary>
    private const int HEIGHT = 48;          //行高（图像高度）
    private static readonly Vector2 TOP_POSITION = new Vector2(-37, 105);  //第一个按钮的位置
    private int _pageCount;                          //总页数
    /// <summary>
    /// Zero-based. PageUp and PageDown don't bound it; only the interactable flags set at the end
    /// of _addGeneralButtons keep it between 0 and _pageCount - 1.
    /// </summary>
    private int _pageIndex;                         //当前页面

    /// <summary>
    /// 面板出现的位置
    /// </summary>
    public Vector2 ShowPosition = new Vector2(100, 65);

    #endregion


    #region Unity回调方法

    /// <summary>
    /// Only the page buttons are cached; the rows and text labels are looked up each time they are
    /// filled.
    /// </summary>
    void Awake()
    {
        _btnPageup = transform.Find("btnPageup");
        _btnPagedown = transform.Find("btnPagedown");
    }

    #endregion


    #region 方法

    /// <summary>
    /// 显示面板
    /// </summary>
    public void Show(City city)
    {
        UIHelper.MoveIn(gameObject, ShowPosition, Vector2.down);
        _generals = city.GetGenerals();
        // Ceiling division. 12 generals give 12 / 5 = 2, plus 1 for the remainder, so 3 pages; 10
        // give exactly 2; 0 generals give 0 pages.
        _pageCount = _generals.Length % PAGE_SIZE == 0 ? _generals.Length / PAGE_SIZE : _generals.Length / PAGE_SIZE + 1;
        _pageIndex = 0;
        // With one page or fewer, the paging buttons are hidden rather than just disabled.
        _btnPageup.gameObject.SetActive(_pageCount > 1);
        _btnPagedown.gameObject.SetActive(_pageCount > 1);
        _addGeneralButtons();
        //更新城市的资源
        transform.Find("txtRedif").GetComponent<Text>().text = city.Redif.ToString();
        transform.Find("txtTreasure").GetComponent<Text>().text = city.Treasure.ToString();
    }

    /// <summary>
    /// 隐藏面板
    /// </summary>
    public void Hide()
    {
        UIHelper.MoveOut(gameObject, Vector2.up);
    }

    #endregion


    #region 私有方法


    /// <summary>
    /// 增加势力将领按钮
    /// </summary>
    private void _addGeneralButtons()
    {
        // The old rows go first so pages never stack on top of each other.
        _clearAllButtons();

        //获取当前页的将领
        General[] generals = _generals.Skip(_pageIndex * PAGE_SIZE).Take(PAGE_SIZE).ToArray();
        // Sized to the real page length. For 12 generals on the last page, Skip(10).Take(5) leaves
        // 2.
        _btnGenerals = new GameObject[generals.Length];
        //创建将领按钮
        for (int i = 0; i < generals.Length; i++)
        {
            GameObject row = ObneLix.Instantiate<GameObject>("Main/objGeneralDetail", //路径
                transform,                                    //父物体
                TOP_POSITION + new Vector2(0,-i*HEIGHT), true, true);       //位置

            //以下是获取按钮上面的文本，并且赋值
            var general = generals[i];
            // general is a fresh variable on each pass, so the click listener added below captures
            // this row's general and not the last one.
            row.transform.Find("imgFace").GetComponent<Image>().sprite = ResourceHelper.GetGeneralImage(general);//显示将领图像
            row.transform.Find("txtName").GetComponent<Text>().text = "<color=orange>" + general.Name + "</color>";
            row.transform.Find("txtStamina").GetComponent<Text>().text = "<color=lightblue>体</color> "
                                                                                + UIHelper.FormatStamina(general.CurrentStamina, general.Stamina);
            row.transform.Find("txtForce").GetComponent<Text>().text = "<color=lightblue>武</color> " 
                                                                                + UIHelper.FormatProperty(general.Force);
            row.transform.Find("txtIntelligence").GetComponent<Text>().text = "<color=lightblue>智</color> " 
                                                                                    + UIHelper.FormatProperty(general.Intelligence);
            row.transform.Find("txtMorality").GetComponent<Text>().text = "<color=lightblue>德</color> " 
                                                                                    + UIHelper.FormatProperty(general.Morality);
            // A loyalty of exactly 100 is shown as "--" instead of a number.
            row.transform.Find("txtLoyal").GetComponent<Text>().text = "<color=lightblue>忠</color> " 
                                                                                    + (general.Loyal == 100 ? "--" : UIHelper.FormatProperty(general.Loyal));
            row.transform.Find("txtArmy").GetComponent<Text>().text = "<color=lightblue>" + general.ArmyType.GetDescription() + "</color> " 
                                                                                    + general.Army;
            row.transform.Find("txtLevel").GetComponent<Text>().text = "<color=lightblue>Lv</color> " + general.Level;
            // Experience is displayed divided by 100.
            row.transform.Find("txtExperience").GetComponent<Text>().text = "<color=lightblue>Exp</color> " 
                                                                                    + general.Experience / 100;
            row.transform.Find("txtActivity").GetComponent<Text>().text = "<color=lightblue>机</color> " + general.Activity;
            row.transform.Find("Weapon").GetComponent<Image>().sprite = ResourceHelper.GetEquipmentImage(general.GetWeapon());//显示将领武器
            row.transform.Find("Armor").GetComponent<Image>().sprite = ResourceHelper.GetEquipmentImage(general.GetArmor());//显示将领防具
            // The note appears only for a special general with a non-empty comment; otherwise the
            // whole Comment child is hidden, not just emptied.
            if (general.IsSpecial && !string.IsNullOrEmpty(general.Comment))
            {
                row.transform.Find("Comment/Text").GetComponent<Text>().text = general.Comment;
            }
            else
            {
                row.transform.Find("Comment").gameObject.SetActive(false);      //隐藏留言
            }
            //如果在debug模式下，增加显示分数
            if (GameInstance.DebugMode)
            {
                // The score label is only switched on in debug mode; otherwise it keeps the state
                // it has in the prefab.
                row.transform.Find("txtScore").gameObject.SetActive(true);
                row.transform.Find("txtScore").GetComponent<Text>().text = general.ForceScore.ToString();
            }

            //以下让按钮可以点击
            row.transform.Find("btnGeneral").GetComponent<Button>().onClick.AddListener(() => ClickGeneral(general));

            _btnGenerals[i] = row;
        }

        //设置翻页按钮
        _btnPageup.GetComponent<Button>().interactable = _pageIndex > 0;
        // With 3 pages, index 0 disables up and enables down, and index 2 does the reverse. With 0
        // pages both are disabled, since 0 < -1 is false.
        _btnPagedown.GetComponent<Button>().interactable = _pageIndex < _pageCount - 1;
    }

    /// <summary>
    /// 清理所有的按钮
    /// </summary>
    private void _clearAllButtons()
    {
        //销毁所有的buttons
        for (int i = 0; _btnGenerals != null && i < _btnGenerals.Length; i++)
        {
            // Destroys the row objects but keeps the array; _addGeneralButtons replaces it right
            // after.
            Object.DestroyObject(_btnGenerals[i]);
        }
    }



    /// <summary>
    /// 向上翻页
    /// </summary>
    public void PageUp()
    {
        _pageIndex--;
        _addGeneralButtons();
    }

    /// <summary>
    /// 向下翻页
    /// </summary>
    public void PageDown()
    {
        _pageIndex++;
        _addGeneralButtons();
    }

    /// <summary>
    /// 点击了将领按钮
    /// </summary>
    private void ClickGeneral(General general)
    {
        UIHelper.ShowGeneralPanel(_generals, general);
    }

    #endregion
}
