using UIControls;
using UnityEngine;
using UnityEngine.SceneManagement;

// The title's start as the host plays it, against the sign-in stand-in.
public class TitleStartTests
{
    [Fact]
    public void TitleFetchesThePublicKeyAndTheSignInStopsWithoutASession()
    {
        using var service = SignInService.Start();
        PlayerLoop.Reset();
        SecurityHelper.Reset();
        SceneManager.Register("Title", typeof(Title), typeof(MessageBox), typeof(AllProducts), typeof(MobileLogin));
        SceneManager.LoadScene("Title");

        for (int frame = 0; frame < 500 && SecurityHelper.PK == null; frame++)
        {
            PlayerLoop.RunFrame();
            Thread.Sleep(10);
        }
        PlayerLoop.RunFor(2);

        Assert.Equal(service.PublicKey, SecurityHelper.PK);
        Assert.Equal("以本机登录游戏...", MessageBox.Current.TextBox.text);
        Assert.Null(SecurityHelper.Session);
    }
}
