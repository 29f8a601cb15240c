// The host's scene table: the l1map panels that the 內政, 外交, 情報 commands use.
using UnityEngine;
using UnityEngine.UI;

public partial class Host
{
    void NeizhengPanels(l1_logic logic)
    {
    }
}
