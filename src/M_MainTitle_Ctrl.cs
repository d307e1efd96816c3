/*
 * Stretches a title's background to the width of the title text and moves its two end pieces
 * beside it.
 */
using UnityEngine;

public class M_MainTitle_Ctrl : MonoBehaviour
{
    public static M_MainTitle_Ctrl instance;
    public RectTransform MainTxt_Rext;
    public RectTransform R_Image;
    public RectTransform L_Image;
    public RectTransform M_Image;
    // Start is called before the first frame update
    void Start()
    {
        instance = this;
    }

    public void CtrlTitleBG()
    {
        // For text 600 wide, the middle piece becomes 940 wide and the end pieces sit at ±520.
        M_Image.sizeDelta = new Vector2(MainTxt_Rext.sizeDelta.x + 340, 137.2f);
        R_Image.anchoredPosition = new Vector2(MainTxt_Rext.sizeDelta.x / 2 + 220, 0);
        L_Image.anchoredPosition = new Vector2((-MainTxt_Rext.sizeDelta.x) / 2 - 220, 0);
        Debug.Log("Done");
    }
}
