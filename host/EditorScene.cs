// The host's scene table: the hero editor scene (newhero).
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class Host
{
    void BuildNewHero(Transform canvas)
    {
        GameObject root = Make("Newhero", canvas);
        ListV2(root.transform, "m_uilist");
        AddScripts(root, typeof(Newhero));
        ui_heroeditor editor = Script<ui_heroeditor>();
        // The editor's dropdowns hold one option per value its generator rolls (ui_heroeditor.cs:394-406).
        Options(editor.m_dropdown_life, 8);
        Options(editor.m_dropdown_kind, 4);
        Options(editor.m_dropdown_yiqi, 16);
        Options(editor.m_dropdown_yexin, 16);
        Options(editor.m_dropdown_cool, 8);
        Options(editor.m_dropdown_yongmeng, 16);
        // The camera view's buttons sit inside the view (hidden by Open, ui_heroeditor.cs:245).
        foreach (Button b in new[] { editor.m_btn_cam_ok, editor.m_btn_cam_back, editor.m_btn_cam_change })
            b.transform.SetParent(editor.m_img_camview.transform, false);
        // Each face image is a button calling OnBtnFace with its 1-based place.
        ui_selectface faces = Script<ui_selectface>();
        for (int i = 0; i < faces.m_image_faces.Length; i++)
        {
            Button face = faces.m_image_faces[i].gameObject.AddComponent<Button>();
            face.targetGraphic = faces.m_image_faces[i];
            Wire(face, faces, "OnBtnFace", i + 1);
        }
    }

    static void Options(Dropdown d, int n) => d.AddOptions(Enumerable.Range(0, n).Select(v => v.ToString()).ToList());

    /// <summary>A table panel (ui_listv2, built and wired by WirePanel), inactive until Show.</summary>
    public ui_listv2 ListV2(Transform parent, string name)
    {
        GameObject go = Make(name, parent);
        go.SetActive(false);
        AddScripts(go, typeof(ui_listv2));
        return go.GetComponent<ui_listv2>();
    }
}
