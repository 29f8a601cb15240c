/*
 * Declares an army menu type that adds nothing to ui_base.
 */
using UnityEngine;
using UnityEngine.UI;

public class l2_ui_armymenu : ui_base {
}
