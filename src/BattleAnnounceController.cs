/*
 * Each time the object is enabled, it plays a sound and shows a banner for the current battle
 * stage, then hides itself after StayTime seconds; OnEnable resets the timer that Update counts.
 */
using UnityEngine;
using Game;
using Game.Data;
using Game.Logic;
using UnityEngine.UI;

public class BattleAnnounceController : MonoBehaviour {

    private float stayTimeCount = 0f;
    private float StayTime = 1.0f;

    public void OnEnable()
    {
        _showAnnounce();
    }

    void Update()
    {
        stayTimeCount += Time.deltaTime;
        if (stayTimeCount > StayTime)
        {
            gameObject.SetActive(false);
        }
    }

    private void _showAnnounce()
    {
        GetComponent<AudioSource>().Play();
        if (BattleLogic.Current.Stage == BattleStage.Deployment)
        {
            GetComponentInChildren<Text>().text = "开始部署阶段";
        }
        else if (BattleLogic.Current.Stage == BattleStage.AttackTurn)
        {
            GetComponentInChildren<Text>().text = "<color='red'>攻击势力战略</color>";
        }
        else if (BattleLogic.Current.Stage == BattleStage.DefenceTurn)
        {
            GetComponentInChildren<Text>().text = "<color='blue'>防守势力战略</color>";
        }
        // Other stages keep the previous text; resetting the count lets each re-enable show the
        // banner for the full second.
        stayTimeCount = 0f;
    }
}
