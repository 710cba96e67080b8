using DG.Tweening;
using UnityEngine;

/// <summary>
/// One of the three daily level tiles. Its body rides in and out along the conveyor; a lock and a
/// completed mark show its state.
/// </summary>
public class DailyLevelTile : MonoBehaviour
{
    public DailyMenu dailyMenu;
    /// <summary>
    /// 1, 2 or 3, as DailyMenu.OnClickDailyTile counts the dailies.
    /// </summary>
    public int index = 1;

    public Transform body;
    public GameObject lockObject;
    public GameObject completedObject;

    /// <summary>
    /// How far off its place the body enters and leaves on the conveyor.
    /// </summary>
    public float conveyorDistance = 6f;
    public float conveyorTime = 0.8f;

    private bool locked = false;
    private Tween moveTween;

    /// <summary>
    /// A locked tile opens the buy popup instead of its level.
    /// </summary>
    public void Click()
    {
        if (locked)
        {
            dailyMenu.OnClickLockedTile();
        }
        else
        {
            dailyMenu.OnClickDailyTile(index);
        }
    }

    public void SetLocked(bool locked)
    {
        this.locked = locked;
        lockObject.SetActive(locked);
    }

    public void SetUnlocked()
    {
        SetLocked(false);
    }

    public void SetCompleted(bool completed)
    {
        completedObject.SetActive(completed);
    }

    public void Hide()
    {
        if (moveTween.IsActive()) moveTween.Kill();
        body.localScale = Vector3.zero;
    }

    public void Spawn()
    {
        if (moveTween.IsActive()) moveTween.Kill();
        body.localPosition = Vector3.zero;
        body.localScale = Vector3.one;
    }

    /// <summary>
    /// Enters from the left of its place.
    /// </summary>
    public void SpawnConveyed()
    {
        if (moveTween.IsActive()) moveTween.Kill();
        body.localPosition = Vector3.left * conveyorDistance;
        body.localScale = Vector3.one;
        moveTween = body.DOLocalMove(Vector3.zero, conveyorTime).SetEase(Ease.OutCubic);
    }

    /// <summary>
    /// Leaves to the right, then hides.
    /// </summary>
    public void DespawnConveyed()
    {
        if (moveTween.IsActive()) moveTween.Kill();
        moveTween = body.DOLocalMove(Vector3.right * conveyorDistance, conveyorTime).SetEase(Ease.InCubic).OnComplete(() =>
        {
            body.localScale = Vector3.zero;
        });
    }
}
