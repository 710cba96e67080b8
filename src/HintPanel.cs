/*
 * Drives a panel that reveals newline-separated hints one at a time. Toggle and Close scale the
 * panel pivot with DOTween, and opening notifies the level UI. UpdateHints rebuilds the text, the
 * panel size and which button shows from the revealed count. closeProtection and justRevealedHint
 * are cleared in the next Update, so they stay set for one frame.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class HintPanel : MonoBehaviour
{
    public SpriteRenderer panelSR;
    public TMPro.TextMeshPro hintText;
    private bool open = false;
    private bool closeProtection = false;
    public Transform hintsPanelPivot;

    private int revealedHints = 0;
    public Transform nextHintButton;
    public Transform nextHintButtonStart;
    public GameObject hintHelpText;

    private bool nextHintButtonVisible = true;
    public LevelUI ui;
    private bool justRevealedHint;

    private void Start()
    {
        // Starts at zero scale, so the panel is hidden until Toggle opens it.
        hintsPanelPivot.localScale = Vector2.zero;
    }

    public void UpdateHints()
    {
        string total = "";

        for (int i = 0; i < revealedHints; i++)
        {
            total = total +  hints[i];
            if(i< revealedHints-1)
            {
                total += "\n";
            }

        }
        hintText.text = total;

        // One row per revealed hint plus two, less one once no button remains; e.g. 2 of 4
        // revealed gives size 4, a height of 1.8 and the button at y -1.6.
        int size = revealedHints + 2;
        // With an empty list both counts are zero, so this branch hides every button.
        if(revealedHints == hints.Count)
        {
            size = size - 1;
        }
        panelSR.size = new Vector2(3, (size) * 0.45f);
        panelSR.transform.localPosition = new Vector2(0, (size) * -0.225f + 0.5f);

        if (revealedHints == hints.Count)
        {
            nextHintButton.gameObject.SetActive(false);
            nextHintButtonStart.gameObject.SetActive(false);
            hintHelpText.SetActive(false);
            nextHintButtonVisible = false;
        }
        else if(revealedHints == 0)
        {
            nextHintButtonStart.gameObject.SetActive(true);
            nextHintButton.gameObject.SetActive(false);
            hintHelpText.SetActive(true);
            nextHintButtonVisible = true;
        }
        else
        {
            hintHelpText.SetActive(false);
            nextHintButton.gameObject.SetActive(true);
            nextHintButtonStart.gameObject.SetActive(false);
            nextHintButtonVisible = true;
            nextHintButton.localPosition = new Vector2(0.2f, (size) * -0.45f + 0.2f);
        }

        justRevealedHint = true;
    }

    public void Toggle()
    {
        open = !open;

        if(open)
        {
            hintsPanelPivot.DOScale(1, 0.2f);
            UpdateHints();
            ui.OnOpenHintPanel();
        }
        else
        {
            hintsPanelPivot.DOScale(0, 0.2f);
        }

        if (open)
        {
            closeProtection = true;
        }
    }

    public void Close()
    {
        // Unlike Toggle, closing here does not call into the level UI.
        if (open == true)
        {
            hintsPanelPivot.DOScale(0, 0.2f);
            UpdateHints();
            open = false;
        }
    }

    void Update()
    {
        if(justRevealedHint) justRevealedHint = false;
        closeProtection = false;
        
    }
    public bool IsOpen()
    {
        return open;
    }

    public void ShowNextHint()
    {
        // Stops at the end of the list, so revealedHints never exceeds hints.Count.
        if (revealedHints == hints.Count) return;
        revealedHints++;
        UpdateHints();
    }

    public void Reset()
    {
        revealedHints = 0;
        UpdateHints();
    }

    private List<string> hints = new List<string>();
    /// <summary>
    /// Each line is one hint. Revealed count isn't reset here; it is only cut down to the new
    /// list, so UpdateHints never indexes past its end.
    /// </summary>
    public void SetHint(string hint)
    {
        var s = hint.Split('\n');
        hints.Clear();

        for (int i = 0; i < s.Length; i++)
        {
            hints.Add(s[i]);
        }

        revealedHints = Mathf.Min(revealedHints, hints.Count);
    }
}
