/*
 * Enumerations for the battle engine: AI attack kinds, game phases, army commands, terrain,
 * skills, hero states, and atomic commands whose block comments list each command's payload
 * fields.
 */
using UnityEngine;
 
public enum AI_ATTACK_TYPE {
    FOOT = 1,
    ARCHER = 2,
}
 
public enum GamePhase {
    INIT = 0,
    PLACE = 1,
    TURN = 2,
    GAMEOVER = 3
}
 
public enum HC_TYPE {
    HP,
    SHIQI
}
 
/// <summary>
/// Only MOVE is numbered, so the rest count up in declaration order, e.g. ATTACK is 2 and HP_CHANGE
/// is 6. Inserting a member shifts every later value, and each block comment names the fields for
/// the member just below it.
/// </summary>
public enum AtomCmd {
    MOVE = 1,
    ATTACK,
    RUSH,
    FORMAT,
    ARCH,
    // state
    /*
    targetId, curHp, chaos
    */
    HP_CHANGE,
    /*
    armyId, terrianDir
    */
    DIR,
    /*
    attackId, damagedId, dmg
    */
    REFLECT,
    /*
    addHpArmyId, addHp, destroyId
    */
    TENGJIA,
    /*
    burningArmyId, dmg
    */
    FIRED,
    /*
    armyId
    */
    ACTED,
    /*
    armyId
    */
    CHAOS,
    /*
    occupierArmyId, stateId, progress
    */
    OCCUPT,
    /*
    armyId
    */
    ENCOURAGE,
    /*
    armyId
    */
    THUMDER,
    /*
    armyId
    */
    REDFOG,
    /*
    weatherType, remainRound
    */
    WEATHER,
    /*
    attackId, damagedId
    */
    ROCK,
    /*
    attackId, targetId
    */
    SAND,
    /*
    attackId
    */
    WATER,
    /*
    attackId
    */
    DRAGON,
    /*
    destId
    */
    HEALTH,
    /*
    attackId, ghostId
    */
    GHOST,
    /*
    illusionTargetId
    */
    ILLUSION,
    /// <summary>
    /// HEROCONSUME is the one state command listed without a payload comment.
    /// </summary>
    HEROCONSUME,
    /*
    armyId
    */
    TENGJIAFIRE,
    /*
    destId
    */
    SKILL_RS,
    /*
    destId
    */
    SB,
    /*
    destId
    */
    QILI
}
enum PKHERO_ACTION {
    ATTACK1,
    ATTACK2,
    ATTACK3,
    DEAD,
    IDLE,
    RUN,
    TALK,
    UD1,
    UD2,
    UD3,
    UU,
    WALK
}
 
/// <summary>
/// Names overlap with PKHERO_ACTION but the order differs, e.g. ATTACK1 is 0 there and 11 here.
/// </summary>
public enum PK_EFFECT {
    UNKNOW1,
    ATTACK2,
    ATTACK3,
    TALK,
    UD1,
    SHIQI_UP,
    UU,
    UU1,
    DEAD,
    UD2,
    UD3,
    ATTACK1,
    RUN
}
 
/// <summary>
/// Value 5 is skipped, so DAIMING is 6.
/// </summary>
public enum HEROSTATE {
    JUNZHU = 0,
    JUNSHI = 1,
    YIBAN = 2,
    XIUXING = 3,
    ZAIYE = 4,
    DAIMING = 6,
    DEAD = 7,
    YINSHI = 8,
}
 
public enum L1_INTERRUPT {
    NONE,
    SAVELOAD,
    BATTLE_PLAYER,
    BATTLE_AI
}
 
/// <summary>
/// NONE is 65535, the largest 16-bit unsigned value, far outside the 0 to 30 command range.
/// </summary>
public enum L2ARMYCMD {
    YIDONG = 0,
    ZHENXING = 1,
    FANGXIANG = 2,
    TONGCHANG = 3,
    YIJI = 4,
    GONGSHI = 5,
    YIQI = 6,
    TUJI = 7,
    HUOJI = 8,
    FUBING = 9,
    HUNLUAN = 10,
    NEIHONG = 11,
    SHOUSHI = 12,
    MIEHUO = 13,
    QIYU = 14,
    TIANBIAN = 15,
    GUWU = 16,
    JILI = 17,
    LUOSHI = 18,
    LUOSHA = 19,
    SHUIJI = 20,
    ZHANBU = 21,
    YAOSHU = 22,
    HUANSHU = 23,
    ZHILIAO = 24,
    XIANSHU = 25,
    SUGONG = 26,
    HUOJIAN = 27,
    LUANSHE = 28,
    FENFA = 29,
    BUZHEN = 30,
    NONE = 65535
}
 
public enum L2Terrian {
    NONE,
    PING,
    DAOLU,
    SEN,
    SHAN,
    SHUI,
    ZHAO,
    CHENG,
    GUAN
}
 
/// <summary>
/// SKILL starts at 1 and differs from L2ARMYCMD, e.g. HUOJI is 1 here but 8 there, so a value does
/// not carry over by a plain cast.
/// </summary>
public enum SKILL {
    HUOJI = 1,
    FUBING,
    HUNLUAN,
    NEIHONG,
    SHOUSHI,
    MIEHUO,
    QIYU,
    TIANBIAN,
    GUWU,
    JILI,
    LUOSHI,
    LUOSHA,
    SHUIJI,
    ZHANBU,
    YAOSHU,
    HUANSHU,
    ZHILIAO,
    XIANSHU,
    SUGONG,
    HUOJIAN,
    LUANSHE,
    QISHE,
    FENFA,
    BUZHEN,
    QIANGXING,
    FANJI,
    SHUISHEN,
    TENGJIA,
    CHENZHUO,
    WUSHUANG,
    HUISHE,
    YUANJIAN,
}
