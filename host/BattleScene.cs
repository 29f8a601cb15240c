// The host's scene table: the battle (l2map).
using UnityEngine;
using UnityEngine.UI;

public partial class Host
{
    void BuildL2Map(Transform canvas)
    {
        Scripts("l2map", canvas, typeof(Refs), typeof(l2_battle_logic), typeof(l2_ai));
    }
}
