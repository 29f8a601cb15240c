// The host's prefab table: each Resources path the code instantiates, with the components its
// loaders expect.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class Host
{
    /// <summary>
    /// Prefab scripts are built against an empty script list, so binding sees only the prefab's own
    /// scripts. The scene's list is copied first and put back in the finally block, even when
    /// Prefab throws.
    /// </summary>
    GameObject BuildPrefab(string path)
    {
        var sceneScripts = m_scripts.ToList();
        m_scripts.Clear();
        // The object's name is the path's last segment: "perfabs/l2/l2_ui_fire" gives
        // "l2_ui_fire". A path with no slash makes LastIndexOf return -1, so the whole path is the
        // name.
        try { return Prefab(path, path.Substring(path.LastIndexOf('/') + 1)); }
        finally { m_scripts.Clear(); m_scripts.AddRange(sceneScripts); }
    }

    /// <summary>
    /// The path is matched exactly, with case and folder. Any path not listed falls through to the
    /// null at the end.
    /// </summary>
    GameObject Prefab(string path, string name)
    {
        GameObject go;
        switch (path)
        {
            case "Transitions/SMFadeTransition":
            case "Transitions/SMBlindsTransition": return Make(name, null, typeof(SMTransition));
            case "perfabs/common/adsmanager": return Make(name, null, typeof(AdsManager));
            case "perfabs/tmp/Chartboost": return Make(name, null);
            case "perfabs/multi/AndroidPushNotification": return Scripts(name, null, typeof(AndroidPushNotification));
            case "perfabs/multi/IOSPushNotification": return Scripts(name, null, typeof(IOSPushNotification));
            case "perfabs/multi/client":
                // The prefab's server address: this machine, at the stand-in server's port
                // (settings SANGUO_SFS_HOST, SANGUO_SFS_PORT); the lobby's answer replaces the host.
                go = Scripts(name, null, typeof(Client));
                // Without the variable set, the client points at localhost.
                go.GetComponent<Client>().Host = System.Environment.GetEnvironmentVariable("SANGUO_SFS_HOST") ?? "localhost";
                // The port defaults to 9933. A set value that is not an integer makes int.Parse
                // throw, and no client is returned.
                go.GetComponent<Client>().TcpPort = int.Parse(System.Environment.GetEnvironmentVariable("SANGUO_SFS_PORT") ?? "9933");
                return go;
            case "perfabs/common/sound": return Scripts(name, null, typeof(SoundManager));
            case "perfabs/common/Button_group_cell":
                go = Make(name, null, typeof(Button));
                // The group cell is a button with a Toggle child object, not one object carrying
                // both.
                Make("Toggle", go.transform, typeof(Toggle));
                return go;
            case "perfabs/common/Button_hero_cell": return Scripts(name, null, typeof(Button), typeof(l1_ui_hero_cell));
            case "perfabs/l1/l1_city":
                go = Make(name, null);
                Make("Image_flag", go.transform, typeof(Image));
                Make("Text_shibing", go.transform, typeof(Text));
                Make("Text_mastername", go.transform, typeof(Text));
                return go;
            // The three indicator and army prefabs also get a Button whose click calls their
            // script's OnClick, through Clickable.
            case "perfabs/l2/l2_ui_army": return Clickable(Scripts(name, null, typeof(Image), typeof(l2_ui_army)), typeof(l2_ui_army));
            case "perfabs/l2/l2_ui_grid_indicator": return Clickable(Scripts(name, null, typeof(Image), typeof(l2_ui_grid_indicater)), typeof(l2_ui_grid_indicater));
            case "perfabs/l2/l2_ui_attack_ind": return Clickable(Scripts(name, null, typeof(Image), typeof(l2_ui_attack_indicater), typeof(ui_anim)), typeof(l2_ui_attack_indicater));
            case "perfabs/l2/l2_ui_attack_nor":
            case "perfabs/l2/l2_ui_attack_tuji":
                // Played once; the battle waits for its end (l2_ui_map.cs:426-427).
                go = Scripts(name, null, typeof(Image), typeof(ui_anim));
                // Frames gives the animation four blank 24x24 frames at 0.1 s each.
                Frames(go.GetComponent<ui_anim>());
                return go;
            case "perfabs/l1/Anim_l1_cityselected":
            case "perfabs/l2/l2_ui_hunluan":
            case "perfabs/l2/l2_ui_fire":
            case "perfabs/l2/l2_ui_flag": return Scripts(name, null, typeof(Image), typeof(ui_anim));
            case "perfabs/l2/l2_ui_attack_huoshi":
            // These two attack effects carry only an Image, with no ui_anim to play.
            case "perfabs/l2/l2_ui_attack_gongshi": return Make(name, null, typeof(Image));
            case "perfabs/multi/cell": return Scripts(name, null, typeof(Image), typeof(Button), typeof(room_cell));
        }
        return null;
    }

    /// <summary>A button on the object whose click calls the script's OnClick, as the prefab wires it.</summary>
    static GameObject Clickable(GameObject go, System.Type script)
    {
        Button b = (Button)Control(go, typeof(Button));
        // The click target is the component of the given script type on the same object, found by
        // GetComponent.
        Wire(b, go.GetComponent(script), "OnClick");
        return go;
    }
}
