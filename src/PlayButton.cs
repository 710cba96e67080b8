using UnityEngine;
using DG.Tweening;

public class PlayButton : MonoBehaviour
{
    public MainManager mm;

    //This script is attached to the 'Play' button

    //Send the main manager to a new state on click.
    public void OnMouseDown()
    {
        mm.GoToState(MainManager.State.WORLDMAP);
    }
}
