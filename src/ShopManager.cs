using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The full-game purchase. Only MOBILE sells it: other platforms always count as purchased. On
/// MOBILE the game unlocks only once the store has confirmed the purchase or a restore; the saved
/// isGamePurchased setting is kept in step but never unlocks by itself.
/// </summary>
public class ShopManager : Singleton<ShopManager>
{
    public delegate void RelockFullGame();
    public delegate void UpdateLockStatus();
    public delegate void UnlockFullGamePurchased();

    public static event RelockFullGame OnRelockFullGame;
    public static event UpdateLockStatus OnUpdateLockStatus;
    public static event UnlockFullGamePurchased OnUnlockFullGamePurchased;

    public string fullGameProductId = "full_game";

    private bool confirmedByStore = false;

    public bool IsGameUnlocked()
    {
        if (!PersistenceSystem.MOBILE)
        {
            return true;
        }
        return confirmedByStore;
    }

    /// <summary>
    /// Asks the store to buy the full game; the unlock happens only when it answers paid.
    /// </summary>
    public void BuyFullGame()
    {
        Store.Purchase(fullGameProductId, OnStoreAnswer);
    }

    public void RestorePurchase()
    {
        Store.RestorePurchases(OnStoreAnswer);
    }

    public void RelockGame()
    {
        confirmedByStore = false;
        PersistenceSystem.instance.UnsetGamePurchased();
        OnRelockFullGame?.Invoke();
        OnUpdateLockStatus?.Invoke();
    }

    /// <summary>
    /// An unpaid answer changes nothing.
    /// </summary>
    private void OnStoreAnswer(bool paid)
    {
        if (!paid)
        {
            print("FULL GAME NOT PURCHASED");
            return;
        }
        confirmedByStore = true;
        PersistenceSystem.instance.SetGamePurchased();
        OnUnlockFullGamePurchased?.Invoke();
        OnUpdateLockStatus?.Invoke();
    }
}
