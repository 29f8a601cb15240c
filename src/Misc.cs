/*
 * Static helpers that start scene changes by spawning transition prefabs, plus two static fields
 * shared across scenes.
 */
using UnityEngine;

public class Misc : MonoBehaviour
{
    public static bool ZTrasEffectCompleted = false;
    public static string m_story_idx = string.Empty;
    /// <summary>
    /// Picks the fade or blinds prefab by style, then gives it the target scene and turns on async
    /// loading. FADE is the default style.
    /// </summary>
    public static void LoadScene(string scene_namem,SceneTransStyle style = SceneTransStyle.FADE)
    {
        SMTransition trans = null;
        if (style == SceneTransStyle.FADE)
        {
            trans = PerfabManager.Load("Transitions/SMFadeTransition").GetComponent<SMTransition>();
        }
        else if(style == SceneTransStyle.MASIC)
        {
            trans = PerfabManager.Load("Transitions/SMBlindsTransition").GetComponent<SMTransition>();
        }

        trans.screenId = scene_namem;
        trans.loadAsync = true;
    }

    /// <summary>
    /// Sets the static flag first, then spawns a blinds transition with no target scene and the
    /// caller's callback as OnProcess.
    /// </summary>
    public static void ZTransEffect(SMTransition.OnProcessDelegate delegate1)
    {
        ZTrasEffectCompleted = true;
        SMTransition trans = PerfabManager.Load("Transitions/SMBlindsTransition").GetComponent<SMTransition>();
        trans.screenId = string.Empty;
        trans.OnProcess = delegate1;
    }
}
