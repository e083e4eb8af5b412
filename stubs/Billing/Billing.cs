// Stand-in for the app-store billing plug-in: billing is not rebuilt. Every purchase answers unpaid (cancelled);
// only a test's own call to SetNextPurchaseResult changes the next answer. Restore finds nothing paid.
using System;
using UnityEngine;

public static class Billing
{
    static string _nextError = "cancelled";

    /// <summary>For tests only: the next purchase answers with this error, or is paid when error is null.</summary>
    public static void SetNextPurchaseResult(string error) { _nextError = error; }

    public static void Purchase(string productId, Action<bool, string> done)
    {
        string error = _nextError;
        _nextError = "cancelled";
        Debug.Log("Billing: purchase " + productId + " -> " + (error ?? "paid"));
        done(error == null, error);
    }

    public static void RestoreCompletedTransactions(Action<string[]> done)
    {
        Debug.Log("Billing: restore -> nothing paid");
        done(new string[0]);
    }
}
