using UnityEngine;
 
/// <summary>
/// Misc.LoadScene loads a transition prefab only for these two styles: FADE the fade, MASIC the
/// blinds. FADE is the default.
/// </summary>
public enum SceneTransStyle {
    FADE = 0,
    MASIC = 1,
}
