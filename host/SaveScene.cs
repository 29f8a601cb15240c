// The host's scene table: the save and load scene (loadgame).
using UnityEngine;
using UnityEngine.UI;

public partial class Host
{
    void BuildLoadGame(Transform canvas)
    {
        Scripts("SaveLoad", canvas, typeof(SaveLoad));
    }
}
