using UnityEngine;

/// <summary>
/// Marks a player's place; GroupCtrl.AvPro_Pos holds them.
/// </summary>
public class PlayerAvPro : MonoBehaviour
{
}
