using UnityEngine;

/// <summary>
/// On a single-screen thumbnail: the category group it sits in.
/// </summary>
public class ScrollBar_Ctrl_One : MonoBehaviour
{
    public Transform MovieGroup;
}
