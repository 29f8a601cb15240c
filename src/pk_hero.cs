/*
 * Plays the horse running sound effect when PlayHourseRunEvent is called.
 */
using UnityEngine;

public class pk_hero : MonoBehaviour {
    public void PlayHourseRunEvent()
    {
        SoundManager.instance.PlayPKEF(PK_EFFECT.RUN);
    }
}
