// The host's scene table: the strategy map (l1map).
using UnityEngine;
using UnityEngine.UI;

public partial class Host
{
    void BuildL1Map(Transform canvas)
    {
        MapView(canvas);
        Scripts("l1map", canvas, typeof(Refs), typeof(l1_logic), typeof(l1_cmd), typeof(l1_ai));
    }
}
