/*
 * Registers _handleUnityLog with Unity's log message event on Awake and removes it on OnDestroy.
 * Also declares a field-only record of message, build and device details.
 */
using System;
using UnityEngine;

public class ExceptionHandler : MonoBehaviour
{
    #region life cycle
    void Awake()
    {
        Application.logMessageReceived += _handleUnityLog;
    }

    void OnDestroy()
    {
        // The event is static, so without this removal a destroyed handler would stay registered.
        Application.logMessageReceived -= _handleUnityLog;
    }
    #endregion


    void _handleUnityLog(string logString, string stackTrace, LogType type)
    {
    }

    public class UnityExceptionDetail
    {
        public string ProductName;

        public string Message;
        public string StatckTrace;
        public string Platform;
        public string ReportTime;
        public string Version;

        public string DeviceIdentity;
        public string DeviceModel;
        public string DeviceType;
        public string DeviceName;
        public string OperationSystem;
    }

}
