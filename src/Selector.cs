/*
 * Base pop-up picker that places itself at a grid tile, shows a set of letter options, and passes
 * the picked letter with the tile to onSelectCallback. Show and Hide scale it in and out over 0.1
 * seconds, and the shown flag guards against repeated calls. Subclasses override the layout and
 * input.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class Selector : MonoBehaviour
{
    public delegate void OnSelectCallback(GridObject tile, string letter);

    public Transform top;
    
    protected GridObject tile;
    public OnSelectCallback onSelectCallback;

    public List<SelectorOption> options; 

    protected bool shown = false;

    public virtual void Setup(string optionList) {
        SetOptions(optionList);
    }

    protected virtual void SetOptions(string optionLetters)
    {
        // Fills the options in order, one letter each; extra options or extra letters are left
        // alone.
        for (int i = 0; i < options.Count && i < optionLetters.Length; i++)
        {
            options[i].SetLetter(optionLetters[i].ToString());
        }
    }

    public virtual void SetTile(GridObject tile)
    {
        this.tile = tile;

        transform.position = new Vector3(tile.transform.position.x, tile.transform.position.y, -1);

        // This is the world position of the screen's top-right corner. If the picker's top part
        // would rise above it, the picker moves down to top.localPosition.y below that edge.
        Vector2 topRight = Camera.main.ScreenToWorldPoint(new Vector2(Screen.width, Screen.height));

        if (top.transform.position.y > topRight.y) {
            print("mec");
            transform.position = new Vector3(transform.position.x, topRight.y - top.transform.localPosition.y, -1);
        }
    }

    public virtual void Show()
    {
        if (!shown)
        {
            // Stops an unfinished hide, whose end would otherwise deactivate the shown picker.
            transform.DOKill();
            gameObject.SetActive(true);

            transform.localScale = new Vector3(0, 0, 1);
            transform.DOScaleX(1, 0.1f);
            transform.DOScaleY(1, 0.1f);
            shown = true;
        }
    }

    public virtual void Hide()
    {
        if (shown)
        {
            transform.DOScaleX(0, 0.1f);
            // Deactivation waits for the shrink to end, but shown turns false at once, so a Show
            // in the meantime can start again.
            transform.DOScaleY(0, 0.1f).OnComplete(() =>
            {
                gameObject.SetActive(false);
            });
            shown = false;
        }
    }

    public virtual void HideInstant() {
        gameObject.SetActive(false);
        shown = false;
    }

    public void Select(string letter)
    {
        print("SELECT FROM " + gameObject.name);
        onSelectCallback?.Invoke(tile, letter);
    }

    public virtual void setMode(bool hasQuestion)
    {
    }

    public virtual void FitToScreen() {
        // nothing!
    }
}
