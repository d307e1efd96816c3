/*
 * Runs the example's scene against a real MQTT broker on loopback: one broker and port are shared
 * by all tests, and each test gets a fresh topic and scene. The constructor builds the scene, runs
 * one frame so MqttHelper's Start connects, and waits until the broker reports the subscription.
 * Publish then injects retained JSON, and RunUntil runs frames with a fixed time step until a
 * condition holds or ten real seconds pass. Taps go through Example.Tap only after checking that
 * the button is shown. Dispose destroys the scene, so the next test's frames and tag searches see
 * only its own objects.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Server;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test builds the example's scene, publishes content to a broker of its own on loopback and
/// taps as the example does, with the frames run by the engine stand-in.
/// </summary>
public class JobTests : IDisposable
{
    /// <summary>
    /// Static initializers run in textual order, so port must be set and subscribed created before
    /// StartBroker reads them.
    /// </summary>
    static readonly int port = FreePort();
    static readonly ConcurrentDictionary<string, bool> subscribed = new ConcurrentDictionary<string, bool>();
    static readonly MqttServer broker = StartBroker();
    /// <summary>
    /// xUnit makes a new instance per test, so each test listens on its own topic and never
    /// receives another test's retained content.
    /// </summary>
    readonly string topic = Guid.NewGuid().ToString();
    readonly GameObject scene;
    GroupCtrl ctrl => GroupCtrl.instance;

    public JobTests()
    {
        scene = Example.Build("localhost", port, topic);
        // The zero time step runs each Start, MqttHelper's included; its connect and subscribe
        // finish asynchronously after that.
        PlayerLoop.RunFrame(0);
        // Waits up to 10 s for the broker's subscription event, so content published later is sent
        // to this scene's client.
        Assert.True(SpinWait.SpinUntil(() => subscribed.ContainsKey(topic), 10000), "not subscribed");
    }

    public void Dispose() => UnityEngine.Object.Destroy(scene);

    static int FreePort()
    {
        // Port 0 lets the OS choose a free port; the listener is stopped so the broker can bind to
        // it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int free = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return free;
    }

    static MqttServer StartBroker()
    {
        var server = new MqttServerFactory().CreateMqttServer(
            new MqttServerOptionsBuilder().WithDefaultEndpoint().WithDefaultEndpointPort(port).Build());
        server.ClientSubscribedTopicAsync += e =>
        {
            // Records every topic filter that any client subscribes to; the constructor waits for
            // its own.
            subscribed[e.TopicFilter.Topic] = true;
            return Task.CompletedTask;
        };
        server.StartAsync().Wait();
        return server;
    }

    // Videos alternate flat (1920×1080) and tall (1080×1920) within each category.
    void Publish(string title, params (string Main, string[] titles)[] datas)
    {
        string Data(string file) => Path.Combine(AppContext.BaseDirectory, "data", file);
        var json = JsonSerializer.Serialize(new
        {
            Title = title,
            Datas = datas.Select(d => new
            {
                d.Main,
                medias = d.titles.Select((t, k) => new { title = t, thumbnail = "file://" + Data("thumb.png"), url = Data(k % 2 == 0 ? "land.mp4" : "tall.mp4") }),
            }),
        });
        // The message is retained and injected straight into the broker, so no publishing client
        // is needed.
        var message = new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(json).WithRetainFlag().Build();
        broker.InjectApplicationMessage(new InjectedMqttApplicationMessage(message)).Wait();
    }

    static void RunUntil(Func<bool> done, float deltaTime = 0.1f)
    {
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(clock.Elapsed.TotalSeconds < 10, "timed out");
            PlayerLoop.RunFrame(deltaTime);
            Thread.Sleep(1);
        }
    }

    void Load(string title, params (string, string[])[] datas)
    {
        Publish(title, datas);
        // The load counts as done once D_Info carries the new title and JsonLoading is down; the
        // null check covers calls made before any content has loaded.
        RunUntil(() => ctrl.D_Info?.Title == title && !ctrl.JsonLoading);
    }

    void LoadSeaAndCity() => Load("Sea and City",
        ("Sea", new[] { "Deep_Sea", "Coral", "The Whales of the North Sea", "Tides" }),
        ("City", new[] { "Night_Lights" }));

    static void Tap(GameObject button)
    {
        // Fails if the button is hidden or outside the scene, so a test can't fire a handler that
        // the screen doesn't offer.
        Assert.Contains(button, Example.Buttons());
        Example.Tap(button);
    }

    /// <summary>
    /// Names differ by layout: "Next 0" belongs to station 0 and "Next" to the single screen.
    /// </summary>
    static void Tap(string name) => Tap(Example.Buttons().First(b => b.name == name));

    static string SpriteOf(GameObject gameObject) => gameObject.GetComponent<Image>().sprite?.name;

    /// <summary>
    /// Maps a station, category and video index to the thumbnail in that station's category group.
    /// </summary>
    GameObject Thumbnail(int station, int category, int video) =>
        ctrl.moviePos[station].Group_pos[category].GetChild(video).gameObject;

    [Fact]
    public void ContentBuildsBothLayoutsAndTitle()
    {
        LoadSeaAndCity();
        Assert.False(ctrl.Loading_Obj.activeSelf);
        Assert.Equal("Sea and City", ctrl.MainTitle_One.text);
        Assert.Equal(new Vector2(740, 137.2f), M_MainTitle_Ctrl.instance.M_Image.sizeDelta);
        Assert.Equal(new Vector2(420, 0), M_MainTitle_Ctrl.instance.R_Image.anchoredPosition);
        Assert.Equal(new[] { "Sea", "City" }, ctrl.MainButton_One.Select(b => b.GetComponentInChildren<Text>().text));
        // After a load, only the first category's group is shown.
        Assert.Equal(new[] { true, false }, ctrl.MoviePos_One.Select(g => g.gameObject.activeSelf));
        Assert.Equal(new[] { 4, 1 }, ctrl.MoviePos_One.Select(g => g.childCount));
        Assert.Equal("thumb.png", SpriteOf(ctrl.MoviePos_One[0].GetChild(0).GetChild(0).gameObject));
        for (int i = 0; i < 3; i++)
        {
            Assert.Equal(new[] { "Sea", "City" }, ctrl.mainButtonGroup[i]._button.Select(b => b.GetComponentInChildren<Text>().text));
            Assert.Equal(new[] { true, false }, ctrl.moviePos[i].Group_pos.Select(g => g.gameObject.activeSelf));
            Assert.Equal("thumb.png", SpriteOf(Thumbnail(i, 0, 3).transform.GetChild(0).gameObject));
            var players = ctrl._avproClass[i].avproGroup;
            Assert.Equal(new[] { 4, 1 }, players.Select(g => g._media.Count));
            Assert.EndsWith("tall.mp4", players[0]._media[1].path);
            Assert.Same(players[0]._media[0], ctrl.groupInfo[i].mainPlayer._mediaPlayer);
            // Sea's list height is 890 for the first thumbnail plus 290 for each further one: 890
            // + 3 × 290 = 1760 for four videos. City's single video gives 890, as
            // ThreeStationsChooseCategory checks.
            Assert.Equal(new Vector2(550, 890 + 3 * 290), ctrl.MovieGroup[i].sizeDelta);
        }
        Assert.Same(ctrl._avproClass[0].avproGroup[0]._media[0], ctrl.mainMovie._mediaPlayer);
        // Five videos on three stations; the prefab sits under an inactive root and is not
        // counted.
        Assert.Equal(15, GameObject.FindGameObjectsWithTag("AVPro Media").Length);
    }

    [Fact]
    public void NewContentReplacesOld()
    {
        LoadSeaAndCity();
        Load("Forest", ("Trees", new[] { "Pines", "Oaks" }));
        Assert.Equal("Forest", ctrl.MainTitle_One.text);
        Assert.Equal(new[] { "Trees" }, ctrl.MainButton_One.Select(b => b.GetComponentInChildren<Text>().text));
        Assert.Equal(1, ctrl.MainButtonGroup_Trans.childCount);
        Assert.Equal(1, ctrl.MainMovieGroup_Trans.childCount);
        for (int i = 0; i < 3; i++)
        {
            Assert.Equal(1, ctrl.MainButtonGroup[i].childCount);
            Assert.Equal(1, ctrl.MovieGroup[i].childCount);
            // Two videos give two players per station, and the old five are gone; 2 × 3 gives the
            // 6 counted below.
            Assert.Equal(2, ctrl.AVProMediaGroup[i].childCount);
        }
        Assert.Equal(6, GameObject.FindGameObjectsWithTag("AVPro Media").Length);
    }

    [Fact]
    public void ContentWaitsAndModeSwitchIsIgnoredWhileLoading()
    {
        LoadSeaAndCity();
        Publish("Forest", ("Trees", new[] { "Pines" }));
        // Frames with no time run until MqttHelper has started the Forest load.
        RunUntil(() => ctrl.JsonLoading, 0);
        Tap("Single screen");
        Assert.False(ctrl.IsOnMod);
        Assert.False(ctrl.OneMod_Obj.activeSelf);
        Publish("Desert", ("Dunes", new[] { "Sand" }), ("Oasis", new[] { "Palms" }));
        // Desert arrives while frames pass with no time, so the Forest load is still at its first wait.
        var clock = Stopwatch.StartNew();
        // Half a second of real time lets the client hand Desert over; MqttHelper.Update holds it
        // back while JsonLoading is true.
        RunUntil(() => clock.ElapsedMilliseconds > 500, 0);
        // Frames with time finish Forest first; the next Update after the load ends reads Desert.
        RunUntil(() => ctrl.D_Info.Title == "Forest" && !ctrl.JsonLoading);
        Assert.Equal(new[] { "Trees" }, ctrl.MainButton_One.Select(b => b.GetComponentInChildren<Text>().text));
        RunUntil(() => ctrl.D_Info.Title == "Desert" && !ctrl.JsonLoading);
        Assert.Equal(new[] { "Dunes", "Oasis" }, ctrl.MainButton_One.Select(b => b.GetComponentInChildren<Text>().text));
    }

    [Fact]
    public void ThreeStationsChooseCategory()
    {
        LoadSeaAndCity();
        var buttons = ctrl.mainButtonGroup[1]._button;
        // Choosing City on station 1: its button takes the click sprite, City's group shows, and
        // the list shrinks to 890 for its one video.
        Tap(buttons[1]);
        Assert.Equal(new[] { "TextImage_Idel", "TextImage_Click" }, buttons.Select(SpriteOf));
        Assert.Equal(new[] { false, true }, ctrl.moviePos[1].Group_pos.Select(g => g.gameObject.activeSelf));
        Assert.Equal(new Vector2(550, 890), ctrl.MovieGroup[1].sizeDelta);
        Assert.Equal(1, ctrl.UDValue[1]);
        // The other stations keep their choice.
        Assert.Equal(new[] { "TextImage_Click", "TextImage_Idel" }, ctrl.mainButtonGroup[0]._button.Select(SpriteOf));
        Assert.True(ctrl.moviePos[0].Group_pos[0].gameObject.activeSelf);
    }

    [Fact]
    public void SingleScreenChooseCategory()
    {
        LoadSeaAndCity();
        Tap("Single screen");
        // Next scrolls the Sea row first; choosing City is expected to put the row back at zero.
        Tap("Next");
        Tap(ctrl.MainButton_One[1]);
        Assert.Equal(new[] { "TextImage_Idel", "TextImage_Click" }, ctrl.MainButton_One.Select(SpriteOf));
        Assert.Equal(new[] { false, true }, ctrl.MoviePos_One.Select(g => g.gameObject.activeSelf));
        Assert.Equal(Vector2.zero, ctrl.MovieGroup_Pos.anchoredPosition);
        // A category of one video doesn't scroll.
        Tap("Next");
        Assert.Equal(Vector2.zero, ctrl.MovieGroup_Pos.anchoredPosition);
    }

    [Fact]
    public void ThreeStationsOpenVideo()
    {
        LoadSeaAndCity();
        // Deep_Sea is flat (1920×1080), so the button is 900 wide and 900 × 1080 / 1920 = 506.25
        // high. The page background takes sprite 0, the video's index.
        Tap(Thumbnail(2, 0, 0));
        var info = ctrl.groupInfo[2];
        Assert.True(info.PlayPage.activeSelf);
        Assert.True(info.Player_Btn.activeSelf);
        Assert.Equal("PlayerPageBGImage 0", SpriteOf(info.PlayPage));
        // The expected name drops the underscore and ends with a fixed suffix.
        Assert.Equal("DeepSea紀錄片", info.PlayMovieName.text);
        Assert.Same(ctrl._avproClass[2].avproGroup[0]._media[0], info.mainPlayer._mediaPlayer);
        Assert.Same(info.mainPlayer._mediaPlayer, ctrl.movieBar_Ctrl[2].PlayingPlayer);
        Assert.Equal(new Vector2(900, 506.25f), info.Player_Btn.GetComponent<RectTransform>().sizeDelta);
        Assert.Equal(new Vector2(900, 506.25f), ctrl.PauseVideo_Btn[2].GetComponent<RectTransform>().sizeDelta);
        // Coral is tall (1080×1920): the height is 545 and the width 545 × 1080 / 1920 = 306.5625.
        Tap(Thumbnail(2, 0, 1));
        Assert.Equal("PlayerPageBGImage 1", SpriteOf(info.PlayPage));
        Assert.Same(ctrl._avproClass[2].avproGroup[0]._media[1], info.mainPlayer._mediaPlayer);
        Assert.Equal(new Vector2(306.5625f, 545), info.Player_Btn.GetComponent<RectTransform>().sizeDelta);
        Assert.Equal(new Vector2(306.5625f, 545), ctrl.PauseVideo_Btn[2].GetComponent<RectTransform>().sizeDelta);
    }

    [Fact]
    public void SingleScreenOpenVideo()
    {
        LoadSeaAndCity();
        Tap("Single screen");
        // Video 2, The Whales of the North Sea, is flat: 1142 wide gives 1142 × 1080 / 1920 =
        // 642.375 high.
        Tap(ctrl.MoviePos_One[0].GetChild(2).gameObject);
        Assert.True(ctrl.PlayPage.activeSelf);
        Assert.True(ctrl.Play_Btn.activeSelf);
        Assert.Equal("PlayerPageBGImage_One 2", SpriteOf(ctrl.PlayPage));
        Assert.Equal("The Whales of the North Sea紀錄片", ctrl.MovieTitle_One.text);
        Assert.Same(ctrl._avproClass[0].avproGroup[0]._media[2], ctrl.mainMovie._mediaPlayer);
        Assert.Same(ctrl.mainMovie._mediaPlayer, ctrl.movieBar_Ctrl_One.PlayingPlayer);
        Assert.Equal(new Vector2(1142, 642.375f), ctrl.Play_Btn.GetComponent<RectTransform>().sizeDelta);
        Assert.Equal(new Vector2(1142, 642.375f), ctrl.Pause_Btn_Video.GetComponent<RectTransform>().sizeDelta);
        // Tides is tall: 710 high gives 710 × 1080 / 1920 = 399.375 wide.
        Tap(ctrl.MoviePos_One[0].GetChild(3).gameObject);
        Assert.Equal(new Vector2(399.375f, 710), ctrl.Play_Btn.GetComponent<RectTransform>().sizeDelta);
        Assert.Equal(new Vector2(399.375f, 710), ctrl.Pause_Btn_Video.GetComponent<RectTransform>().sizeDelta);
    }

    [Fact]
    public void ScrollStaysWithinBounds()
    {
        LoadSeaAndCity();
        float[] Taps(string name, int count, Func<float> position) =>
            Enumerable.Range(0, count).Select(_ => { Tap(name); return position(); }).ToArray();
        Func<float> listY = () => ctrl.MovieGroup[0].anchoredPosition.y;
        // Next 0 raises the station list's y in steps of 290 up to 870, and Back 0 lowers it down
        // to 0. On the single screen, Next moves the row by −910 down to −1820, and Back by +910
        // up to 910.
        Assert.Equal(new float[] { 580, 870, 870 }, Taps("Next 0", 3, listY));
        Assert.Equal(new float[] { 580, 290, 0, 0 }, Taps("Back 0", 4, listY));
        Tap("Single screen");
        Func<float> rowX = () => ctrl.MovieGroup_Pos.anchoredPosition.x;
        Assert.Equal(new float[] { -910, -1820, -1820 }, Taps("Next", 3, rowX));
        Assert.Equal(new float[] { -910, 0, 910, 910 }, Taps("Back", 4, rowX));
    }

    [Fact]
    public void SwitchLayouts()
    {
        LoadSeaAndCity();
        Tap("Single screen");
        Assert.True(ctrl.IsOnMod);
        Assert.True(ctrl.OneMod_Obj.activeSelf);
        Assert.False(ctrl.ThreeMod_Obj.activeSelf);
        Tap("Next");
        Tap(ctrl.MoviePos_One[0].GetChild(1).gameObject);
        Tap("Play");
        Tap("Three stations");
        Assert.False(ctrl.IsOnMod);
        Assert.False(ctrl.OneMod_Obj.activeSelf);
        Assert.True(ctrl.ThreeMod_Obj.activeSelf);
        Assert.Equal(Vector2.zero, ctrl.MovieGroup_Pos.anchoredPosition);
        Tap(Thumbnail(0, 0, 0));
        Tap("Play 0");
        // Leaving with station 0 playing, the single screen is expected to open with its play page
        // closed and its player stopped; returning to three stations closes station 0's page.
        Tap("Single screen");
        Assert.False(ctrl.PlayPage.activeSelf);
        Assert.Equal("stopped", ctrl.mainMovie._mediaPlayer.state);
        Tap("Three stations");
        Assert.False(ctrl.groupInfo[0].PlayPage.activeSelf);
    }

    [Fact]
    public void PlayPauseAndLeave()
    {
        LoadSeaAndCity();
        Tap(Thumbnail(1, 0, 0));
        var info = ctrl.groupInfo[1];
        // The same checks run for station 1, whose button names end in " 1", and for the single
        // screen, whose names have no suffix.
        PlayPauseAndExit(" 1", info.Player_Btn, ctrl.PauseVideo_Btn[1], info.PlayPage, info.mainPlayer._mediaPlayer);
        Tap("Single screen");
        Tap(ctrl.MoviePos_One[0].GetChild(1).gameObject);
        PlayPauseAndExit("", ctrl.Play_Btn, ctrl.Pause_Btn_Video, ctrl.PlayPage, ctrl.mainMovie._mediaPlayer);
    }

    static void PlayPauseAndExit(string station, GameObject play, GameObject pause, GameObject page, MediaPlayer player)
    {
        Tap("Play" + station);
        Assert.Equal("playing", player.state);
        Assert.False(play.activeSelf);
        Tap("Pause" + station);
        Assert.Equal("paused", player.state);
        Assert.True(play.activeSelf);
        Assert.False(pause.activeSelf);
        Tap("Exit" + station);
        Assert.Equal("stopped", player.state);
        Assert.False(page.activeSelf);
    }

    [Fact]
    public void ThumbnailsSplitLongTitlesAndCycleLeftSprites()
    {
        LoadSeaAndCity();
        string[] Texts(Transform label) => new[] { label.GetChild(0).GetComponent<Text>().text, label.GetChild(1).GetComponent<Text>().text };
        // The left sprites cycle by thumbnail index modulo 3, so the fourth thumbnail (index 3) is
        // back at sprite 0.
        var cycle = new[] { 0, 1, 2, 0 };
        foreach (var row in new[] { ctrl.moviePos[0].Group_pos[0], ctrl.MoviePos_One[0] })
        {
            var labels = Enumerable.Range(0, 4).Select(k => row.GetChild(k).GetChild(1)).ToArray();
            Assert.Equal(cycle.Select(s => "MovieImage_LeftImage " + s), labels.Select(l => SpriteOf(l.gameObject)));
            Assert.Equal(cycle, Enumerable.Range(0, 4).Select(k => row.GetChild(k).GetComponent<ImageInfo>().s));
            // A short title goes whole into Start, with Rest left null. "The Whales of the North
            // Sea" has 27 characters: its first 12 go into Start and the other 15 into Rest.
            Assert.Equal(new[] { null, "Deep_Sea" }, Texts(labels[0]));
            Assert.Equal(new[] { "f the North Sea", "The Whales o" }, Texts(labels[2]));
        }
    }
}
