/*
 * Counts up to LiveTime after Start, then fires CallBack once and, unless KeepLive is set,
 * destroys its GameObject.
 */
using UnityEngine;
using System;

public class EffectController : MonoBehaviour
{
    public float LiveTime;          //!<生存期
    public bool KeepLive;           //!<生成持久的
    private float _timer;           //!<计时器

    public Action CallBack { get; set; }    //!<到时的回调

    void Start()
    {
        _timer = 0;
    }

    void Update()
    {
        if (_timer < 0)
            return;     //timer终止

        _timer += Time.deltaTime;
        if (_timer > LiveTime)
        {
            // -1 marks the timer as finished, so later frames return early and the callback runs
            // only once.
            _timer = -1;        //终止
            if (!KeepLive)
                Destory();      //销毁
            if (CallBack != null)
                CallBack();
        }
    }

    public void Destory()
    {
        DestroyObject(gameObject);
    }
}
