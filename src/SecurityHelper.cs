/*
 * Keeps client login state (a temporary local key, a public key field and a session) and builds
 * device and mobile login payloads from Unity's SystemInfo. It also checks function ids against a
 * fixed comma-separated list, merges id lists, and provides AES and RSA helpers. The static
 * constructor calls Reset, so a TLK exists before any payload is built; Reset also clears PK and
 * Session.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using Game.Data;

/// <summary>
/// 用户信息工具类
/// </summary>
public static class SecurityHelper
{
    public static readonly string DLK = "DLK_PLACEHOLDER!";//device local key
    public static string PK;//public key
    /// <summary>
    /// Reset takes the first 16 characters of a default-format GUID string: 8 hex digits, a hyphen,
    /// 4 hex digits, a hyphen and 2 hex digits.
    /// </summary>
    public static string TLK;//temp local key
    public static GameSession Session
    {
        get
        {
            return session;
        }
        set
        {
            session = value;
        }
    }
    private static GameSession session;

    static SecurityHelper()
    {
        Reset();
    }

    public static string GetDeviceID()
    {
        // Unity's per-device identifier, reused as DeviceIdentity in both login payloads.
        return SystemInfo.deviceUniqueIdentifier;
    }

    public static GameDeviceLogin GetDeviceLoginInfo()
    {
        return new GameDeviceLogin()
        {
            DeviceIdentity = GetDeviceID(),
            DeviceModel = SystemInfo.deviceModel,
            DeviceName = SystemInfo.deviceName,
            Platform = Application.platform.ToString(),
            TempLocalKey = TLK,
        };
    }

    /// <summary>
    /// Copies every device field, including the current TLK, and adds the mobile number and SMS
    /// code.
    /// </summary>
    public static GameMobileLogin GetMobileLoginInfo(string mobile, string code)
    {
        GameDeviceLogin dl = GetDeviceLoginInfo();
        return new GameMobileLogin()
        {
            DeviceIdentity = dl.DeviceIdentity,
            DeviceModel = dl.DeviceModel,
            DeviceName = dl.DeviceName,
            Platform = dl.Platform,
            TempLocalKey = dl.TempLocalKey,
            Mobile = mobile,
            SMSCode = code
        };
    }

    public static void Reset()
    {
        PK = null;
        Session = null;
        TLK = System.Guid.NewGuid().ToString().Substring(0, 16);
    }

    public static string FuncString
    {
        get { return "1,14,101,102,103,104,105,106,107,108,109"; }
    }

    /// <summary>
    /// Without a session this returns false for any id. Otherwise the list is split on commas and
    /// spaces and compared as text, so 101 gives true and 2 gives false; any exception also yields
    /// false.
    /// </summary>
    public static bool InFunctions(int functionID)
    {
        try
        {
            if (Session != null)
            {
                return FuncString.Split(new[] { ',', ' ' }, System.StringSplitOptions.RemoveEmptyEntries).Contains(functionID.ToString());
            }
            return false;
        }
        catch
        {
            return false;
        }
    }

    public static byte[] EncryptUserData(byte[] data)
    {
        return data;
    }

    public static byte[] DecryptUserData(byte[] data)
    {
        return data;
    }

    /// <summary>
    /// True when every parsed id in funcParts appears in FuncString, so "1,101" passes and "1,2"
    /// fails; empty or non-numeric input also passes because nothing is left after Except.
    /// </summary>
    public static bool FuncStringOK(string funcParts)
    {
        int[] parts = GetFunctionIds(funcParts);
        int[] special = GetFunctionIds(FuncString);
        return parts.Except(special).Count() == 0;
    }

    public static string FunctionAdd(string funcParts, string funcTotal)
    {
        int[] parts = GetFunctionIds(funcParts);
        int[] total = GetFunctionIds(funcTotal);
        // Ids from funcTotal come first, followed by any new ones from funcParts: total "1,14"
        // with parts "14,101" gives "1,14,101".
        string[] strs = total.Union(parts).Distinct().Select(id => id.ToString()).ToArray();
        return string.Join(",", strs);
    }

    /// <summary>
    /// Splits on commas and spaces, drops entries that fail int parsing, and keeps the first
    /// occurrence of each id, so "3, x,3,7" gives [3, 7].
    /// </summary>
    private static int[] GetFunctionIds(string funcString)
    {
        string[] values = funcString.Split(new[] { ',', ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
        List<int> ints = new List<int>();
        int id;
        foreach (var item in values)
        {
            if (int.TryParse(item, out id))
            {
                if (!ints.Contains(id))
                {
                    ints.Add(id);
                }
            }
        }
        return ints.ToArray();
    }

    /// <summary>
    /// Encrypts with AES in ECB mode with PKCS7 padding; the same key string must be passed to
    /// AESDecrypt to recover the data.
    /// </summary>
    public static byte[] AESEncrypt(byte[] Data, string Key)
    {
        MemoryStream mStream = new MemoryStream();
        RijndaelManaged aes = new RijndaelManaged();
        byte[] keys = new byte[32];
        // The key is padded with spaces to 32 characters, and only its first 32 UTF-8 bytes are
        // used: "abc" becomes "abc" plus 29 spaces. A longer key, or one with multibyte
        // characters, is cut at 32 bytes.
        System.Array.Copy(Encoding.UTF8.GetBytes(Key.PadRight(keys.Length)), keys, keys.Length);
        aes.Mode = CipherMode.ECB;
        aes.Padding = PaddingMode.PKCS7;
        aes.KeySize = 128;
        // Assigning a 32-byte Key after KeySize sets the effective key size to 256 bits.
        aes.Key = keys;
        CryptoStream cryptoStream = new CryptoStream(mStream, aes.CreateEncryptor(), CryptoStreamMode.Write);
        try
        {
            cryptoStream.Write(Data, 0, Data.Length);
            // FlushFinalBlock writes the padded last block, so output is the next multiple of 16
            // bytes: 20 bytes become 32, and 16 become 32.
            cryptoStream.FlushFinalBlock();
            return mStream.ToArray();
        }
        finally
        {
            // Closes both streams and clears the key material held by the cipher object, whether
            // encryption succeeded or threw.
            cryptoStream.Close();
            mStream.Close();
            aes.Clear();
        }
    }

    public static byte[] AESDecrypt(byte[] Data, string Key)
    {
        byte[] keys = new byte[32];
        // The key is derived exactly as in AESEncrypt, so both sides produce the same 32 bytes.
        System.Array.Copy(Encoding.UTF8.GetBytes(Key.PadRight(keys.Length)), keys, keys.Length);
        MemoryStream msDecrypt = new MemoryStream(Data);
        RijndaelManaged aes = new RijndaelManaged();
        aes.Mode = CipherMode.ECB;
        aes.Padding = PaddingMode.PKCS7;
        aes.KeySize = 128;
        aes.Key = keys;
        CryptoStream csDecrypt = new CryptoStream(msDecrypt, aes.CreateDecryptor(), CryptoStreamMode.Read);
        try
        {
            byte[] buffer = new byte[Data.Length + 32];
            // Padded plaintext is never longer than the ciphertext, so a buffer of Data.Length +
            // 32 fits it in one read. Passing false stops at end of stream without throwing, and
            // the returned count excludes padding: 32 bytes of ciphertext for 20 bytes of text
            // yield 20.
            int length = csDecrypt.ReadAtLeast(buffer, Data.Length + 32, false);
            byte[] result = new byte[length];
            System.Array.Copy(buffer, 0, result, 0, length);
            return result;
        }
        finally
        {
            csDecrypt.Close();
            msDecrypt.Close();
            aes.Clear();
        }
    }

    public static string RSAEncrypt(string content)
    {
        using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
        {
            byte[] cData = Encoding.UTF8.GetBytes(content);
            rsa.FromXmlString("RSA_PUBLIC_KEY_XML_PLACEHOLDER");
            // PKCS#1 v1.5 padding, selected by passing false to Encrypt, takes 11 bytes per block.
            // A 1024-bit key therefore gives 117-byte chunks, each encrypting to 128 bytes.
            int KeySize = rsa.KeySize / 8 - 11;
            byte[] buffer = new byte[KeySize];
            using (MemoryStream MS = new MemoryStream(cData))
            {
                using (MemoryStream OutMS = new MemoryStream())
                {
                    while (true)
                    {
                        // Reads the UTF-8 bytes one chunk at a time; 200 bytes with a 1024-bit key
                        // make two chunks, 256 encrypted bytes, and then one Base64 string.
                        int readLine = MS.Read(buffer, 0, KeySize);
                        if (readLine <= 0)
                            break;
                        byte[] temp = new byte[readLine];
                        System.Array.Copy(buffer, 0, temp, 0, readLine);
                        byte[] encrypt = rsa.Encrypt(temp, false);
                        OutMS.Write(encrypt, 0, encrypt.Length);
                    }
                    return System.Convert.ToBase64String(OutMS.ToArray());
                }
            }
        }
    }
}
