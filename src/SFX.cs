using UnityEngine;

/// <summary>
/// Marks a button that plays a sound when tapped; Type names the sounds.
/// </summary>
public class SFX : MonoBehaviour
{
    public enum Type
    {
        POPUP_IN,
        POPUP_OUT
    }
}
