/*
 * Draws one lettered cell of a draggable monument piece, keeping its sprite, shadow, letter and
 * protection overlay layered together. Setup fixes the letter and the sprite, and UpdateSorting
 * re-layers all four renderers as the piece floats or lands.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DG.Tweening;
using UnityEngine.UI;

public class MonumentTile : MonoBehaviour
{
    public TileTextImage textImage;
    public SpriteRenderer sr;
    public SpriteRenderer srShadow;
    MonumentPiece piece;

    public Vector2 pos;

    public List<Sprite> cellSprites = new List<Sprite>();
    public string letter;
    public TileProtection protection;
    int hp = 0;

    public void Setup(MonumentPiece piece, string letter, Vector2 pos)
    {
        this.piece = piece;
        this.pos = pos;
        this.letter = letter;

        if (letter == "#")
        {
            textImage.SetLetter("");
        }
        else
        {
            textImage.SetLetter(letter);
        }

        // The same weighting as UpdateSorting: at pos (1, 2) this gives 1000 + (1 - 2) * 10 = 990.
        sr.sortingOrder = 1000 + Mathf.RoundToInt(pos.x - pos.y) * 10;
        textImage.SetSortingOrder(sr.sortingOrder + 1);

        print(cellSprites.Count);
        // Cells cycle through three sprites, so cellSprites needs three or more entries; (2, 0)
        // gives 102 % 3 = 0 and (2, 1) gives 1. The +100 keeps small negative sums from producing
        // a negative index.
        int chosenColorIndex = ((int)pos.x + (int)pos.y + 100) % 3;
        print(chosenColorIndex);
        sr.sprite = cellSprites[chosenColorIndex];
    }

    private void OnMouseDown()
    {
        // A click on any one cell grabs the whole piece.
        piece.Grab();
    }

    public void UpdateSorting(bool floating, Vector2 posMod, bool placed = false)
    {
        int stayableLayerInt = (placed && !floating) ? SortingLayer.NameToID("Default") : SortingLayer.NameToID("OverGrid");
        sr.sortingLayerID = stayableLayerInt;
        srShadow.sortingLayerID = sr.sortingLayerID;

        // Floating pieces move to a base of 2000 with a step of 3, above every grounded cell; for
        // x - y = 2 that is 2006 against 1020. The shadow sits one below, the letter one above and
        // the protection two above.
        sr.sortingOrder = 1000 + (Mathf.RoundToInt(pos.x + posMod.x - (pos.y + posMod.y)) * 10);
        if (floating == true)
        {
            sr.sortingOrder = 2000 + (Mathf.RoundToInt(pos.x + posMod.x - (pos.y + posMod.y)) * 3);
        }

        srShadow.sortingOrder = sr.sortingOrder - 1;
        textImage.SetSortingOrder(sr.sortingOrder + 1);
        textImage.SetSortingLayer(stayableLayerInt);
        protection.SetSortingOrder(sr.sortingOrder + 2);
        protection.SetSortingLayer(stayableLayerInt);
    }

    public Sprite GetChosenSprite()
    {
        return sr.sprite;
    }

    public void AddHp()
    {
        hp ++;
        protection.SetHpValue(hp);
        protection.PlayHpEffect(false);
    }

    public int GetHpValue()
    {
        return hp;
    }

    public void ResetHp()
    {
        protection.PlayHpEffect(false);
    }
}
