using UnityEngine;

/// <summary>
/// On a three-station thumbnail: its station, the station's list and the category group it sits in.
/// </summary>
public class ScrollBar_Ctrl : MonoBehaviour
{
    public int groupNum;
    public RectTransform OutSide_Trans;
    public RectTransform SetTrans;
}
