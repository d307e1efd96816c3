/*
 * Builds and drives a video-browsing screen in two layouts from the data held by MqttHelper: three
 * side-by-side groups with vertical lists, or one screen with a horizontal list.
 * Startinitialization first clears everything through DestroyAll and copies the category and video
 * data into D_Info. LoadInfo then instantiates the buttons and thumbnail lists, and for the three
 * groups one MediaPlayer per video, downloading each thumbnail in turn. JsonLoading stays true for
 * the whole rebuild and blocks a second rebuild and both mode switches. Afterwards the button
 * handlers read IsOnMod to act on either the single-screen objects or the group chosen by their
 * Num argument, and single-screen playback reuses the players made for group 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RenderHeads.Media.AVProVideo;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GroupCtrl : MonoBehaviour
{
	/// <summary>
	/// Set in Start, so other scripts can reach this object through it only after Start has run.
	/// </summary>
	public static GroupCtrl instance;
	[Header("共用物件")]
	public GameObject OneMod_Obj;
	public GameObject ThreeMod_Obj;
	public GameObject MediaPlayer_Pre;
	public GameObject UguiVideo_Pre;
	public GameObject VideoImage_Pre;
	public GameObject VideoImage_Pre_One;
	public GameObject MainButton_Pre;
	public GameObject MovieGroup_Pre;
	public GameObject Loading_Obj;
	/// <summary>
	/// True while the single-screen layout is shown; every handler below branches on it to pick
	/// single-screen or group objects.
	/// </summary>
	public bool IsOnMod = false;
	public Font MainButton_Font;
	public Color32 TxtColor_Click;
	public Color32 TxtColor_Idel;
	public Sprite TextImage_Click;
	public Sprite TextImage_Idel;
	/// <summary>
	/// Indexed by the cycling value s, which takes 0, 1 and 2, so it needs at least three sprites.
	/// PlayerPageBGImage and PlayerPageBGImage_One are indexed the same way.
	/// </summary>
	public Sprite[] MovieImage_LeftImage;
	public Sprite[] PlayerPageBGImage;
	public Sprite[] PlayerPageBGImage_One;
	/// <summary>
	/// True from the start of initialization until the end of LoadInfo.
	/// </summary>
	public bool JsonLoading;
	[Header("單人模式")]
	public DisplayUGUI mainMovie;
	public GameObject PlayPage;
	public GameObject Play_Btn;
	public GameObject Pause_Btn;
	public RectTransform MovieGroup_Pos;
	public List<Transform> MoviePos_One;
	public Transform MainButtonGroup_Trans;
	public Transform MainMovieGroup_Trans;
	public MoiveBar_Ctrl movieBar_Ctrl_One;
	public List<GameObject> MainButton_One;
	public Text MovieTitle_One;
	public Text MainTitle_One;

	[Header("三人模式")]
	public GroupInfo[] groupInfo;
	public RectTransform[] MovieGroup;
	public RectTransform[] MainButtonGroup;
	/// <summary>
	/// moviePos[group].Group_pos[category] is that group's list for one category.
	/// </summary>
	public List<MoviePos> moviePos;
	public PlayerAvPro[] AvPro_Pos;
	public Slider_Ctrl[] slider_Ctrl;
	public DataInfo D_Info;
	/// <summary>
	/// Indexed as [group].avproGroup[category]._media[video]. The single-screen layout also plays
	/// from group 0's players.
	/// </summary>
	public AVProClass[] _avproClass;
	public MoiveBar_Ctrl[] movieBar_Ctrl;
	public Transform[] AVProMediaGroup;
	public Transform[] Images_Trans;
	public List<MainButtonGroup> mainButtonGroup;
	public GameObject[] PauseVideo_Btn;
	/// <summary>
	/// Per group, the number of videos in the shown category; Next_Btn uses it to stop scrolling at
	/// the last video.
	/// </summary>
	public int[] UDValue;
	public List<Video_Class> video_Class;


	public MediaPlayer mm;
	public RectTransform[] _gg;
	/// <summary>
	/// Video count of the category shown in the single-screen layout, used by Next_Btn as its
	/// scroll limit.
	/// </summary>
	int maxValue;
	public GameObject Pause_Btn_Video;
	//==============================================================
	private void Start()
	{
		// Start turns automatic opening off on this player.
		mm.m_AutoOpen = false;
		// The loading cover stays visible until LoadInfo finishes.
		Loading_Obj.SetActive(true);
		instance = this;
	}

	public void Startinitialization()
	{
		// Does nothing while a rebuild is already running, because initialization checks
		// JsonLoading first.
		StartCoroutine(initialization());
	}
    private IEnumerator initialization()
    {
        if (JsonLoading == false)
        {
            JsonLoading = true;

            // DestroyAll empties the lists so that LoadInfo refills them from index 0.
            DestroyAll();
            // Destroy takes effect later in the frame, so waiting here lets the old objects go
            // before new ones are made.
            yield return new WaitForEndOfFrame();
            MqttHelper mqtt = MqttHelper.instance;
            D_Info = new DataInfo();
            D_Info.J_Info = new JsonInfo[mqtt.list.Datas.Count];
            // Each group gets one MoiveValue slot per category and one empty AvProGroup per
            // category, so LoadInfo can index both by category.
            for (int i = 0; i < 3; i++)
            {
                slider_Ctrl[i].MoiveValue = new int[mqtt.list.Datas.Count];
                for (int j = 0; j < mqtt.list.Datas.Count; j++)
                    _avproClass[i].avproGroup.Add(new AvProGroup());
            }
            yield return new WaitForSeconds(0.1f);
            for (int i = 0; i < mqtt.list.Datas.Count; i++)
            {
                // A new array holds only nulls, so each category gets a fresh JsonInfo.
                if (D_Info.J_Info[i] == null)
                    D_Info.J_Info[i] = new JsonInfo();
                D_Info.J_Info[i].Main = mqtt.list.Datas[i].Main;
                for (int j = 0; j < mqtt.list.Datas[i].medias.Count; j++)
                {
                    D_Info.J_Info[i].M_Class.Add(new Movie_Class());
                    D_Info.J_Info[i].M_Class[j].title = mqtt.list.Datas[i].medias[j].title;
                    D_Info.J_Info[i].M_Class[j].ImagePath = mqtt.list.Datas[i].medias[j].thumbnail;
                    D_Info.J_Info[i].M_Class[j].urlPath = mqtt.list.Datas[i].medias[j].url;
                }
            }
            D_Info.Title = mqtt.list.Title;


            yield return new WaitForSeconds(1f);
            // JsonLoading is left true here; LoadInfo clears it when it is done.
            StartCoroutine(LoadInfo());
        }



    }
    //============================================================
    private IEnumerator LoadInfo()
    {
        // Builds the single-screen layout first, then the three groups. Each thumbnail waits for
        // its own image download, so the build runs one download after another.
        MainTitle_One.text = D_Info.Title;
        //==========================單人======================
        for (int i = 0; i < D_Info.J_Info.Length; i++)
        {
            // Single-screen thumbnails start at x −910 and step by 910, so with the list at offset
            // 0 the second thumbnail is centred.
            int xx = -910;
            //主按鈕
            GameObject MainButton = Instantiate(MainButton_Pre, MainButtonGroup_Trans);
            GameObject movieGroup_One = Instantiate(MovieGroup_Pre, MainMovieGroup_Trans);
            movieGroup_One.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            MainButton_One.Add(MainButton);
            MainButton.transform.GetChild(0).GetComponent<RectTransform>().sizeDelta = new Vector2(195, 60);
            // The first category's button is always shown as selected, matching the first category
            // list, which is the one made visible after the loop.
            MainButton_One[0].GetComponent<Image>().sprite = TextImage_Click;
            MainButton_One[0].GetComponentInChildren<Text>().color = TxtColor_Click;
            MainButton.GetComponentInChildren<Text>().text = D_Info.J_Info[i].Main;
            MoviePos_One.Add(movieGroup_One.GetComponent<RectTransform>());
            movieGroup_One.SetActive(false);

            int _m = i;
            // Both index arguments are the category; OneModCheck uses them for the list and for
            // the button.
            MainButton.GetComponent<Button>().onClick.AddListener(delegate { MainButtonEvent(_m, _m, 0); });

            Text MainText = MainButton.GetComponentInChildren<Text>(); //主按鈕文字
            MainText.text = D_Info.J_Info[i].Main;
            MainText.fontSize = 48;

            // s cycles through 0, 1, 2, 0 and so on. It chooses the side image here and, through
            // ImageInfo.s, the play-page background.
            int s = 0;
            //電影
            for (int j = 0; j < D_Info.J_Info[i].M_Class.Count; j++)
            {
                GameObject Video_Image = Instantiate(VideoImage_Pre_One, MoviePos_One[i]);
                ImageInfo Video_Image_Info = Video_Image.GetComponentInChildren<ImageInfo>();
                Video_Image_Info.i = j;//設定是哪個影片
                Video_Image_Info.m = i;//設定是哪一類
                Video_Image_Info.s = s;//使用E或A or H  Image
                Video_Image.GetComponent<ScrollBar_Ctrl_One>().MovieGroup = MoviePos_One[i];
                //控制左邊標題Image的Sprite
                Transform Video_Image_TxtImage = Video_Image.transform.GetChild(1);
                Video_Image_TxtImage.GetComponent<Image>().sprite = MovieImage_LeftImage[s];
                // For five videos, s takes the values 0, 1, 2, 0, 1.
                if (s <= 1)
                    s++;
                else
                    s = 0;
                Video_Image.GetComponent<RectTransform>().anchoredPosition = new Vector3(xx, 2);
                xx += 910;
                // Titles longer than 12 characters are split: the first 12 go into child 1 and the
                // rest into child 0, so a 15-character title gives 12 and 3. Shorter titles leave
                // child 0 as the prefab has it.
                if (D_Info.J_Info[i].M_Class[j].title.Length <= 12)
                {
                    Video_Image_TxtImage.GetChild(1).GetComponent<Text>().text = D_Info.J_Info[i].M_Class[j].title;
                }
                else if (D_Info.J_Info[i].M_Class[j].title.Length > 12)
                {
                    Video_Image_TxtImage.GetChild(1).GetComponent<Text>().text = D_Info.J_Info[i].M_Class[j].title.Substring(0, 12);
                    Video_Image_TxtImage.GetChild(0).GetComponent<Text>().text = D_Info.J_Info[i].M_Class[j].title.Substring(12, D_Info.J_Info[i].M_Class[j].title.Length - 12);
                }
                // The coroutine pauses until the download ends; the texture then becomes a sprite
                // covering the whole image.
                WWW web_Image = new WWW(D_Info.J_Info[i].M_Class[j].ImagePath);
                yield return web_Image;
                Texture2D picture = web_Image.texture;
                Sprite sp = Sprite.Create(picture, new Rect(0, 0, picture.width, picture.height), new Vector2(0.8f, 0.8f));
                Video_Image.transform.GetChild(0).GetComponent<Image>().sprite = sp;


                // Single-screen thumbnails pass group 0, so ClickMovie plays group 0's player for
                // the same category and video.
                Video_Image.GetComponentInChildren<Button>().onClick.AddListener(delegate { ClickMovie(0); });


            }
        }

        // Only the first category list starts visible, and maxValue matches it for scrolling.
        MoviePos_One[0].gameObject.SetActive(true);
        maxValue = D_Info.J_Info[0].M_Class.Count;
        M_MainTitle_Ctrl.instance.CtrlTitleBG();
        //==========================三人模式======================
        yield return new WaitForSeconds(0.1f);
        // All groups start on category 0, so their list height comes from its video count: 4
        // videos give 3 × 290 = 870 extra.
        int CtrImage_Y = (D_Info.J_Info[0].M_Class.Count - 1) * 290;

        for (int i = 0; i < 3; i++)
        {
            // One Video_Class per group. DestroyAll empties the list, so index i matches the
            // group.
            video_Class.Add(new Video_Class());
            for (int j = 0; j < D_Info.J_Info.Length; j++)//類別MainButton
            {
                GameObject mainButton = Instantiate(MainButton_Pre, MainButtonGroup[i]);
                mainButtonGroup[i]._button.Add(mainButton);
                mainButton.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

                int _p = i;
                int _m = j;
                // The last video index of the category, which MainButtonEvent turns back into the
                // list height.
                int _w = D_Info.J_Info[j].M_Class.Count - 1;
                mainButton.GetComponent<Button>().onClick.AddListener(delegate { MainButtonEvent(_p, _m, _w); });
                Text mainFont = mainButton.GetComponentInChildren<Text>();
                mainFont.text = D_Info.J_Info[j].Main;
                // Only the first button of each group starts selected.
                if (j == 0)
                {
                    mainButtonGroup[i]._button[0].GetComponent<Image>().sprite = TextImage_Click;
                    mainButtonGroup[i]._button[0].transform.GetComponentInChildren<Text>().color = TxtColor_Click;
                }

                mainFont.fontSize = 34;

                //第j類電影生成===========================
                GameObject movieGroup = Instantiate(MovieGroup_Pre, MovieGroup[i]);
                // Items sit at y 0, −290, −580 and so on, and the list is raised by half that span
                // to centre them. With 3 videos the list sits at 290 and the items at 290, 0 and
                // −290.
                int yy_m = 145 * (D_Info.J_Info[j].M_Class.Count - 1);
                movieGroup.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, yy_m);
                moviePos[i].Group_pos.Add(movieGroup.GetComponent<RectTransform>());
                slider_Ctrl[i].MoiveValue[j] = D_Info.J_Info[j].M_Class.Count - 1;

                movieGroup.SetActive(false);
                int yy = 0;
                int s = 0;
                //生成電影
                for (int k = 0; k < D_Info.J_Info[j].M_Class.Count; k++)
                {
                    // Each video gets its own MediaPlayer in every group, so three players exist
                    // per video, each parented under its group's AVProMediaGroup.
                    GameObject Video_Image = Instantiate(VideoImage_Pre);
                    GameObject _MediaPlayer = Instantiate(MediaPlayer_Pre);
                    Video_Image.transform.SetParent(moviePos[i].Group_pos[j]);
                    video_Class[i]._Video.Add(Video_Image);
                    _MediaPlayer.transform.SetParent(AVProMediaGroup[i]);

                    Video_Image.GetComponent<ScrollBar_Ctrl>().groupNum = i;
                    Video_Image.GetComponent<ScrollBar_Ctrl>().OutSide_Trans = MovieGroup[i];
                    Video_Image.GetComponent<ScrollBar_Ctrl>().SetTrans = moviePos[i].Group_pos[j];

                    ImageInfo Video_Image_Info = Video_Image.GetComponentInChildren<ImageInfo>();

                    Video_Image_Info.i = k;//設定是哪個影片
                    Video_Image_Info.m = j;//設定是哪一類
                    Video_Image_Info.s = s;//使用E或A or H  Image

                    Transform Video_Image_TxtImage = Video_Image.transform.GetChild(1);
                    Video_Image_TxtImage.GetComponent<Image>().sprite = MovieImage_LeftImage[s];
                    if (s <= 1)
                        s++;
                    else
                        s = 0;
                    Video_Image.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, yy);
                    yy -= 290;

                    if (D_Info.J_Info[j].M_Class[k].title.Length <= 12)
                    {
                        Video_Image_TxtImage.GetChild(1).GetComponent<Text>().text = D_Info.J_Info[j].M_Class[k].title;
                    }
                    else if (D_Info.J_Info[j].M_Class[k].title.Length > 12)
                    {
                        Video_Image_TxtImage.GetChild(1).GetComponent<Text>().text = D_Info.J_Info[j].M_Class[k].title.Substring(0, 12);
                        Video_Image_TxtImage.GetChild(0).GetComponent<Text>().text = D_Info.J_Info[j].M_Class[k].title.Substring(12, D_Info.J_Info[j].M_Class[k].title.Length - 12);
                    }

                    MediaPlayer _media = _MediaPlayer.GetComponent<MediaPlayer>();
                    // The player's place in avproGroup matches the thumbnail's category and index
                    // in ImageInfo, which ClickMovie relies on.
                    _avproClass[i].avproGroup[j]._media.Add(_media);
                    // Opens the URL without starting playback.
                    _media.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, D_Info.J_Info[j].M_Class[k].urlPath, false);
                    _media.m_AutoOpen = true;

                    WWW web_Image = new WWW(D_Info.J_Info[j].M_Class[k].ImagePath);
                    yield return web_Image;
                    Texture2D picture = web_Image.texture;
                    Sprite sp = Sprite.Create(picture, new Rect(0, 0, picture.width, picture.height), new Vector2(0.8f, 0.8f));
                    Video_Image.transform.GetChild(0).GetComponent<Image>().sprite = sp;
                    Video_Image.GetComponentInChildren<Button>().onClick.AddListener(delegate { ClickMovie(_p); });

                }

            }//類別MainButton


            // Each group's display starts on the first video of the first category.
            groupInfo[i].mainPlayer._mediaPlayer = _avproClass[i].avproGroup[0]._media[0];
            slider_Ctrl[i].NowMainValue = slider_Ctrl[i].MoiveValue[0];
            UDValue[i] = D_Info.J_Info[0].M_Class.Count;
            // The list height is 890 plus 290 per extra video. The list starts at 290, and
            // Next_Btn and Back_Btn move it in steps of 290.
            MovieGroup[i].sizeDelta = new Vector2(550, 890 + CtrImage_Y);
            MovieGroup[i].anchoredPosition = new Vector2(0, 290);

        }

        // Only the first category list of each group starts visible.
        moviePos[0].Group_pos[0].gameObject.SetActive(true);
        moviePos[1].Group_pos[0].gameObject.SetActive(true);
        moviePos[2].Group_pos[0].gameObject.SetActive(true);
        // The single-screen display starts on group 0's first player.
        mainMovie._mediaPlayer = _avproClass[0].avproGroup[0]._media[0];
        yield return new WaitForSeconds(0.1f);
        // Clearing JsonLoading last re-enables rebuilds and mode switches.
        Loading_Obj.SetActive(false);
        JsonLoading = false;
    }
    //============================================ 影片事件 ==============================================================
    public void MainButtonEvent(int Num, int a, int w)
    {
        // Num is the group and a the category; single-screen buttons pass the category for both.
        if (IsOnMod == false)
        {
            for (int i = 0; i < mainButtonGroup[Num]._button.Count; i++)
            {
                mainButtonGroup[Num]._button[i].GetComponent<Image>().sprite = TextImage_Idel;
                mainButtonGroup[Num]._button[i].transform.GetComponentInChildren<Text>().color = TxtColor_Idel;
            }
            // All buttons go idle first, then the chosen one is marked.
            mainButtonGroup[Num]._button[a].GetComponent<Image>().sprite = TextImage_Click;
            mainButtonGroup[Num]._button[a].transform.GetComponentInChildren<Text>().color = TxtColor_Click;

            // The same height that LoadInfo gives the list: 890 + (count − 1) × 290.
            MovieGroup[Num].sizeDelta = new Vector2(550, 890 + w * 290);
            // Resets scrolling to the same start LoadInfo gives, and sets UDValue to the new
            // category's video count.
            MovieGroup[Num].anchoredPosition = new Vector2(0, 290);
            UDValue[Num] = D_Info.J_Info[a].M_Class.Count;
            // Hides every list of the group before showing the chosen one; in the other order, the
            // chosen list would end up hidden.
            SliderOffAllBool(Num, a);
            moviePos[Num].Group_pos[a].gameObject.SetActive(true);
        }
        else
            OneModCheck(Num, a);
    }

    //關閉所有電影View Transform
    public void SliderOffAllBool(int Num, int a)
    {
        // Hides every category list of group Num, whatever a is.
        for (int i = 0; i < moviePos[Num].Group_pos.Count; i++)
        {
            moviePos[Num].Group_pos[i].gameObject.SetActive(false);
        }
    }

    //單人模式按條事件
    public void OneModCheck(int Num, int a)
    {
        //影片常數計算
        maxValue = D_Info.J_Info[Num].M_Class.Count;

        // maxValue now holds the chosen category's count, so Next_Btn stops at its last video.
        for (int i = 0; i < MainButton_One.Count; i++)
        {
            MainButton_One[i].GetComponent<Image>().sprite = TextImage_Idel;
            MainButton_One[i].GetComponentInChildren<Text>().color = TxtColor_Idel;
        }
        MainButton_One[a].GetComponent<Image>().sprite = TextImage_Click;
        MainButton_One[a].GetComponentInChildren<Text>().color = TxtColor_Click;
        // The same hide-all-then-show order as in MainButtonEvent.
        for (int i = 0; i < MoviePos_One.Count; i++)
        {
            MoviePos_One[i].gameObject.SetActive(false);
        }
        MoviePos_One[Num].gameObject.SetActive(true);
        // Offset 0 centres the second thumbnail, as laid out in LoadInfo.
        MovieGroup_Pos.anchoredPosition = Vector2.zero;
    }

    //影片監聽
    public void ClickMovie(int Num)
    {
        if (IsOnMod == false)
        {
            // The clicked thumbnail's button is the selected object. Its ImageInfo gives category
            // m, video i and background s.
            ImageInfo Video_Image_Info = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponentInParent<ImageInfo>();

            // Switches this group's display to that video's player and ties the progress bar to
            // the same player.
            groupInfo[Num].mainPlayer._mediaPlayer = _avproClass[Num].avproGroup[Video_Image_Info.m]._media[Video_Image_Info.i];
            groupInfo[Num].PlayPage.GetComponent<Image>().sprite = PlayerPageBGImage[Video_Image_Info.s];
            string MovieName = D_Info.J_Info[Video_Image_Info.m].M_Class[Video_Image_Info.i].title + "紀錄片";
            // A fixed suffix is added and every underscore is removed.
            groupInfo[Num].PlayMovieName.text = MovieName.Replace("_", string.Empty);
            movieBar_Ctrl[Num].PlayingPlayer = groupInfo[Num].mainPlayer._mediaPlayer;
            Debug.Log(Num);
            groupInfo[Num].PlayPage.SetActive(true);
            // Player_Btn is the play overlay; it is sized below to the video's shape.
            groupInfo[Num].Player_Btn.SetActive(true);
            int VideoWidth = groupInfo[Num].mainPlayer._mediaPlayer.Info.GetVideoWidth();
            int VideoHeight = groupInfo[Num].mainPlayer._mediaPlayer.Info.GetVideoHeight();
            // Both sizes are zero until the file has opened, or when it failed to open. The
            // buttons then keep their size.
            if (VideoWidth == 0 || VideoHeight == 0)
                return;
            // The ratio is compared with about 545 / 900 = 0.6056, the shape of the box.
            float VideoRatio = (float)VideoHeight / VideoWidth;
            // Videos flatter than the 900×545 box are fitted to a width of 900. Others are fitted
            // to a height of 545. For example, 1920×1080 gives 900×506.25.
            if (VideoRatio < 0.6055)
            {
                float scale = 900 / (float)VideoWidth;
                float ConvertHeight = scale * VideoHeight;
                PauseVideo_Btn[Num].GetComponent<RectTransform>().sizeDelta = new Vector2(900, ConvertHeight);
                groupInfo[Num].Player_Btn.GetComponent<RectTransform>().sizeDelta = new Vector2(900, ConvertHeight);
            }
            else
            {
                // A 4:3 video of 640×480 has a ratio of 0.75, so the scale is 545 / 480 ≈ 1.135
                // and the width becomes about 726.7.
                float scale = 545 / (float)VideoHeight;
                float ConvertWidth = VideoWidth * scale;
                PauseVideo_Btn[Num].GetComponent<RectTransform>().sizeDelta = new Vector2(ConvertWidth, 545);
                groupInfo[Num].Player_Btn.GetComponent<RectTransform>().sizeDelta = new Vector2(ConvertWidth, 545);
            }
        }
        else
        {
            // The same steps for the single-screen page, with its own objects and background
            // sprites.
            ImageInfo Video_Image_Info = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponentInParent<ImageInfo>();

            mainMovie._mediaPlayer = _avproClass[Num].avproGroup[Video_Image_Info.m]._media[Video_Image_Info.i];
            PlayPage.GetComponent<Image>().sprite = PlayerPageBGImage_One[Video_Image_Info.s];
            string MovieName = D_Info.J_Info[Video_Image_Info.m].M_Class[Video_Image_Info.i].title + "紀錄片";
            MovieTitle_One.text = MovieName.Replace("_", string.Empty);
            movieBar_Ctrl_One.PlayingPlayer = mainMovie._mediaPlayer;
            PlayPage.SetActive(true);
            Play_Btn.SetActive(true);

            int VideoWidth = mainMovie._mediaPlayer.Info.GetVideoWidth();
            int VideoHeight = mainMovie._mediaPlayer.Info.GetVideoHeight();
            if (VideoWidth == 0 || VideoHeight == 0)
                return;
            // 0.621 is about 710 / 1142 = 0.6217.
            float VideoRatio = (float)VideoHeight / VideoWidth;
            // The single-screen box is 1142 wide and 710 high. A 1920×1080 video is fitted to its
            // width: 1142×642.375.
            if (VideoRatio < 0.621)
            {
                float scale = 1142 / (float)VideoWidth;
                float ConvertHeight = scale * VideoHeight;
                Pause_Btn_Video.GetComponent<RectTransform>().sizeDelta = new Vector2(1142, ConvertHeight);
                Play_Btn.GetComponent<RectTransform>().sizeDelta = new Vector2(1142, ConvertHeight);
            }
            else
            {
                // A 640×480 video gives a scale of 710 / 480 ≈ 1.479 and a width of about 946.7.
                float scale = 710 / (float)VideoHeight;
                float ConvertWidth = VideoWidth * scale;
                Pause_Btn_Video.GetComponent<RectTransform>().sizeDelta = new Vector2(ConvertWidth, 710);
                Play_Btn.GetComponent<RectTransform>().sizeDelta = new Vector2(ConvertWidth, 710);
            }

        }
    }

    //選擇電影==============================================================================
    public void Next_Btn(int Num)
    {
        if (IsOnMod == false)
        {
            // Group lists start at 290 and move in steps of 290 between 0 and (UDValue − 1) × 290.
            // With 4 videos, Next stops at 870.
            if (MovieGroup[Num].anchoredPosition.y < (UDValue[Num] - 1) * 290)
                MovieGroup[Num].anchoredPosition += new Vector2(0, 290);
        }
        else
        {
            // The centred thumbnail is 1 − x / 910. So x runs from 910 for the first video down to
            // −(maxValue − 2) × 910 for the last; with 5 videos, Next stops at −2730.
            if (MovieGroup_Pos.anchoredPosition.x > (maxValue - 2) * (-910))
            {
                MovieGroup_Pos.anchoredPosition -= new Vector2(910, 0);
            }
        }
    }
    public void Back_Btn(int Num)
    {
        if (IsOnMod == false)
        {
            // Stops at 0, the top of the list.
            if (MovieGroup[Num].anchoredPosition.y > 1)
                MovieGroup[Num].anchoredPosition -= new Vector2(0, 290);
        }
        else
        {
            // From 0, one more step reaches 910, which centres the first thumbnail.
            if (MovieGroup_Pos.anchoredPosition.x < 900)
            {
                MovieGroup_Pos.anchoredPosition += new Vector2(910, 0);
            }
        }
    }
    //模式切換==============================================================================
    public void ChangeMod()
    {
        // Blocked during a rebuild, because the group players are made in LoadInfo.
        if (JsonLoading == false)
        {
            IsOnMod = false;
            OneMod_Obj.SetActive(false);
            ThreeMod_Obj.SetActive(true);
            MovieGroup_Pos.anchoredPosition = new Vector2(0, 0);
            // Each group's page is closed and its player rewound and stopped, so nothing keeps
            // playing behind the hidden layout.
            for (int i = 0; i < 3; i++)
            {
                groupInfo[i].PlayPage.SetActive(false);
                groupInfo[i].mainPlayer._mediaPlayer.Control.Seek(0);
                groupInfo[i].mainPlayer._mediaPlayer.Control.Stop();
            }
        }
    }
    public void ChangeMod_One()
    {
        if (JsonLoading == false)
        {
            IsOnMod = true;
            OneMod_Obj.SetActive(true);
            ThreeMod_Obj.SetActive(false);
            // Closes the single-screen page and stops and rewinds its player.
            PlayPage.SetActive(false);
            mainMovie._mediaPlayer.Control.Stop();
            mainMovie._mediaPlayer.Control.Seek(0);
        }
    }
    //影片播放Btn==========================================================================
    public void PlayerMovie(int Num)
    {
        if (IsOnMod == false)
        {
            groupInfo[Num].mainPlayer._mediaPlayer.Control.Play();
            // Hides the play overlay; PauseMovie shows it again.
            groupInfo[Num].Player_Btn.SetActive(false);
        }
        else
        {
            // While playing, single-screen mode shows the pause overlay and hides the play
            // overlay.
            Pause_Btn_Video.SetActive(true);
            mainMovie._mediaPlayer.Control.Play();
            Play_Btn.SetActive(false);
        }
    }
    public void PlayerMovie_CtrlPauseBtn(int num)
    {
        // PauseVideo_BtnEvent hides it again.
        PauseVideo_Btn[num].SetActive(true);
    }
    public void PauseMovie(int Num)
    {
        if (IsOnMod == false)
        {
            // Pausing brings the play overlay back.
            groupInfo[Num].mainPlayer._mediaPlayer.Control.Pause();
            groupInfo[Num].Player_Btn.SetActive(true);
        }
        else
        {
            Pause_Btn_Video.SetActive(false);
            mainMovie._mediaPlayer.Control.Pause();
            Play_Btn.SetActive(true);
        }
    }
    public void PauseVideo_BtnEvent(int num)
    {
        PauseVideo_Btn[num].SetActive(false);
    }
    //退出事件==============================================================================
    public void Exit_Btn(int Num)
    {
        if (IsOnMod == false)
        {
            // Both layouts stop and rewind the player before closing the page.
            groupInfo[Num].mainPlayer._mediaPlayer.Control.Stop();
            groupInfo[Num].mainPlayer._mediaPlayer.Control.Seek(0);
            groupInfo[Num].PlayPage.SetActive(false);
        }
        else
        {
            mainMovie._mediaPlayer.Control.Stop();
            mainMovie._mediaPlayer.Control.Seek(0);
            PlayPage.SetActive(false);
        }
    }
    ////==============================================================================
    public void DestroyAll()
    {
        //--------------物件反灌
        Loading_Obj.SetActive(true);

        // The groups' thumbnails are children of the category lists and are destroyed with them.
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < mainButtonGroup[i]._button.Count; j++)
            {
                Destroy(mainButtonGroup[i]._button[j].gameObject);
            }
        }
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < moviePos[i].Group_pos.Count; j++)
            {
                Destroy(moviePos[i].Group_pos[j].gameObject);
            }
        }
        // Removes every object tagged "AVPro Media", whichever layout made it.
        GameObject[] _media = GameObject.FindGameObjectsWithTag("AVPro Media");
        foreach (var item in _media)
        {
            Destroy(item.gameObject);
        }

        // Single-screen lists take their thumbnails with them.
        for (int i = 0; i < MoviePos_One.Count; i++)
        {
            Destroy(MoviePos_One[i].gameObject);
        }
        for (int i = 0; i < MainButton_One.Count; i++)
        {
            Destroy(MainButton_One[i].gameObject);
        }
        // The lists are emptied after the objects are queued for destruction, so LoadInfo can add
        // from index 0 and index by category and group.
        MoviePos_One.Clear();
        MainButton_One.Clear();
        mainButtonGroup[0]._button.Clear();
        mainButtonGroup[1]._button.Clear();
        mainButtonGroup[2]._button.Clear();
        moviePos[0].Group_pos.Clear();
        moviePos[1].Group_pos.Clear();
        moviePos[2].Group_pos.Clear();
        _avproClass[0].avproGroup.Clear();
        _avproClass[1].avproGroup.Clear();
        _avproClass[2].avproGroup.Clear();
        // LoadInfo adds one Video_Class per group and indexes it by group, so it must start empty.
        video_Class.Clear();
    }


}
/// <summary>
/// Attached to thumbnails. LoadInfo sets m to the category, i to the video index and s to the
/// background index, and ClickMovie reads them back.
/// </summary>
public class ImageInfo : MonoBehaviour
{
    public int m;
    public int i;
    public int s;
}

/// <summary>
/// Category and video data copied from MqttHelper by initialization; J_Info has one entry per
/// category.
/// </summary>
[System.Serializable]
public class DataInfo
{
    public JsonInfo[] J_Info;
    public string Title;
}
[System.Serializable]
public class JsonInfo
{
    public string Main;
    /// <summary>
    /// Created empty so that initialization can add to it directly.
    /// </summary>
    public List<Movie_Class> M_Class = new List<Movie_Class>();
}
[System.Serializable]
public class Movie_Class
{
    public string title;
    /// <summary>
    /// Thumbnail address downloaded in LoadInfo; urlPath is the address a MediaPlayer opens.
    /// </summary>
    public string ImagePath;
    public string urlPath;
}
/// <summary>
/// The objects of one of the three groups: its display, play page, title text and play overlay.
/// </summary>
[System.Serializable]
public class GroupInfo
{
    public DisplayUGUI mainPlayer;
    public GameObject PlayPage;
    public Text PlayMovieName;
    public GameObject Player_Btn;
}
[System.Serializable]
public class MoviePos
{
    /// <summary>
    /// One list per category, in category order.
    /// </summary>
    public List<RectTransform> Group_pos = new List<RectTransform>();
}
[System.Serializable]
public class AVProClass
{
    /// <summary>
    /// One AvProGroup per category, each holding one player per video.
    /// </summary>
    public List<AvProGroup> avproGroup = new List<AvProGroup>();
}
[System.Serializable]
public class AvProGroup
{
    public List<MediaPlayer> _media = new List<MediaPlayer>();
}
[System.Serializable]
public class MainButtonGroup
{
    /// <summary>
    /// A group's category buttons, in category order.
    /// </summary>
    public List<GameObject> _button = new List<GameObject>();
}
[System.Serializable]
public class Video_Class
{
    /// <summary>
    /// One group's thumbnails across all categories, in build order.
    /// </summary>
    public List<GameObject> _Video = new List<GameObject>();
}
