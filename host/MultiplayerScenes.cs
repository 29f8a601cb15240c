// The host's scene table: the multiplayer scenes (multiplayerSimp, multiplayl2).
using UnityEngine;
using UnityEngine.UI;

public partial class Host
{
    void BuildMultiplayerSimp(Transform canvas)
    {
        Scripts("MultiPlaySimp", canvas, typeof(MultiPlaySimp));
    }

    void BuildMultiplayL2(Transform canvas)
    {
        Scripts("MultiplayerL2", canvas, typeof(MultiplayerL2));
    }
}
