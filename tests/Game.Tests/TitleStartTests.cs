using System.Text;
using UnityEngine;

// The start against the sign-in stand-in. Until Title is in the build: the public key as the title
// fetches and opens it, through the game's NetworkHelper and SecurityHelper.
public class TitleStartTests
{
    [Fact]
    public void PublicKeyFromTheServiceOpensUnderTheDeviceKey()
    {
        using var service = SignInService.Start();
        GameResult result = null;
        var request = NetworkHelper.HttpGet(NetworkHelper.GET_PUBLIC_KEY, r => result = r);
        while (request.MoveNext()) { }

        Assert.True(result.Success);
        Assert.Equal(service.PublicKey, Encoding.UTF8.GetString(SecurityHelper.AESDecrypt(System.Convert.FromBase64String(result.Content), SecurityHelper.DLK)));
    }
}
