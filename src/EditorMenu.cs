/*
 * Opens and closes the level editor screen. Visit wires the editor UI, the play UI and the grid
 * together, sets up the grid and switches music. On the first visit it shows a warning popup with
 * the grid disabled; OnPopupClose records that the warning was seen and re-enables the grid half a
 * second later.
 */
using UnityEngine;
using DG.Tweening;

public class EditorMenu : MonoBehaviour
{
	
	public EditorLevelUI editorUI;
    public LevelUI levelUI;
    public EditorGrid editorGrid;

    public GameObject popup;

    public void Visit()
    {
        
		this.gameObject.SetActive(true);

        editorUI.setCurrentLevel(editorGrid);
        levelUI.setCurrentLevel(editorGrid, false);
        levelUI.HideInstant();
        editorGrid.EditorSetup(editorUI);

        MainAudio.instance.SwapMusicTrack(14);

        // On the first visit the slots are disabled and navigation is marked as in a dialog until
        // OnPopupClose.
        if (!PersistenceSystem.instance.GetGameData().hasSeenEditorWarning())
        {
            popup.SetActive(true);
            MainNavigation.instance.dialogOpen = true;

            editorGrid.Disable();
        }

    }

    public void OnPopupClose()
    {
        popup.SetActive(false);
        MainNavigation.instance.dialogOpen = false;

        PersistenceSystem.instance.SetSeenEditorWarning();
        
        // The slots come back only after 0.5 s.
        DOVirtual.DelayedCall(0.5f, () =>
        {
            editorGrid.Enable();
        });
    }

    public void Leave()
	{
        editorGrid.CloseSelector();
        // The selector closes at once; the screen is deactivated 0.5 s later.
        DOVirtual.DelayedCall(0.5f, () =>
        {
            Despawn();
        });
    }

    public void Despawn()
    {
        this.gameObject.SetActive(false);
    }
}
