/*
 * Shows one save slot's summary and lets the player pick or delete it with the mouse or a gamepad.
 * UpdateInfo redraws the slot from its stored game data through SavefileAnimations, and
 * SavefileMenu.UpdateSavefiles runs it on every slot after a change. Deleting takes two steps: the
 * first request opens the confirm pack, and the second clears the data and saves all games to
 * JSON. For the gamepad, the class implements GamepadHotspot and listens to GamepadCursorManager's
 * special callback.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;


public class Savefile : MonoBehaviour, GamepadHotspot
{
    public SavefileMenu savefileMenu;
    public int savefileIndex;

    public TextMeshPro tmpLevels;

    public GameObject confirmPack;
    public UIClickable deleteButton;

    public SpriteRenderer savefileRect;

    public SavefileAnimations anims;

    public Transform transformCursorForGamepad;
    public GameObject gamepadButtonAux1;
    public GameObject gamepadButtonAux2;

    bool isGamepadSelected = false;
    bool isInConfirmMode = false;

    private void Awake()
    {
        deleteButton.HideInstant();
    }

    private void Start()
    {
        GamepadCursorManager.instance.onSpecialCallback += OnGamepadSpecial;
        gamepadButtonAux1.SetActive(false);
        gamepadButtonAux2.SetActive(false);
    }

    private void OnDestroy()
    {
        GamepadCursorManager.instance.onSpecialCallback -= OnGamepadSpecial;
    }

    public void UpdateInfo()
    {
        var savegame = PersistenceSystem.instance.GetGameDataForSavefile(savefileIndex);
        anims.UpdateVisuals(savegame.isLevelCompleted(8, 0), savegame.isGame100Percented());


        if (savegame.startedGame)
        {
            var total = savegame.getTotalCompletedLevelCount();
            tmpLevels.text = total.ToString();

            // The delete button appears only for a slot whose game was started; an empty slot
            // shows the localized EMPTY text instead.
            deleteButton.Show(true, false);
        } else
        {
            tmpLevels.text = Localization.instance.get("EMPTY");
            deleteButton.Hide();
        }

        if (PersistenceSystem.instance.settingsData.currentSaveFile == savefileIndex)
        {
            anims.SetSelected(true, 0.3f);
        } else
        {
            anims.SetSelected(false, 0.3f);
        }


        // Every refresh closes an open confirmation, so UpdateSavefiles cancels pending deletes on
        // all slots.
        confirmPack.SetActive(false);
        isInConfirmMode = false;
    }

    private void OnMouseDown()
    {
        // After choosing this slot, every slot is redrawn and selects itself only if it matches
        // currentSaveFile; this slot is then raised directly.
        PersistenceSystem.instance.chooseSaveFile(savefileIndex);
        savefileMenu.UpdateSavefiles();
        anims.SetSelected(true, 0.3f);
    }

    public void OnClickDelete()
    {
        var savegame = PersistenceSystem.instance.GetGameDataForSavefile(savefileIndex);
        if (savegame.startedGame)
        {
            // The refresh must come first: UpdateInfo hides confirmPack and clears
            // isInConfirmMode, so running it after the next lines would undo them.
            savefileMenu.UpdateSavefiles();

            deleteButton.Hide();
            confirmPack.SetActive(true);

            isInConfirmMode = true;
        }
    }

    public void OnClickConfirm()
    {
        if (isInConfirmMode)
        {
            // This runs only after OnClickDelete has armed the confirmation; the closing refresh
            // redraws the slot from the cleared data.
            PersistenceSystem.instance.GetGameDataForSavefile(savefileIndex).Clear();
            PersistenceSystem.instance.saveAllGamesDataIntoJson();
            savefileMenu.UpdateSavefiles();
            isInConfirmMode = false;
        }
    }

    public void Select()
    {
        isGamepadSelected = true;

        gamepadButtonAux1.SetActive(true);
        gamepadButtonAux2.SetActive(true);

        isInConfirmMode = false;
    }

    public void Click()
    {
        OnMouseDown();
    }

    public void Unselect()
    {
        isGamepadSelected = false;

        gamepadButtonAux1.SetActive(false);
        gamepadButtonAux2.SetActive(false);

        isInConfirmMode = false;

        // Redrawing all slots closes this slot's confirmation when the gamepad cursor leaves it.
        savefileMenu.UpdateSavefiles();
    }

    public bool IsSelectable()
    {
        return true;
    }

    public Vector2 GetPosition()
    {
        return transformCursorForGamepad.position;
    }

    void OnGamepadSpecial()
    {
        // Every slot receives the callback, but only the gamepad-selected one acts: the first
        // press opens the confirmation and the next press confirms it.
        if (isGamepadSelected)
        {
            if (isInConfirmMode)
            {
                OnClickConfirm();
            } else
            {
                OnClickDelete();
            }
        }
    }
}
