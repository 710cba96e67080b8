/*
 * Builds a corner-aligned overlay for the monument area: each tile sits on a grid point between
 * four cells and shows the border piece that matches which of those cells are monument slots.
 * Setup runs once, asking the grid which cells are slots and choosing a bottom sprite and an
 * optional top sprite for each point. Every frame Update tints both layers from MainVFX but keeps
 * their alpha, so the fade methods control visibility while the tint controls colour.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class MonumentsDualgrid : MonoBehaviour
{
    public GameObject dualGridTile_prefab;
    public Sprite empty;
    public Sprite full;
    public Sprite tlCorner;
    public Sprite trCorner;
    public Sprite brCorner;
    public Sprite blCorner;
    public Sprite tlPoint;
    public Sprite trPoint;
    public Sprite brPoint;
    public Sprite blPoint;
    public Sprite lFlat;
    public Sprite tFlat;
    public Sprite rFlat;
    public Sprite bFlat;
    public Sprite tlbrDoublePoint;
    public Sprite trblDoublePoint;

    //Top
    public Sprite brPoint_top;
    public Sprite blPoint_top;
    public Sprite trPoint_top;
    public Sprite rFlat_top;
    public Sprite bFlat_top;
    public Sprite brCorner_top;
    public Sprite blCorner_top;
    public Sprite trCorner_top;
    public Sprite tlbrDoublePoint_top;
    public Sprite trblDoublePoint_top;

    /// <summary>
    /// Each entry's own SpriteRenderer is the bottom layer and its first child's renderer is the
    /// top layer; every method here relies on that prefab shape.
    /// </summary>
    private List<GameObject> dualGridTiles = new List<GameObject>();

    bool monumentsSetup = false;

    public void Setup(MonumentsGrid grid)
    {
        // Tiles are built only once per component, and later calls keep the first layout even if
        // the grid size has changed.
        if (monumentsSetup == true)
        {
            return;
        }

        // Points run from -0.5 to size - 0.5, one more than the cell count on each axis: size.x =
        // 3 gives x = -0.5, 0.5, 1.5 and 2.5.
        for (float x = -0.5f; x < grid.size.x; x++)
        {
            for (float y = -0.5f; y < grid.size.y; y++)
            {
                GameObject tile = Instantiate(dualGridTile_prefab);
                dualGridTiles.Add(tile);
                tile.transform.SetParent(transform);
                tile.transform.localPosition = new Vector2(0.89f * x, -0.89f * y);
                SpriteRenderer bottomTile = tile.GetComponent<SpriteRenderer>();
                SpriteRenderer topTile = tile.transform.GetChild(0).GetComponent<SpriteRenderer>();
                bottomTile.sprite = full;

                // Screen rows go downward while grid rows go upward, so y is flipped; with size.y
                // = 3, y = -0.5 gives realPos.y = 2.5, the top edge.
                Vector2 realPos = new Vector2(x, grid.size.y - 1 - y);

                bool up = grid.HasMonumentSlotInPos(realPos + new Vector2(0f, 0.5f));
                bool down = grid.HasMonumentSlotInPos(realPos + new Vector2(0f, -0.5f));
                bool right = grid.HasMonumentSlotInPos(realPos + new Vector2(0.5f, 0f));
                bool left = grid.HasMonumentSlotInPos(realPos + new Vector2(-0.5f, 0f));

                // Once HasMonumentSlotInPos truncates them, the diagonal offsets land on the four
                // cells around the point: realPos (0.5, 2.5) checks (1, 3), (1, 2), (0, 3) and (0,
                // 2).
                bool topRight = grid.HasMonumentSlotInPos(realPos + new Vector2(0.5f, 0.5f));
                bool bottomRight = grid.HasMonumentSlotInPos(realPos + new Vector2(0.5f, -0.5f));
                bool topLeft = grid.HasMonumentSlotInPos(realPos + new Vector2(-0.5f, 0.5f));
                bool bottomLeft = grid.HasMonumentSlotInPos(realPos + new Vector2(-0.5f, -0.5f));

                print(up.ToString() + "-" + down.ToString() + "-" + right.ToString() + "-" + left.ToString());

                bottomTile.sprite = null;
                topTile.sprite = null;

                // Full is the base case, but the diagonal tests below run in order and a later
                // match can still overwrite it.
                if (up && down && right && left == true)
                {
                    bottomTile.sprite = full;
                }

                topTile.sprite = null;

                // Three filled diagonal cells make the point an inner corner named after the
                // missing cell; two opposite filled cells give a double point.
                if (topLeft == false && topRight == true && bottomRight == true && bottomLeft == true)
                {
                    bottomTile.sprite = tlPoint;
                    topTile.sprite = null;
                }

                if (topLeft == true && topRight == false && bottomRight == true && bottomLeft == true)
                {
                    bottomTile.sprite = trPoint;
                    topTile.sprite = trPoint_top;
                }

                if (topLeft == true && topRight == true && bottomRight == false && bottomLeft == true)
                {
                    bottomTile.sprite = brPoint;
                    topTile.sprite = brPoint_top;
                }

                if (topLeft == true && topRight == true && bottomRight == true && bottomLeft == false)
                {
                    bottomTile.sprite = blPoint;
                    topTile.sprite = blPoint_top;
                }

                if (topLeft == true && topRight == false && bottomRight == true && bottomLeft == false)
                {
                    bottomTile.sprite = trblDoublePoint;
                    topTile.sprite = trblDoublePoint_top;
                }

                if (topLeft == false && topRight == true && bottomRight == false && bottomLeft == true)
                {
                    bottomTile.sprite = tlbrDoublePoint;
                    topTile.sprite = tlbrDoublePoint_top;
                }

                // This runs only when no inner shape matched. A single filled diagonal is an outer
                // corner named for the side facing away from the filled cell, so only topLeft
                // gives brCorner.
                if (bottomTile.sprite == null)
                {
                    if (topLeft == true && topRight == false && bottomRight == false && bottomLeft == false)
                    {
                        bottomTile.sprite = brCorner;
                        topTile.sprite = brCorner_top;
                    }

                    if (topLeft == false && topRight == true && bottomRight == false && bottomLeft == false)
                    {
                        bottomTile.sprite = blCorner;
                        topTile.sprite = blCorner_top;
                    }

                    if (topLeft == false && topRight == false && bottomRight == true && bottomLeft == false)
                    {
                        bottomTile.sprite = tlCorner;
                        topTile.sprite = null;
                    }

                    if (topLeft == false && topRight == false && bottomRight == false && bottomLeft == true)
                    {
                        bottomTile.sprite = trCorner;
                        topTile.sprite = trCorner_top;
                    }
                }


                // Remaining points are straight edges read from the orthogonal checks, and later
                // matches win: with up and left true but down and right false the result is rFlat.
                // A point with nothing matched stays empty.
                if (bottomTile.sprite == null)
                {
                    if (down == false && up == true)
                    {
                        bottomTile.sprite = bFlat;
                        topTile.sprite = bFlat_top;
                    }

                    if (up == false && down == true)
                    {
                        bottomTile.sprite = tFlat;
                        topTile.sprite = null;
                    }

                    if (right == false && left == true)
                    {
                        bottomTile.sprite = rFlat;
                        topTile.sprite = rFlat_top;
                    }

                    if (left == false && right == true)
                    {
                        bottomTile.sprite = lFlat;
                        topTile.sprite = null;
                    }
                }

                // The ordering mirrors the cell formula 1000 + (x - y) * 10 minus one, taken at
                // the point shifted half a cell: x = -0.5, y = -0.5 and size.y = 3 give posX 0,
                // posY 2 and order 979.
                float posX = x + 0.5f;
                float posY = grid.size.y - y - 1 - 0.5f;
                topTile.sortingOrder = Mathf.RoundToInt(1000 + (posX - posY) * 10)-1;
            }
        }

        monumentsSetup = true;
    }

    private void Update()
    {
        // Alpha is read back from each renderer, so tweens started by the fade methods keep
        // running under the per-frame tint.
        foreach (GameObject t in dualGridTiles)
        {
            Color gridColor = MainVFX.instance.getMonumentsColor();
            Color topColor = MainVFX.instance.getMonumentsTopColor();

            t.GetComponent<SpriteRenderer>().color = new Color(gridColor.r, gridColor.g, gridColor.b, t.GetComponent<SpriteRenderer>().color.a);
            t.transform.GetChild(0).GetComponent<SpriteRenderer>().color = new Color(topColor.r, topColor.g, topColor.b, t.transform.GetChild(0).GetComponent<SpriteRenderer>().color.a);

        }
    }

    public void FadeOut()
    {
        foreach (GameObject t in dualGridTiles)
        {
            t.GetComponent<SpriteRenderer>().DOFade(0, 0.5f);
            t.transform.GetChild(0).GetComponent<SpriteRenderer>().DOFade(0, 0.5f);
        }
    }

    public void FadeIn()
    {
        foreach (GameObject t in dualGridTiles)
        {
            // Only the alpha set here lasts past the next frame, since Update replaces the colour
            // channels.
            t.GetComponent<SpriteRenderer>().color = new Color(0.9f, 0.9f, 0.9f, 0);
            t.transform.GetChild(0).GetComponent<SpriteRenderer>().color = new Color(0.9f, 0.9f, 0.9f, 0);

            t.GetComponent<SpriteRenderer>().DOFade(1, 0.5f);
            t.transform.GetChild(0).GetComponent<SpriteRenderer>().DOFade(1, 0.5f);
        }
    }

    public void FadeInInstant()
    {
        foreach (GameObject t in dualGridTiles)
        {
            t.GetComponent<SpriteRenderer>().color = new Color(0.9f, 0.9f, 0.9f, 1);
            t.transform.GetChild(0).GetComponent<SpriteRenderer>().color = new Color(0.9f, 0.9f, 0.9f, 1);
        }
    }

    public void FadeOutInstant()
    {
        foreach (GameObject t in dualGridTiles)
        {
            t.GetComponent<SpriteRenderer>().color = new Color(0.9f, 0.9f, 0.9f, 0);
            t.transform.GetChild(0).GetComponent<SpriteRenderer>().color = new Color(0.9f, 0.9f, 0.9f, 0);
        }
    }
}
