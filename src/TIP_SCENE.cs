using UnityEngine;
 
/// <summary>
/// Selects the tip list ("l1", "l2", "pk") in ui_gametip.ShowATip.
/// </summary>
public enum TIP_SCENE {
    L1 = 0,
    L2 = 1,
    PK = 2,
}
