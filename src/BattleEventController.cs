/*
 * Shows a battle event popup with an image, a message and a sound, and hides it when the sound
 * ends. Show blocks army selection, pauses the music and schedules _endShowResult for the clip's
 * length; that method runs the stored callback, then restores the music and selection.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Game.Data;
using Game.Logic;

public class BattleEventController : MonoBehaviour
{
    public Vector2 DisplayPosition;
    private Action _callback;

    public BattleEventController()
    { }

    private void Awake()
    {
        gameObject.SetActive(false);
        this.transform.localPosition = DisplayPosition;
    }

    internal void Show(BattleEvent eve, String message, Action callback)
    {
        BattleInstance.CanSelectArmy = false;
        this._callback = callback;
        this.transform.localScale = Vector3.one;
        ObneLix.SetActiveWithChildren(this.gameObject, true, false);
        UIHelper.ScaleIn(this.gameObject);
        this.transform.Find("Image").GetComponent<Image>().sprite = ResourceHelper.GetBattleEventImage(eve);
        this.transform.Find("txtEvent").GetComponent<Text>().text = message;
        var eventSound = ResourceHelper.GetBattleEventSound(eve);
        BattleInstance.PlayMusic(false);
        this.transform.GetComponent<AudioSource>().PlayOneShot(eventSound);
        // Invoke finds the method by its name string, so renaming _endShowResult breaks the call.
        // A 2.5-second clip closes the popup 2.5 seconds later.
        this.Invoke("_endShowResult", eventSound.length);
    }

    private void _endShowResult()
    {
        // The callback runs while army selection is still blocked and before the popup is hidden.
        this._callback(); 
        BattleInstance.PlayMusic(true);
        this.gameObject.SetActive(false);
        BattleInstance.CanSelectArmy = true;
    }
}
