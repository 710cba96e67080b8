/*
 * Plays a sprite cursor's lock, tap and reverse-unlock frame sequences at one frame per 0.05
 * seconds. The Play methods set the mode, start frame and timer, and Update steps through them. In
 * LOCK and TAP, Update moves forward to the last frame and holds it; in UNLOCK it steps back to
 * frame 0. All modes share one index and one timer.
 */
using System.Collections.Generic;
using UnityEngine;

public class GamepadCursorAnimation : MonoBehaviour
{
    public List<Sprite> tapSprites = new List<Sprite>();
    public List<Sprite> lockSprites = new List<Sprite>();

    int index = 0;

    SpriteRenderer sr;

    void Awake()
    {
        sr = GetComponent<SpriteRenderer>();
        // lockSprites must hold at least one frame, or this indexing throws.
        sr.sprite = lockSprites[index];
    }

    enum ANIM { LOCK, UNLOCK, TAP }
    ANIM anim = ANIM.UNLOCK;
    public void PlayTap()
    {
        sr.sprite = tapSprites[0];
        index = 0;
        anim = ANIM.TAP;
        t = 0.05f;
    }

    public void PlayLock()
    {
        sr.sprite = lockSprites[0];
        index = 0;
        anim = ANIM.LOCK;

        t = 0.05f;
    }

    /// <summary>
    /// Does not reset index, so the unlock reverses from whatever lock frame was reached. After a
    /// tap the index counts tap frames, so it goes back to the unlocked frame 0.
    /// </summary>
    public void PlayUnlock()
    {
        if (anim == ANIM.TAP) { index = 0; sr.sprite = lockSprites[0]; }
        anim = ANIM.UNLOCK;

        t = 0.05f;
    }

    /// <summary>
    /// Adding 0.05 carries any overshoot into the next frame, and Update advances at most one frame
    /// per call even after a long delay.
    /// </summary>
    float t = 0;
    void Update()
    {
        if (anim == ANIM.LOCK)
        {
            t -= Time.deltaTime;
            if(t <= 0 && index < lockSprites.Count - 1)
            {
                index++;
                sr.sprite = lockSprites[index];

                t += 0.05f;
            }
        }
        if (anim == ANIM.TAP)
        {
            t -= Time.deltaTime;
            if (t <= 0 && index < tapSprites.Count - 1)
            {
                index++;
                sr.sprite = tapSprites[index];

                t += 0.05f;
            }
        }
        if (anim == ANIM.UNLOCK)
        {
            t -= Time.deltaTime;
            // Ends on lock frame 0, which doubles as the unlocked image.
            if (t <= 0 && index > 0)
            {
                index--;
                sr.sprite = lockSprites[index];

                t += 0.05f;
            }
        }
    }
}
