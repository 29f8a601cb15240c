// The host's scene table: the l1map panels that the 軍事, 系統 commands use.
using UnityEngine;
using UnityEngine.UI;

public partial class Host
{
    void JunshiPanels(l1_logic logic)
    {
    }
}
