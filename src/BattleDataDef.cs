/*
 * Battle enumerations: attack or defend side, the two text colors that ui_santext maps, and battle
 * effect kinds.
 */
using UnityEngine;
using UnityEngine.UI;
 
public enum BATTLETYPE {
	ATTACK,
	DEFEND
}
public enum SAN_COLOR {
	GOLD_GREEN,
	CMD_YELLOW
}

public enum BATTLE_EFFECT
{
    ATTACK_NORMAL,
    ATTACK_GONGJIAN,
    MOVE,
    ATTACK_TUJI,
	RECOVER,	//回复
    BAD_DOWN,
    CRITICAL,
	FIRE,
	LUOSHI,
    SHIQI_UP,
	SHUIJI,
	TENGJIA_DEFEND,
	YAOSHU,
	LEIJI,
	MIEHUO,
}
