// The host's scene table: the debug scenes that no scene change reaches, opened by name with
// --scene: l1test (the strategy map with l1_test and l1_testattack) and l2test (the battle with l2_test).
using UnityEngine;
using UnityEngine.UI;

public partial class Host
{
    /// <summary>The strategy map with l1_test (woken first: it loads the data the map reads) and
    /// l1_testattack naming the AI attack of l1_cmd.OnBtnTestAttack: city 5 (group 8) on city 6.</summary>
    void BuildL1Test(Transform canvas)
    {
        GameObject test = Make("l1_test", canvas);
        BuildL1Map(canvas);
        AddScripts(test, typeof(l1_test));
        l1_testattack attack = (l1_testattack)Scripts("l1_testattack", canvas, typeof(l1_testattack)).GetComponent(typeof(l1_testattack));
        attack.source_city = 5;
        attack.dest_city = 6;
        // The command bar's debug button that starts it.
        Script<l1_logic>().m_ui_l1_cmd.transform.Find("btn_testattack").gameObject.SetActive(true);
    }

    /// <summary>The battle with l2_test (woken first: it sets up the battle the scene starts).</summary>
    void BuildL2Test(Transform canvas)
    {
        GameObject test = Make("l2_test", canvas);
        BuildL2Map(canvas);
        AddScripts(test, typeof(l2_test));
    }
}
