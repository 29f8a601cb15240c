using UnityEngine;
 
/// <summary>
/// Stored as an int in storycfg and set straight from the difficulty slider, so the slider steps
/// are 0..2. The value is also added to AI command points (+3, +4, +5, matching the x3/x4/x5 gold
/// rates) and is the exclusive upper bound of the support a city loses in a disaster.
/// </summary>
public enum StoryDifficult {
    EASY = 0,
    NORMAL = 1,
    HARD = 2,
}
