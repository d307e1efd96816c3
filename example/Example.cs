// The host's part that the Unity editor and player would play: builds the scene, runs the frames on
// the engine stand-in, taps the button whose number is typed and prints what the screen shows.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Drives the scene from the console. Build makes it and keeps its root in scene; Main runs frames
/// and taps; Buttons and Print walk the same root, so the number a user types matches the number
/// printed.
/// </summary>
public static class Example
{
    /// <summary>
    /// Root of the last scene built. Each Build call replaces it, so Buttons and Print always
    /// follow the newest scene, which the tests rely on when each builds its own.
    /// </summary>
    static GameObject scene;

    public static void Main()
    {
        Build("localhost", 1883, "kiosk/content");
        // Console lines are queued here from a separate thread, so the frame loop never blocks on
        // input. At end of input ReadLine gives null, and CompleteAdding lets IsCompleted turn
        // true once the queue is drained, which ends the loop.
        var lines = new BlockingCollection<string>();
        // The thread is a background one, so a reader still blocked in ReadLine doesn't keep the
        // process alive after Main returns.
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;)
                lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();
        // Each frame's delta is the real time since the previous frame's restart, which includes
        // the wait of up to 20 ms for input and any printing.
        var clock = Stopwatch.StartNew();
        // Holds JsonLoading as it was after the previous frame. A change from true to false marks
        // a load that has just finished, and the new screen is then printed once without any
        // input.
        bool loading = false;
        while (!lines.IsCompleted)
        {
            // An exception from a frame or a tap is printed, and the loop goes on with the next
            // frame.
            try
            {
                PlayerLoop.RunFrame((float)clock.Elapsed.TotalSeconds);
                clock.Restart();
                if (loading && !GroupCtrl.instance.JsonLoading)
                    Print();
                loading = GroupCtrl.instance.JsonLoading;
                // With no line waiting, each pass waits 20 ms, so idle frames run at most about 50
                // a second.
                if (lines.TryTake(out string typed, 20))
                {
                    // The list is taken afresh because taps show and hide buttons. It is the same
                    // list Print numbers, so typing 2 taps the third active button printed.
                    var buttons = Buttons();
                    // A line that isn't a number, or is out of range, taps nothing but still
                    // reprints the screen, so an empty line just refreshes it.
                    if (int.TryParse(typed, out int n) && n >= 0 && n < buttons.Count)
                        Tap(buttons[n]);
                    Print();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
    }

    /// <summary>Builds the scene under one root, as the editor would hold it, with its prefabs.</summary>
    public static GameObject Build(string host, int port, string topic)
    {
        scene = new GameObject("Scene");
        // Prefabs stay out of the scene's life under an inactive root.
        var prefabs = Make("Prefabs", scene.transform);
        prefabs.SetActive(false);
        var ctrl = Make("Host", scene.transform).AddComponent<GroupCtrl>();
        ctrl.MediaPlayer_Pre = Make("MediaPlayer_Pre", prefabs.transform);
        // The tests count the objects with this tag. The prefab itself is not found because its
        // root is inactive, so Sea and City's five videos on three stations give the expected 15.
        ctrl.MediaPlayer_Pre.tag = "AVPro Media";
        ctrl.mm = ctrl.MediaPlayer_Pre.AddComponent<MediaPlayer>();
        ctrl.MainButton_Pre = Make("MainButton_Pre", prefabs.transform);
        ctrl.MainButton_Pre.AddComponent<Button>();
        Make("Text", ctrl.MainButton_Pre.transform).AddComponent<Text>();
        ctrl.MovieGroup_Pre = Make("MovieGroup_Pre", prefabs.transform);
        ctrl.VideoImage_Pre = Thumbnail<ScrollBar_Ctrl>("VideoImage_Pre", prefabs);
        ctrl.VideoImage_Pre_One = Thumbnail<ScrollBar_Ctrl_One>("VideoImage_Pre_One", prefabs);
        ctrl.TxtColor_Click = new Color32(255, 255, 255, 255);
        ctrl.TxtColor_Idel = new Color32(128, 128, 128, 255);
        // The sprites are named so that the printout and the tests can tell the chosen category
        // button (TextImage_Click) from the rest (TextImage_Idel).
        ctrl.TextImage_Click = new Sprite { name = "TextImage_Click" };
        ctrl.TextImage_Idel = new Sprite { name = "TextImage_Idel" };
        ctrl.MainButton_Pre.AddComponent<Image>().sprite = ctrl.TextImage_Idel;
        // Three sprites each, named with their index, e.g. PlayerPageBGImage 1. The tests expect
        // the left images to cycle 0, 1, 2, 0 over thumbnails and the page background to follow
        // the video index.
        ctrl.MovieImage_LeftImage = Sprites("MovieImage_LeftImage");
        ctrl.PlayerPageBGImage = Sprites("PlayerPageBGImage");
        ctrl.PlayerPageBGImage_One = Sprites("PlayerPageBGImage_One");

        var canvas = Make("Canvas", scene.transform);
        var title = canvas.AddComponent<M_MainTitle_Ctrl>();
        title.M_Image = (RectTransform)Make("TitleBG", canvas.transform).transform;
        title.L_Image = (RectTransform)Make("TitleLeft", canvas.transform).transform;
        title.R_Image = (RectTransform)Make("TitleRight", canvas.transform).transform;
        var titleText = Make("Title", canvas.transform);
        ctrl.MainTitle_One = titleText.AddComponent<Text>();
        title.MainTxt_Rext = (RectTransform)titleText.transform;
        title.MainTxt_Rext.sizeDelta = new Vector2(400, 100);
        ctrl.Loading_Obj = Make("Loading", canvas.transform);

        // Three stations, shown first.
        ctrl.ThreeMod_Obj = Make("ThreeMod", canvas.transform);
        // Each array holds one slot per station, and each list gets one entry per station in
        // station order, all filled in the loop by n.
        ctrl.groupInfo = new GroupInfo[3];
        ctrl.MovieGroup = new RectTransform[3];
        ctrl.MainButtonGroup = new RectTransform[3];
        ctrl.moviePos = new List<MoviePos>();
        ctrl.slider_Ctrl = new Slider_Ctrl[3];
        ctrl._avproClass = new AVProClass[3];
        ctrl.movieBar_Ctrl = new MoiveBar_Ctrl[3];
        ctrl.AVProMediaGroup = new Transform[3];
        ctrl.mainButtonGroup = new List<MainButtonGroup>();
        ctrl.PauseVideo_Btn = new GameObject[3];
        ctrl.UDValue = new int[3];
        ctrl.video_Class = new List<Video_Class>();
        for (int i = 0; i < 3; i++)
        {
            // Each lambda captures this copy. Capturing i would give every button station 3, the
            // value i has after the loop.
            int n = i;
            var station = Make("Station " + n, ctrl.ThreeMod_Obj.transform);
            ctrl.MainButtonGroup[n] = (RectTransform)Make("Categories " + n, station.transform).transform;
            ctrl.MovieGroup[n] = (RectTransform)Make("List " + n, station.transform).transform;
            ctrl.moviePos.Add(new MoviePos());
            ctrl.slider_Ctrl[n] = station.AddComponent<Slider_Ctrl>();
            ctrl._avproClass[n] = new AVProClass();
            ctrl.mainButtonGroup.Add(new MainButtonGroup());
            // The station's players go under the scene root rather than under the station, so they
            // stay active, and findable by tag, while the three-station layout is hidden.
            ctrl.AVProMediaGroup[n] = Make("AVPro Media " + n, scene.transform).transform;
            MakeButton("Next " + n, station, () => ctrl.Next_Btn(n));
            MakeButton("Back " + n, station, () => ctrl.Back_Btn(n));
            // The play page starts hidden, with an Image for its background sprite; its
            // MoiveBar_Ctrl is the station's movie bar.
            var page = Make("PlayPage " + n, station.transform);
            page.AddComponent<Image>();
            page.SetActive(false);
            ctrl.movieBar_Ctrl[n] = page.AddComponent<MoiveBar_Ctrl>();
            ctrl.groupInfo[n] = new GroupInfo
            {
                PlayPage = page,
                mainPlayer = Make("Player " + n, page.transform).AddComponent<DisplayUGUI>(),
                PlayMovieName = Make("Name " + n, page.transform).AddComponent<Text>(),
                Player_Btn = MakeButton("Play " + n, page, () => { ctrl.PlayerMovie(n); ctrl.PlayerMovie_CtrlPauseBtn(n); }),
            };
            // Pause likewise calls PauseMovie before PauseVideo_BtnEvent; the pause button starts
            // hidden.
            ctrl.PauseVideo_Btn[n] = MakeButton("Pause " + n, page, () => { ctrl.PauseMovie(n); ctrl.PauseVideo_BtnEvent(n); });
            ctrl.PauseVideo_Btn[n].SetActive(false);
            MakeButton("Exit " + n, page, () => ctrl.Exit_Btn(n));
        }
        // The button sits under ThreeMod_Obj, so it is offered only while the three stations are
        // shown.
        MakeButton("Single screen", ctrl.ThreeMod_Obj, ctrl.ChangeMod_One);

        // The single screen.
        ctrl.OneMod_Obj = Make("OneMod", canvas.transform);
        // The single screen starts hidden; the tests expect ChangeMod_One and ChangeMod to swap it
        // with ThreeMod_Obj.
        ctrl.OneMod_Obj.SetActive(false);
        ctrl.MainButtonGroup_Trans = Make("Categories", ctrl.OneMod_Obj.transform).transform;
        // On the single screen, Next and Back move the row's anchoredPosition, in steps of 910 in
        // the tests; Groups inside it holds one group per category.
        ctrl.MovieGroup_Pos = (RectTransform)Make("Row", ctrl.OneMod_Obj.transform).transform;
        ctrl.MainMovieGroup_Trans = Make("Groups", ctrl.MovieGroup_Pos).transform;
        ctrl.MoviePos_One = new List<Transform>();
        ctrl.MainButton_One = new List<GameObject>();
        MakeButton("Next", ctrl.OneMod_Obj, () => ctrl.Next_Btn(0));
        MakeButton("Back", ctrl.OneMod_Obj, () => ctrl.Back_Btn(0));
        ctrl.PlayPage = Make("PlayPage", ctrl.OneMod_Obj.transform);
        ctrl.PlayPage.AddComponent<Image>();
        ctrl.PlayPage.SetActive(false);
        ctrl.movieBar_Ctrl_One = ctrl.PlayPage.AddComponent<MoiveBar_Ctrl>();
        ctrl.mainMovie = Make("Player", ctrl.PlayPage.transform).AddComponent<DisplayUGUI>();
        ctrl.MovieTitle_One = Make("Name", ctrl.PlayPage.transform).AddComponent<Text>();
        // Unlike a station's buttons, these call only PlayerMovie(0) and PauseMovie(0), with no
        // pause-button handler.
        ctrl.Play_Btn = MakeButton("Play", ctrl.PlayPage, () => ctrl.PlayerMovie(0));
        ctrl.Pause_Btn_Video = MakeButton("Pause", ctrl.PlayPage, () => ctrl.PauseMovie(0));
        ctrl.Pause_Btn_Video.SetActive(false);
        MakeButton("Exit", ctrl.PlayPage, () => ctrl.Exit_Btn(0));
        MakeButton("Three stations", ctrl.OneMod_Obj, ctrl.ChangeMod);

        // The broker settings must be set before the first frame, because MqttHelper connects in
        // its Start, which the first RunFrame calls.
        var mqtt = ctrl.gameObject.AddComponent<MqttHelper>();
        mqtt.BrokerHost = host;
        mqtt.BrokerPort = port;
        mqtt.ContentTopic = topic;
        ctrl.gameObject.AddComponent<EventSystem>();
        return scene;
    }

    static GameObject Make(string name, Transform parent)
    {
        var gameObject = new GameObject(name);
        gameObject.transform.SetParent(parent);
        return gameObject;
    }

    static GameObject MakeButton(string name, GameObject parent, UnityAction onClick)
    {
        var button = Make(name, parent.transform);
        button.AddComponent<Button>().onClick.AddListener(onClick);
        return button;
    }

    /// <summary>
    /// For example, Sprites("X") gives sprites named "X 0", "X 1" and "X 2".
    /// </summary>
    static Sprite[] Sprites(string field) => Enumerable.Range(0, 3).Select(i => new Sprite { name = field + " " + i }).ToArray();

    // A thumbnail: the picture (child 0) and the left title image (child 1) with its two texts.
    static GameObject Thumbnail<TScroll>(string name, GameObject prefabs) where TScroll : Component, new()
    {
        // The children are found by position, so their order matters: Picture is child 0 and Label
        // child 1, with Rest and Start as the label's children 0 and 1.
        var thumbnail = Make(name, prefabs.transform);
        thumbnail.AddComponent<TScroll>();
        thumbnail.AddComponent<ImageInfo>();
        thumbnail.AddComponent<Button>();
        Make("Picture", thumbnail.transform).AddComponent<Image>();
        var label = Make("Label", thumbnail.transform);
        label.AddComponent<Image>();
        Make("Rest", label.transform).AddComponent<Text>();
        Make("Start", label.transform).AddComponent<Text>();
        return thumbnail;
    }

    /// <summary>
    /// Walks the active objects depth first, each parent before its children, in the order they
    /// were parented. An object whose own activeSelf is false is skipped together with everything
    /// below it.
    /// </summary>
    static IEnumerable<GameObject> Shown(Transform transform)
    {
        if (!transform.gameObject.activeSelf)
            yield break;
        yield return transform.gameObject;
        for (int i = 0; i < transform.childCount; i++)
            foreach (var child in Shown(transform.GetChild(i)))
                yield return child;
    }

    /// <summary>The active buttons, numbered in the order that the screen print shows them.</summary>
    public static List<GameObject> Buttons() => Shown(scene.transform).Where(g => g.GetComponent<Button>() != null).ToList();

    /// <summary>A tap: the button is selected in the EventSystem, then its onClick invoked.</summary>
    public static void Tap(GameObject button)
    {
        // The selection is set first, so a handler that reads
        // EventSystem.current.currentSelectedGameObject sees this button.
        EventSystem.current.SetSelectedGameObject(button);
        button.GetComponent<Button>().onClick.Invoke();
    }

    static void Print()
    {
        // This is the same list Main indexes into, so a printed [n] is the number to type.
        var buttons = Buttons();
        Console.WriteLine("----");
        foreach (var shown in Shown(scene.transform))
        {
            int depth = 0;
            for (var p = shown.transform.parent; p != null; p = p.parent)
                depth++;
            var line = new string(' ', 2 * depth);
            int number = buttons.IndexOf(shown);
            if (number >= 0)
                line += $"[{number}] ";
            line += shown.name;
            var text = shown.GetComponent<Text>();
            if (text != null)
                line += $" \"{text.text}\"";
            var sprite = shown.GetComponent<Image>()?.sprite;
            if (sprite != null)
                line += $" <{sprite.name}>";
            var rect = (RectTransform)shown.transform;
            if (!rect.anchoredPosition.Equals(Vector2.zero) || !rect.sizeDelta.Equals(Vector2.zero))
                line += $" at {rect.anchoredPosition} size {rect.sizeDelta}";
            var player = shown.GetComponent<DisplayUGUI>()?._mediaPlayer;
            if (player != null)
                line += $" {player.path} {player.state} {player.timeMs} ms";
            Console.WriteLine(line);
        }
    }
}
