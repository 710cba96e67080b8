/*
 * Builds a draggable monument piece from a text layout, moves it with the mouse or a gamepad
 * cursor, and asks a MonumentsGrid to accept it on a cell. Setup must run first because it stores
 * the grid, spawns the tiles and records the resting position. Each frame, Update eases the piece
 * toward the target in lpos, and grab, drop, MoveTo, Return and the build calls work by changing
 * that target and the grabbed, placed and locked flags. UpdateSorting passes those flags and the
 * dropped cell to every tile.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class MonumentPiece : MonoBehaviour, GamepadHotspot
{
    public GameObject tilePrefab;
    public List<MonumentTile> tiles;
    private Vector2 grabOffset;
    private bool grabbed;
    private bool placed;
    private MonumentsGrid grid;
    private Vector2 cellSize = new Vector2(0.89f, 0.89f);
    /// <summary>
    /// The value (-100,-100) means the piece is not on the grid. MoveTo checks x for -100 to read
    /// it as "no cell".
    /// </summary>
    private Vector2Int droppedPos = Vector2Int.one*-100;
    /// <summary>
    /// Stored as a local position, so Update only compares it with localPosition while the piece is
    /// neither grabbed nor placed.
    /// </summary>
    private Vector2 startPos;
    /// <summary>
    /// Target the piece eases toward. It is in world space while grabbed or placed, and in local
    /// space otherwise.
    /// </summary>
    private Vector2 lpos = Vector2.zero;
    private bool locked;
    private Vector2 launchOffset;

    public void Setup(MonumentsGrid grid, string layout)
    {
        this.grid = grid;
        // Each line is a row and each character a column. '-' is an empty cell, '*' adds one HP to
        // the tile spawned just before it, and any other character spawns a tile. For example,
        // "AB\n-C" places tiles at local (0,0), (0.89,0) and (0.89,-0.89).
        string[] lines = layout.Split('\n');


        for (int h=0; h<lines.Length; h++)
        {
            int x = 0;
            for (int i=0; i<lines[h].Length; i++)
            {
                if (lines[h][i].ToString() != "-")
                {
                    if (lines[h][i].ToString() == "*")
                    {
                        x++;
                        tiles[tiles.Count - 1].AddHp();
                        x++;
                    }
                    else
                    {
                        GameObject t = Instantiate(tilePrefab);
                        t.transform.SetParent(transform);
                        t.transform.localPosition = new Vector2(cellSize.x*i, -cellSize.y*h);
                        MonumentTile mt = t.GetComponent<MonumentTile>();
                        mt.Setup(this, lines[h][i].ToString(), new Vector2(i, -h));
                        tiles.Add(mt);
                    }
                }
            }
        }
        startPos = transform.localPosition;
        lpos = transform.localPosition;
        launchOffset = Vector2.zero;

        UpdateSorting();
    }

    public void Grab()
    {
        if (locked)
            return;
        Vector2 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        grabbed = true;
        // Keeps the offset between the cursor and the piece, so the piece does not jump to center
        // on the cursor.
        grabOffset = new Vector2(transform.position.x, transform.position.y) - pos;
        print("GRAB OFFSET " + grabOffset);
        grid.TakePiece(this);
        UpdateSorting();
        MainAudio.instance.PlayMonumentGrab();
    }

    public void Ungrab(bool tryLand)
    {
        if (!grabbed)
            return;
        if (grid == null)
            return;
        grabbed = false;
        MainAudio.instance.PlayMonumentDrop();
        Vector2Int dPos = grid.GetPosFromPosition(transform.position);
        if (tryLand && grid.TryToDrop(this, dPos, true))
        {
            droppedPos = dPos;

            // Snaps to the world center of the accepted cell, nudged by (-0.1,0.1). Build and
            // Unbuild remove and restore this nudge.
            lpos = (Vector2)grid.transform.position + grid.GetLocalPositionFromPos(dPos) + new Vector2(-0.1f, 0.1f);
            placed = true;
            UpdateSorting();

            // The built check waits 0.2s, giving the piece time to ease onto its cell first.
            DOVirtual.DelayedCall(0.2f, () =>
            {
                grid.CheckMonumentBuilt();
            });
        }
        else
        {
            droppedPos = Vector2Int.one * -100;

            lpos = startPos;
            placed = false;
            UpdateSorting();
        }
    }

    private void Update()
    {
        Vector2 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        if (grabbed)
        {
            // With the mouse, releasing the button drops the piece. With a controller, the drop
            // comes from elsewhere.
            if (GamepadCursorManager.instance.usingController == false && !Input.GetMouseButton(0))
            {
                Ungrab(true);
            }
        }
        if (grabbed)
        {
            if (GamepadCursorManager.instance.usingController == false) lpos = pos + grabOffset;
            else lpos = GamepadCursorManager.instance.GetMonumentDropPos()-(Vector2)tiles[0].transform.localPosition + new Vector2(-0.1f, 0.1f);
        }
        if (grabbed || placed)
        {
            // Eases about 20×deltaTime of the remaining distance per frame, then adds the tween
            // offset from Launch.
            transform.position = Vector2.Lerp(transform.position, lpos, 20f * Time.deltaTime) + launchOffset;
        }
        else
        {
            transform.localPosition = Vector2.Lerp(transform.localPosition, lpos, 20f * Time.deltaTime) + launchOffset;
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
    public void Unhide()
    {
        gameObject.SetActive(true);
    }

    public void Return()
    {
        // Fully resets the piece to its starting spot and restores every tile's HP.
        gameObject.SetActive(true);
        transform.localPosition = startPos;
        lpos = startPos;
        grabbed = false;
        placed = false;
        UpdateSorting();

        foreach (MonumentTile mt in tiles)
        {
            mt.ResetHp();
        }
    }

    private void OnDrawGizmos()
    {
        if (grabbed)
        {
            // Draws a red sphere in the editor at the cell the piece would land on if dropped now.
            Vector2Int dPos = grid.GetPosFromPosition(transform.position);
            Vector2 center = (Vector2)grid.transform.position + grid.GetLocalPositionFromPos(dPos);
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(new Vector3(center.x, center.y, 0), 0.3f);
        }
    }

    private void UpdateSorting()
    {
        foreach (MonumentTile mt in tiles)
        {
            mt.UpdateSorting(grabbed, droppedPos, placed);
        }
    }

    public void Place()
    {
        placed = true;
    }
    public void Unplace()
    {
        placed = false;
    }

    public void Select()
    {
        print("GAMEPAD MONUMENT SELECT");
    }

    public void Click()
    {
        if (locked)
            return;
        Grab();
        GamepadCursorManager.instance.GrabMonumentPiece();
    }

    public void Unselect()
    {

    }

    public bool IsSelectable()
    {
        return true;
    }

    public Vector2 GetPosition()
    {
        // World position of the first tile, used as the point the gamepad cursor targets.
        return transform.position + tiles[0].transform.localPosition;
    }

    public void MoveTo(Vector2Int start)
    {
        grid.TakePiece(this);
        Vector2Int dPos = start;
        // The third TryToDrop argument is false here, while Ungrab passes true.
        if (start.x != -100 && grid.TryToDrop(this, dPos, false))
        {
            droppedPos = dPos;

            lpos = (Vector2)grid.transform.position + grid.GetLocalPositionFromPos(dPos) + new Vector2(-0.1f, 0.1f);
            placed = true;
            UpdateSorting();

            DOVirtual.DelayedCall(0.2f, () =>
            {
                grid.CheckMonumentBuilt();
            });
        }
        else
        {
            droppedPos = Vector2Int.one * -100;

            lpos = startPos;
            placed = false;
            UpdateSorting();
        }

        print("MONUMENT MOVE DROP POS: " + droppedPos);

    }

    public Vector2Int GetDroppedPos()
    {
        return droppedPos;
    }

    public void Build()
    {
        // Subtracting (-0.1,0.1) removes the nudge added at drop time, so the piece settles
        // exactly on the cell and stays locked against grabs.
        lpos -= new Vector2(-0.1f, 0.1f);
        locked = true;
    }
    public void Unbuild()
    {
        lpos += new Vector2(-0.1f, 0.1f);
        locked = false;
    }
    public void InstantUnbuild()
    {
        // Unlike Return, this does not snap the position, reset HP or refresh sorting. The piece
        // only eases back.
        lpos = startPos;
        placed = false;
        grabbed = false;
        locked = false;
    }

    public void Launch(bool forward)
    {
        // Tweens from 0 to 1 over one second with OutCubic, sliding the piece up to 10 units left
        // when forward and right otherwise.
        DOVirtual.Float(0, 1, 1, (v) =>
        {
            if (forward)
            {
                launchOffset = Vector2.left * 10 * v;
            }
            else
            {
                launchOffset = Vector2.right * 10 * v;
            }
        }).SetEase(Ease.OutCubic);
    }
    public void Spawn()
    {
        foreach (MonumentTile mt in tiles)
        {
            mt.transform.localScale = Vector3.one * 0;
            // Staggers each tile's pop-in by column and row. Because pos.y is -h, a tile at column
            // 2, row 1 waits 0.5+0.2-0.05 = 0.65s.
            DOVirtual.DelayedCall(0.5f + mt.pos.x * 0.1f + mt.pos.y * 0.05f, () =>
            {
                mt.transform.DOScale(Vector3.one, 0.2f);
                MainAudio.instance.PlayClick();
            });
        }
    }
}
