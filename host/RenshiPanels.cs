// The host's scene table: the l1map panels that the 人事 commands use.
using UnityEngine;
using UnityEngine.UI;

public partial class Host
{
    void RenshiPanels(l1_logic logic)
    {
    }
}
