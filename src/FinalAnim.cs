/*
 * Plays the ending sequence: decors spawn, after 10 s the text types in with a typewriter sound,
 * and after 18 s the exit button appears. finishedAnim gates both Exit and LeaveDecors, so neither
 * acts before the sequence reaches 18 s. At that point the sequence also clears
 * FinalWorldLevelManager.playingEnding.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;
using System.Collections.Generic;

public class FinalAnim : MonoBehaviour
{
    public TextMeshPro tmp;
    public UIClickable exitButton;

    public bool finishedAnim = false;

    public List<Decor> decors = new List<Decor>();

    public FinalWorldLevelManager wlm;

    public void Play()
    {
        exitButton.HideInstant();
        // A new ending is not finished, even after an earlier one was.
        finishedAnim = false;

        foreach (Decor d in decors)
        {
            d.Spawn(null);
        }

        tmp.alpha = 0;
        tmp.maxVisibleCharacters = 0;

        DOVirtual.DelayedCall(10, () =>
        {
            int totalVisibleCharacters = tmp.GetParsedText().Length;
            // Typing lasts 0.02 s per character after a 0.5 s delay; for example, 300 characters
            // type from 10.5 s to 16.5 s, before the exit button appears at 18 s.
            DOVirtual.Int(0, totalVisibleCharacters, totalVisibleCharacters*0.02f, (int value) => {
                tmp.alpha = 1;
                tmp.maxVisibleCharacters = value;
                MainAudio.instance.PlayTypewriter();
            }).SetDelay(0.5f).SetEase(Ease.Linear).OnComplete(()=> {
                MainAudio.instance.StopTypewriter();
            });
            // The 100% achievement is checked when the text starts.
            if (PersistenceSystem.instance.GetGameData().isGame100Percented())
            {
                AchievementManager.instance.UnlockAchievementByName("100%");
            }

        });
        DOVirtual.DelayedCall(18, () =>
        {
            exitButton.Show();

            wlm.playingEnding = false;

            finishedAnim = true;
        });

    }

    public void Leave()
    {
        LeaveDecors();
        MainNavigation.instance.OnClickExit(false, false, false);
    }

    public void Despawn()
    {
        this.gameObject.SetActive(false);
        tmp.alpha = 0;
        tmp.maxVisibleCharacters = 0;
    }

    /// <summary>
    /// Ignored until the sequence has finished, so the exit button cannot be triggered early.
    /// </summary>
    public void Exit()
    {
        if (!finishedAnim)
            return;

        exitButton.Click();
    }

    /// <summary>
    /// The decors leave only if the sequence finished.
    /// </summary>
    public void LeaveDecors()
    {
        if (finishedAnim)
        {
            foreach (Decor d in decors)
            {
                d.Leave(null);
            }
        }
    }
}
