using System;

/// <summary>
/// List of different game events that can be used in several missions.
/// </summary>
public interface IMissionGameEvents
{
    event Action<PowerUp> CollectedPowerUp;

    event Action<int> CollectedCoin;

    event Action PlayerDodge;

    event Action PlayerJump;

    event Action PlayerSlide;

    event Action PlayerShoot;

    event Action<float> ScoreAdded;

    event Action<Destructable> DestroyedObstacle;

    event Action<StoreItemData> BoughtItem;

    event Action<int> SpentCoins;

    event Action<PowerUp> UsedPowerUp;

    event Action<int> FriendBeaten;
}
