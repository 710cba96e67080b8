/*
 * Holds the grid objects at one grid position, as a list in the order they were added, along with
 * monument and fake-slot flags. Setup places the slot with the grid's position mapping, and Add
 * accepts duplicates. Remove reports whether the object was present, and GetFirst returns null
 * when the list is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class GridSlot : MonoBehaviour
{
    public Grid grid;
    public List<GridObject> gridObjects = new List<GridObject>();
    public Vector2Int pos;
    public SpriteRenderer sr;
    public bool monumentSlot;
    public bool monumentFull;
    public bool fakeSlot;

    public void Setup(Grid grid, Vector2Int pos, bool monumentSlot = false, bool fakeSlot = false)
    {
        this.grid = grid;
        this.pos = pos;
        this.monumentSlot = monumentSlot;
        this.fakeSlot = fakeSlot;
        // The grid turns the cell position into a local offset, so the grid must be set up first.
        transform.localPosition = grid.GetLocalPositionFromPos(pos);
    }

    public void Add(GridObject gridObject)
    {
        gridObjects.Add(gridObject);
    }

    public bool Remove(GridObject gridObject)
    {
        if (gridObjects.Contains(gridObject))
        {
            gridObjects.Remove(gridObject);
            return true;
        }

        return false;
    }

    public void RemoveAll()
    {
        gridObjects.Clear();        
        // Emptying the slot also clears monumentFull, which is not changed anywhere else here.
        monumentFull = false;
    }

    public GridObject GetFirst()
    {
        if (gridObjects.Count < 1)
        {
            return null;
        }
        else
        {
            return gridObjects[0];
        }
    }

    private void OnDrawGizmos()
    {
    }
}
