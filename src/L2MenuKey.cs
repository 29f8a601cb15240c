/*
 * Holds string constants used as parameter keys for army menu data, one per action list such as
 * attack, fire or move range. Only the string values matter when keys are compared, so a value
 * must stay exactly as written even where its spelling differs from the field name, as with
 * "toggther".
 */
using UnityEngine;

public class L2MenuKey
{
    public const string PARAM_ARMY_MENU_ARRAY = "armymenu";
    public const string PARAM_MOVERANGE = "moverange";
    public const string PARAM_ATTACKLIST = "attack";
    public const string PARAM_RUSHLIST = "rush";
    public const string PARAM_ARCHLIST = "arch";
    public const string PARAM_FIREARCHLIST = "firearch";
    public const string PARAM_TOGGTERLIST = "toggther";
    public const string PARAM_FIRELIST = "fire";
    public const string PARAM_UNFIRELISY = "unfire";
    public const string PARAM_HIDELIST = "hide";
    public const string PARAM_CHAOSLIST = "chaos";
    public const string PARAM_INNERLIST = "inner";
    public const string PARAM_ROCKLIST = "rock";
    public const string PARAM_SANDLIST = "sand";
    public const string PARAM_WATERLIST = "water";
    public const string PARAM_GHOSTLIST = "ghost";
    public const string PARAM_ILLUSIONLIST = "illusion";
    public const string PARAM_RANGEARCHLIST = "rangearch";
    public const string PARAM_STRUGGLELIST = "struggle";
    /// <summary>
    /// Unlike most of the other keys, this value has no "list" suffix on either the field name or
    /// the string.
    /// </summary>
    public const string PARAM_UNCHAOS = "unchaos";
}
