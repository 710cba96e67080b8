/*
 * Variant of SelectorKey that anchors its keyboard popup just below a given Transform rather than
 * at a tile, and shows the fixed picker without a tile line. PlaceSelector must be called before
 * this component updates, because Update reads source every frame to follow it.
 */
using UnityEngine;
using DG.Tweening;

public class SelectorQuestionKey : SelectorKey
{   
    Transform source;

    public override void Setup(string optionslist) {
        SetOptions(optionslist);
    }

    public override void Show()
    {
        if (!shown) {
            selectorFixed.Setup("LOKTABEX");
            selectorFixed.SetNoTile();
            selectorFixed.Show();
        }

        base.Show();
    }

    public void PlaceSelector(Transform source) {
        print("PLACE SELECTOR");
        this.source = source;
        // Places the popup 1.5 units below and 0.07 units left of the source.
        keyboardPopup.position = source.position + Vector3.down * 1.5f + Vector3.left * 0.07f;
    }

    public override void Update() {
        base.Update();
        keyboardPopup.position = source.position + Vector3.down * 1.5f + Vector3.left * 0.07f;
    }

    public override void Hide() {
        base.Hide();
    }

    private void OnSelectorFixedChoose(GridObject tile, string letter)
    {
        onSelectCallback?.Invoke(this.tile, letter);
    }

    public override void FitToScreen() {
        selectorFixed.FitToScreen();
    }

}
