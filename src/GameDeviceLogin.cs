/*
 * Field-only login payloads: device identity details, plus a mobile number and SMS code for the
 * phone login.
 */
using Game.Data;

public class GameDeviceLogin
{
    public string DeviceIdentity;
    public string DeviceModel;
    public string DeviceName;
    public string Platform;
    public string TempLocalKey;         //当本地有缓存信息时，保持服务器同步
}

public class GameMobileLogin : GameDeviceLogin
{
    public string Mobile;
    public string SMSCode;
}
