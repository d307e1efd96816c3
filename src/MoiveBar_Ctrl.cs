using RenderHeads.Media.AVProVideo;
using UnityEngine;

/// <summary>
/// The movie bar of a play page; PlayingPlayer is the player that the page shows.
/// </summary>
public class MoiveBar_Ctrl : MonoBehaviour
{
    public MediaPlayer PlayingPlayer;
}
