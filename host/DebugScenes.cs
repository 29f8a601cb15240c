// The host's scene table: the debug scenes that no scene change reaches, opened by name with
// --scene: l1test (the strategy map with l1_test and l1_testattack) and l2test (the battle with l2_test).
using UnityEngine;
using UnityEngine.UI;

public partial class Host
{
    void BuildL1Test(Transform canvas)
    {
        BuildL1Map(canvas);
    }

    void BuildL2Test(Transform canvas)
    {
        BuildL2Map(canvas);
    }
}
