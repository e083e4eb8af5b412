/*
 * Lets a store item report how many units a profile holds.
 */
using UnityEngine;

public interface IQuantityStoreItem
{
    int GetQuantity(PlayerProfile profile);
}
