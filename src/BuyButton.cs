using UnityEngine;

/// <summary>
/// The buy control of the mobile demo end and the dailies' buy popup.
/// </summary>
public class BuyButton : MonoBehaviour
{
    /// <summary>
    /// Asks the shop to buy the full game from the store.
    /// </summary>
    private void OnMouseDown()
    {
        ShopManager.instance.BuyFullGame();
    }
}
