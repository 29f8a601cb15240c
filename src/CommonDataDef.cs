/*
 * Shared enumerations for NPC kinds, music tracks, sound effects, seasons and four facing
 * directions. SEASON reuses the season names of BGM and EFFECT, but EFFECT puts them at 8 to 11.
 */
using UnityEngine;
 
public enum NPC {
    /// <summary>
    /// NPC values are explicit and start at 501, not zero.
    /// </summary>
    KING = 501,
    MAN = 502,
    WOMEN = 503,
    OLD_MAN = 504,
    CHILD = 505,
    OLD_WOMEN = 506,
}
 
public enum BGM {
    SPRING,
    SUMMER,
    AUTURM,
    WINTER,
    BATTLE_1,
    BATTLE_2,
    BATTLE_3,
    BATTLE_4,
    TITLE,
    BATTLE_LOSE,
    BATTLE_WIN,
    SAN11_1,
    SAN11_2,
}
 
public enum EFFECT {
    CANCEL,
    BTN,
    PLAYER_TURN,
    SELECT_CELL,
    NEXT,
    SUCESS,
    ATTENTION,
    FAILD,
    SPRING,
    SUMMER,
    AUTURM,
    WINTER,
}
 
public enum SEASON {
    SPRING,
    SUMMER,
    AUTURM,
    WINTER,
}
 
public enum DIR {
    DOWN,
    UP,
    LEFT,
    RIGHT
}
