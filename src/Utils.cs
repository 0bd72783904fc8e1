/*
 * Tells landscape from portrait by the screen's size; a square screen counts as portrait.
 */
using UnityEngine;

public static class Utils
{
    public static bool IsLandscape()
    {
        return Screen.width > Screen.height;
    }
}
