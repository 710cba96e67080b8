using UnityEngine;

/// <summary>
/// A level entry tile of a world. A click opens its level through the world; its sprite shows
/// whether that level is completed in the current save.
/// </summary>
public class LevelTile : MonoBehaviour
{
    public World world;
    /// <summary>
    /// Zero-based, as World.clickLevelTile and the save data count levels.
    /// </summary>
    public int levelId;

    public SpriteRenderer sr;
    public Sprite spriteNotCompleted;
    public Sprite spriteCompleted;

    public void Click()
    {
        world.clickLevelTile(levelId);
    }

    /// <summary>
    /// Reads the save under the world's persistence id, which is the id levels are completed under.
    /// </summary>
    public void UpdateCompleteness()
    {
        bool completed = PersistenceSystem.instance.GetGameData().isLevelCompleted(world.getPersistenceId(), levelId);
        sr.sprite = completed ? spriteCompleted : spriteNotCompleted;
    }
}
