using UnityEngine;
 
/// <summary>
/// Indexes SoundManager.m_sc_effects, so that array needs an entry for every value.
/// </summary>
public enum STRATEGY_COMMON {
    MATI = 0,
    ATTACK1 = 1,
}
