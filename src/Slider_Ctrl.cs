using UnityEngine;

/// <summary>
/// Per station: MoiveValue holds the index of the last video of each category, NowMainValue that of
/// the category shown.
/// </summary>
public class Slider_Ctrl : MonoBehaviour
{
    public int[] MoiveValue;
    public int NowMainValue;
}
