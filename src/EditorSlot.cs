/*
 * One editor grid cell that turns mouse input into tile and onion edits on its EditorGrid. Update
 * handles fresh clicks on the hovered cell. OnMouseEnter handles dragging with a button held and
 * passes isDrag, so painting across cells does not open the letter selector. The grid's mode
 * decides which pair of actions runs: the left button creates or adds, and the right button
 * removes or subtracts. Every handler returns early while MainNavigation reports an open dialog,
 * and the tile currently in the cell is held in gridObject.
 */
using UnityEngine;
using DG.Tweening;

public class EditorSlot : MonoBehaviour
{
    public EditorGrid grid;
    public Vector2Int pos;
    public GridObject gridObject;
    public SpriteRenderer srBack;
    /// <summary>
    /// Set by OnMouseEnter and OnMouseExit, so Update only reacts to clicks on the cell under the
    /// pointer.
    /// </summary>
    bool hover;
    // Update is called once per frame
    void Update()
    {

        if (MainNavigation.instance.dialogOpen)
        {
            return;
        }
        
        if (grid.mode == EditorGrid.EDITORMODE.ONIONS)
        {
            if (Input.GetMouseButtonDown(0) && hover)
            {
                print("ONION CREATE");
                OnionCreate();
            }

            if (Input.GetMouseButtonDown(1) && hover)
            {
                print("ONION REMOVE");
                OnionRemove();
            }
        }
        else if (grid.mode == EditorGrid.EDITORMODE.LETTERS)
        {
            if (Input.GetMouseButtonDown(0) && hover)
            {
                print("TILE CREATE");
                TileCreate();
            }
            if (Input.GetMouseButtonDown(1) && hover)
            {
                print("TILE CREATE");
                TileRemove();
            }
        }


    }
    void OnMouseEnter()
    {
        if (MainNavigation.instance.dialogOpen)
        {
            return;
        }

        hover = true;
        // A button already held when the pointer enters means the user is dragging, so the edit is
        // applied as a drag.
        if (Input.GetMouseButton(0) && grid.mode == EditorGrid.EDITORMODE.LETTERS)
        {
            TileCreate(true);
        }

        if (Input.GetMouseButton(1) && grid.mode == EditorGrid.EDITORMODE.LETTERS)
        {
            TileRemove(true);
        }

        if (Input.GetMouseButton(0) && grid.mode == EditorGrid.EDITORMODE.ONIONS)
        {
            OnionCreate(true);
        }

        if (Input.GetMouseButton(1) && grid.mode == EditorGrid.EDITORMODE.ONIONS)
        {
            OnionRemove(true);
        }
    }
    void OnMouseExit()
    {
        if (MainNavigation.instance.dialogOpen)
        {
            return;
        }

        hover = false;
    }

    public void SetEnabled(bool enabled)
    {
        // Turning off the collider stops mouse enter and exit events, so a disabled cell cannot be
        // edited.
        GetComponent<Collider2D>().enabled = enabled;
        if (!enabled)
        {
            srBack.DOFade(0f, 0.3f);
        }
        else
        {
            srBack.DOFade(0.196078431372549f, 0.3f);
        }
    }

    public void Clear()
    {
        if (gridObject != null)
        {
            print("DESTROY");
            // Destroys the tile's GameObject directly and clears the reference, so the next create
            // spawns a fresh tile.
            Destroy(gridObject.gameObject);
            gridObject = null;
        }
    }
    void TileCreate(bool isDrag = false)
    {

        if (gridObject == null)
        {
            gridObject = grid.spawnTile(pos, "");
            gridObject.setEdited(true);
            gridObject.UpdateHpStatusEndTurn(false);
            grid.HideSeal();
            grid.PlayTile();
        }
        else
        {
            // Clicking an occupied cell opens the letter selector for its tile, but a drag passing
            // over it does not.
            if (!isDrag)
            {
                if (gridObject != null)
                {
                    grid.editorUI.ShowSelector(gridObject);
                }
            }
        }
    }
    void OnionCreate(bool isDrag = false)
    {

        if (gridObject == null)
        {
            gridObject = grid.spawnTile(pos, "");
            gridObject.setEdited(true);
            gridObject.UpdateHpStatusEndTurn(false);
            grid.HideSeal();
            grid.PlayTile();
        }
        else
        {
            // A protector is added only while hp is below 10; in either case the tile's hp status
            // is refreshed afterwards.
            if (gridObject.GetHp() < 10) {
                gridObject.AddProtector();
                grid.HideSeal();
                grid.PlayTile();
            }
            gridObject.UpdateHpStatusEndTurn(false);
        }
    }
    void TileRemove(bool isDrag = false)
    {
        
        // Removal is ignored while the selector is open.
        if (grid.editorUI.SelectorShown())
        {
            return;
        }
        if (gridObject != null)
        {
            // Removal works in two stages: a lettered tile first loses its letter, then a blank
            // tile is despawned, so a tile showing "A" needs two right clicks to disappear.
            if (gridObject.letter == "")
            {
                grid.despawnTile(pos);
                gridObject = null;
            }
            else
            {
                gridObject.SetLetter("");
            }
            grid.HideSeal();
            MainAudio.instance.PlayUndo();
        }
    }
    void OnionRemove(bool isDrag = false)
    {
        if (grid.editorUI.SelectorShown())
        {
            return;
        }
        if (gridObject != null)
        {
            // Each right click takes away one hp, and at zero it falls through to tile removal. A
            // tile at hp 2 goes to 1, then 0, and on the third click loses its letter or
            // disappears.
            if (gridObject.GetHp() > 0)
            {
                gridObject.SetHp(gridObject.GetHp() - 1);
                grid.HideSeal();
                grid.PlayTile();
                gridObject.UpdateHpStatusEndTurn(false);
            }
            else
            {
                TileRemove(false);
            }
        }
    }
}
