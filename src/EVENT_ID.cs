/*
 * Event identifiers with explicit, non-contiguous values for deaths and a player win.
 */
using UnityEngine;
 
public enum EVENT_ID {
    MASTER_DEAD = 19,
    HERO_DEAD = 20,
    GROUP_DEAD = 21,
    PLAYER_WIN = 24,
}
