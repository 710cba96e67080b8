// Stands in for the app store's billing (Unity IAP's store): it answers "not purchased" to every purchase and restore; only a test may make it answer paid.
using System;

namespace UnityEngine.Purchasing
{
    public static class Store
    {
        static bool answersPaid;

        /// <summary>For tests only: makes later purchases and restores answer paid (true) or unpaid (false).</summary>
        public static void AnswerPaidForTests(bool paid) => answersPaid = paid;

        /// <summary>Asks to buy a product; onResult gets at once whether it was paid.</summary>
        public static void Purchase(string productId, Action<bool> onResult) => onResult(answersPaid);

        /// <summary>Asks to restore earlier purchases; onResult gets at once whether the product is owned.</summary>
        public static void RestorePurchases(Action<bool> onResult) => onResult(answersPaid);
    }
}
