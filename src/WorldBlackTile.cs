/*
 * Positions one black tile of a world grid and picks its sprite and sorting order from its grid
 * coordinates. It also plays a pop-in animation whose delay grows with the tile's distance from a
 * given center.
 */
using DG.Tweening;
using UnityEngine;

public class WorldBlackTile : MonoBehaviour
{
    public Sprite[] cellSprites;
    public SpriteRenderer sr;

    public Transform bodyTransform;
    public SpriteRenderer srShadow;

    private Vector2Int pos;
    public SpriteRenderer taGround;
    private World world;

    public void Setup(World world, Vector2Int pos, Vector2 position)
    {
        transform.localPosition = position;
        this.world = world;

        this.pos = pos;

        int group = (pos.x + pos.y);
        // Sprites cycle along diagonals: (2,3) sums to 5, and 5 % 3 = 2 picks cellSprites[2].
        sr.sprite = cellSprites[(group % 3)];
        // The order is x*10+y, so (2,3) gives 23, and taGround is drawn one above.
        SetupSortingOrder((pos.x * 10) + (pos.y));
    }

    public void SetupSortingOrder(int so)
    {
        sr.sortingOrder = so;
        taGround.sortingOrder = so + 1;
    }

    public void Spawn(Vector2 center, float bonusDelay = 0)
    {
        sr.color = new Color(0, 0, 0, 1);
        srShadow.color = new Color(0, 0, 0, 0);
        srShadow.transform.localScale = Vector2.zero;


        bodyTransform.localScale = Vector2.zero;
        bodyTransform.transform.localPosition = Vector2.up * 0.3f;
        // The delay is 0.2 s per unit of distance: a tile at (3,4) with center (0,0) waits 1 s
        // plus bonusDelay.
        float delay = Vector2.Distance(pos, center) * 0.2f + bonusDelay;
        bodyTransform.DOScale(Vector2.one, 0.3f).SetDelay(delay);
        bodyTransform.DOLocalMoveY(0, 0.5f).SetDelay(delay).SetEase(Ease.OutBack);

        sr.material.DOColor(Color.white, 0.5f).SetDelay(delay);
        srShadow.DOColor(Color.white, 0.5f).SetDelay(delay);
        srShadow.transform.DOScale(Vector2.one, 0.3f).SetDelay(delay);

        DOVirtual.DelayedCall(delay, () => {
            MainAudio.instance.PlayLokitePop();
        });
    }

    public void setTaGround()
    {
        taGround.enabled = true;
    }
}
