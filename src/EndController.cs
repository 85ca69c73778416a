using UnityEngine;

/// <summary>
/// 结局控制器
/// </summary>
public class EndController : MonoBehaviour 
{
    /// <summary>
    /// 文字框
    /// </summary>
    private Transform _scrollView;
    /// <summary>
    /// 文字
    /// </summary>
    private RectTransform _text;
    /// <summary>
    /// 文字结束的坐标
    /// </summary>
    private Vector2 _bottomPostion;
    /// <summary>
    /// 显示中
    /// </summary>
    private bool showing;
    /// <summary>
    /// 滚动速度
    /// </summary>
    private float _scrollSpeed = 14f;

    /// <summary>
    /// 初始化
    /// </summary>
    private void Awake()
    {
        //滚动框
        _scrollView = transform.Find("ScrollView");
        //文字
        _text = _scrollView.GetComponent<UnityEngine.UI.ScrollRect>().content;
        //总结束点
        _bottomPostion = new Vector2(_text.localPosition.x, _text.sizeDelta.y / 2f - _scrollView.GetComponent<RectTransform>().sizeDelta.y);

        showing = true;
    }

    private void Start()
    {
        base.GetComponent<AudioSource>().PlayDelayed(1);
    }


    // Update is called once per frame
    private void Update()
    {
        if (!showing)
            return;

        //当文字到达底部
        if (_text.localPosition.y >= _bottomPostion.y)
        {
            // showing is cleared first so Restart is scheduled only once.
            showing = false;
            Invoke("Restart", 3);
        }
        else//文字向上滚动
        {
            // The stop point is half the text height minus the view height. For example, text 2000
            // tall in a 600 view stops at y=400. The text rises 14 units per second.
            _text.localPosition = Vector2.MoveTowards(_text.localPosition, _bottomPostion, Time.deltaTime * _scrollSpeed);
        }
    }

    /// <summary>
    /// 重新开始
    /// </summary>
    public void Restart()
    {
        // The finished run's difficulty is stored before the title screen loads.
        Game.GameInstance.PlayedDifficulty = Game.GameData.CurrentPlay.Difficulty;
        UIHelper.FadeOut("Title");
    }
}
