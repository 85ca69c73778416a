/*
 * Runs the title scene against a started sign-in service until its public key arrives, then checks
 * that the key matches, the sign-in message shows and no session was made.
 */
using UnityEngine;

// The title's start as the host plays it, against the sign-in stand-in.
public class TitleStartTests
{
    [Fact]
    public void TitleFetchesThePublicKeyAndTheSignInStopsWithoutASession()
    {
        using var service = SignInService.Start();
        // Clearing the helper first makes the loop below wait for a freshly fetched key rather
        // than one left over from an earlier test.
        SecurityHelper.Reset();
        TestGame.Load("Title");

        // At most 500 frames with 10 ms sleeps bounds the wait to about five seconds.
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
