/*
 * Shows either a world or a demo-end panel, based on the platform and on whether ShopManager
 * reports the full game unlocked. When the unlock purchase event fires, it reveals the world with
 * a spawn animation.
 */
using DG.Tweening;
using UnityEngine;

public class MobileDemoEnd : MonoBehaviour
{
    public World worldLogic;
    public GameObject world;
    public GameObject demoEnd;
    public BuyButton buyButton;

    // Start is called before the first frame update
    void Start()
    {
        ShopManager.OnUnlockFullGamePurchased += OnUnlockFullGame;
    }

    public void UpdateMobileDemoEnd()
    {
        print("UPDATE MOBILE DEMO END");
        // Off mobile the world always shows. On mobile with no ShopManager instance, nothing
        // changes.
        if(PersistenceSystem.MOBILE)
        {
            if(ShopManager.instance != null)
            {
                if(ShopManager.instance.IsGameUnlocked())
                {
                    world.SetActive(true);
                    demoEnd.SetActive(false);
                }
                else
                {
                    world.SetActive(false);
                    demoEnd.SetActive(true);
                }
            }
        }
        else
        {
            world.SetActive(true);
            demoEnd.SetActive(false);
        }
    }

    void OnUnlockFullGame()
    {
        // Acts only if the world was visited. The world starts at zero scale and is initialised,
        // then after 0.5s it returns to full scale and plays its spawn animation.
        if (worldLogic.isVisited())
        {
            world.SetActive(true);
            demoEnd.SetActive(false);
            world.transform.localScale = Vector3.zero;
            GetComponent<World>().Init();
            DOVirtual.DelayedCall(0.5f, () => {
                world.transform.localScale = Vector3.one;
                GetComponent<World>().SpawnAnimation();
            });
        }
    }

    public bool CanPlayStartAnimation()
    {
        // Desktop always allows the animation; on mobile it depends on the unlock.
        if(!PersistenceSystem.MOBILE)
        {
            return true;
        }
        return ShopManager.instance.IsGameUnlocked();
    }

    public void Hide()
    {
        demoEnd.gameObject.SetActive(false);
    }
}
