using UnityEngine;

/// <summary>
/// Marks a button that animates when tapped.
/// </summary>
public class ButtonClickEffect : MonoBehaviour
{
}
