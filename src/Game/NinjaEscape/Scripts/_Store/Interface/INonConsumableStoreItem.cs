/*
 * Lets a store item report whether a player profile owns it.
 */
using UnityEngine;

public interface INonConsumableStoreItem
{
    bool Owned(PlayerProfile profile);
}
