// Test helpers: one server stand-in and one preferences file for the whole run; each test starts a
// scene that the host builds, as a new player, and plays it with the host's typed commands.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
    public static GameServer Server;
    static readonly Commands commands = new Commands();
    static readonly string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
    static readonly int port;

    static Play()
    {
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("STUB_PREFS_FILE", Path.Combine(dir, "prefs.json"));
        PlayerPrefs.Reload();
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Scenes.Register();
    }

    // A fresh start of a scene: no objects, no stored preferences, logged out, unpaid, a new device
    // and a server with no players yet.
    public static void Start(int scene, Action before = null)
    {
        Fresh();
        before?.Invoke();
        Load(scene);
    }

    public static void Fresh()
    {
        Engine.Reset();
        Server?.Stop();
        Server = new GameServer(port, Path.Combine(dir, Guid.NewGuid().ToString("N") + ".json"));
        Server.Start();
        ServiceController.SERVICE_URL = Server.Url;
        PlayerPrefs.DeleteAll();
        FB.LogOut();
        Environment.SetEnvironmentVariable("FB_STUB_USER", null);
        Environment.SetEnvironmentVariable("FB_STUB_FRIENDS", null);
        Environment.SetEnvironmentVariable("STUB_DEVICE_ID", Guid.NewGuid().ToString("N"));
        SetPaid(false);
        UnityEngine.Random.InitState(7);
    }

    public static void Load(int scene)
    {
        SceneManager.LoadScene(scene);
        Step(3);
    }

    public static string Run(string line)
    {
        string printed = commands.Run(line);
        Assert.DoesNotContain("error:", printed);
        Assert.False(System.Text.RegularExpressions.Regex.IsMatch(printed, "^(not |no object|usage|unknown)"), printed);
        Step(1);
        return printed;
    }

    public static void Step(int frames)
    {
        for (int i = 0; i < frames; i++) Engine.Step(Commands.Frame);
    }

    public static void Wait(float seconds)
    {
        Step(Commands.Frames(seconds));
    }

    // Runs frames until the condition holds, giving the server's answers real time to arrive.
    public static void Until(Func<bool> condition, float seconds = 15f)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out");
            Engine.Step(Commands.Frame);
            Thread.Sleep(2);
        }
    }

    public static T Find<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindObjectOfType<T>();
    }

    public static GameObject Shown(string name)
    {
        var go = GameObject.Find(name);
        return go != null && go.activeInHierarchy ? go : null;
    }

    public static string Text(string name)
    {
        return GameObject.Find(name).GetComponent<UnityEngine.UI.Text>().text;
    }

    // The billing stand-in answers unpaid; only the tests turn on the receipts of the products the
    // game has asked it for, which the title reads again on its next start.
    public static void SetPaid(bool paid)
    {
        var products = (System.Collections.IDictionary)typeof(CodelessIAPStoreListener)
            .GetField("products", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(CodelessIAPStoreListener.Instance);
        foreach (Product product in products.Values)
            typeof(Product).GetField("receipt", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(product, paid ? "test receipt" : null);
    }

    // Posts a score as another device, so that ranks have someone to be measured against.
    public static int OtherPlayer(string name, int hiscore, int sd = 0, int star = 0, string fbid = "")
    {
        using (var web = new WebClient())
        {
            string uuid = Guid.NewGuid().ToString("N");
            string answer = web.DownloadString(Server.Url + "?request=get-id&uuid=" + uuid);
            int id = int.Parse(System.Text.RegularExpressions.Regex.Match(answer, "\\d+").Value);
            var form = new System.Collections.Specialized.NameValueCollection {
                { "id", id.ToString() }, { "name", name }, { "hiscore", hiscore.ToString() }, { "sd", sd.ToString() },
                { "star", star.ToString() }, { "fbid", fbid }, { "uuid", uuid }, { "hash", "" } };
            web.UploadValues(Server.Url + "?request=post-hiscore", form);
            return id;
        }
    }
}
