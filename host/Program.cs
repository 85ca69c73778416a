// The start: does the Unity player's part for the game, whose scenes are not written. It starts the
// stand-in of the sign-in and point-card service, registers for each scene the scripts its root
// objects hold, loads Title and runs frames, paced as the player runs them, until the game quits or
// MaxSeconds have passed. Nobody presses a key or a button.
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Game;
using UIControls;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
    const float MaxSeconds = 10;

    static void Main()
    {
        bool keyFromStandIn;
        using (var service = SignInService.Start())
        {
            Scenes.Register();
            SceneManager.LoadScene("Title");

            var clock = Stopwatch.StartNew();
            string scene = "";
            while (Time.time < MaxSeconds && !PlayerLoop.QuitRequested)
            {
                PlayerLoop.RunFrame();
                if (SceneManager.GetActiveScene().name != scene)
                    Console.WriteLine("Host: scene " + (scene = SceneManager.GetActiveScene().name) + " loaded");
                int ahead = (int)(Time.time * 1000 - clock.ElapsedMilliseconds);
                if (ahead > 0) Thread.Sleep(ahead);
            }
            keyFromStandIn = SecurityHelper.PK == service.PublicKey;
        }
        Console.WriteLine("Host: ended after {0:0.#} s{1}", Time.time, PlayerLoop.QuitRequested ? ", the game quit" : "");
        Console.WriteLine("Host: scenarios loaded: " + string.Join(", ", GameData.GetAllScenarios().Select(s => s.StartYear + " " + s.LongName)));
        Console.WriteLine("Host: public key " + (keyFromStandIn ? "fetched from the sign-in stand-in" : SecurityHelper.PK == null ? "not fetched" : "fetched") + ", session " + (SecurityHelper.Session == null ? "none" : "open"));
        if (MessageBox.Current != null && MessageBox.Current.gameObject.activeSelf)
            Console.WriteLine("Host: on screen: " + MessageBox.Current.TextBox.text);
    }
}
