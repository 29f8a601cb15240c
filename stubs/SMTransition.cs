// Stand-in for the SMTransition scene-transition effect: a small working replacement. Its effect
// covers the screen over game time; at the cover point it calls OnProcess(2) and loads screenId
// (when not empty), then uncovers, calls OnProcess(3) and removes itself.
using System.Collections;
using UnityEngine;

public class SMTransition : MonoBehaviour
{
    public delegate void OnProcessDelegate(int state);
    public const int CoverState = 2, EndState = 3;

    public string screenId = string.Empty;
    public bool loadAsync;
    public float duration = 0.5f;
    public OnProcessDelegate OnProcess;

    IEnumerator Start()
    {
        DontDestroyOnLoad(gameObject);
        yield return new WaitForSeconds(duration);
        OnProcess?.Invoke(CoverState);
        if (!string.IsNullOrEmpty(screenId)) Player.LoadScene(screenId);
        yield return new WaitForSeconds(duration);
        OnProcess?.Invoke(EndState);
        Destroy(gameObject);
    }
}
