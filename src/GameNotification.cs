/*
 * Plain data class for a notification, which Title fills from stored JSON through
 * JsonUtility.FromJson.
 */
using UnityEngine;
using Game.Logic;

public class GameNotification
{
    public string Name;
    public string Version;
    public string Url;
    public string NotificationId;
    public string NotificationTitle;
    public string NotificationContent;
}
