using UnityEngine;
using System;

/// <summary>
/// Object listening for game events, to keep track of missions.
/// </summary>
public class MissionsController : Singleton<MissionsController>, IMissionGameEvents
{
	private PlayerProfile _playerProfile;
	
	/*
	  IMissionGameEvents interface
	*/
	/// <summary>
	/// Event launched when a power-up has been collected
	/// </summary>
	public event Action<PowerUp> CollectedPowerUp;
	
	/// <summary>
	/// Event launched when a coin has been collected
	/// </summary>
	public event Action<int> CollectedCoin;
	
	/// <summary>
	/// Event launched when the player dodges
	/// </summary>
	public event Action PlayerDodge;
	
	/// <summary>
	/// Event launched when the player jumps
	/// </summary>
	public event Action PlayerJump;
	
	/// <summary>
	/// Event launched  when player slides
	/// </summary>
	public event Action PlayerSlide;
	
	/// <summary>
	/// Event launched when player talks a photo
	/// </summary>
	public event Action PlayerShoot;
	
	/// <summary>
	/// Event launched when score has been added
	/// </summary>
	public event Action<float> ScoreAdded;
	
	/// <summary>
	/// Event launched when an obstacle has been destroyed
	/// </summary>
	public event Action<Destructable> DestroyedObstacle;

	/// <summary>
	/// Event launched when an item has been bought
	/// </summary>
	public event Action<StoreItemData> BoughtItem;
	
	/// <summary>
	/// Event launched when coins have been spent (which invidual items do not indicate)
	/// </summary>
	public event Action<int> SpentCoins;

	/// <summary>
	/// Event launched when a power-up has been used
	/// </summary>
	public event Action<PowerUp> UsedPowerUp;

	/// <summary>
	/// Event launched when a friend has been beaten
	/// </summary>
	public event Action<int> FriendBeaten;

	/// <summary>
	/// Event launched when a mission has been completed
	/// </summary>
	public event Action<IMission> MissionCompleted;
	
	/// <summary>
	/// Event launched when a mission set has been completed
	/// </summary>
	public event Action<MissionSet> MissionSetCompleted;

	/*
		Helper methods
	*/	
	private void ActivateMissionSet(MissionSet missionSet)
	{
		foreach (IMission mission in missionSet.Missions)
		{
            mission.Register(this);
            mission.Completed += OnMissionCompleted;
            mission.ProgressUpdate += OnMissionProgressUpdate;
        }
	}
	
	private void DeactivateMissionSet(MissionSet missionSet)
	{
		foreach (IMission mission in missionSet.Missions)
		{
            mission.Unregister(this);
            mission.Completed -= OnMissionCompleted;
            mission.ProgressUpdate -= OnMissionProgressUpdate;
        }
	}
	
	private void CheckResetConditions(MissionData.ResetConditions resetConditions)
	{
		if (_playerProfile == null)
			return;
		
		if (_playerProfile.CurrentMissionSet == null)
			return;
		
		foreach (IMission mission in _playerProfile.CurrentMissionSet.Missions)
		{
			if (!mission.IsCompleted && (mission.MissionData.MissionResetConditions & resetConditions) != 0)
				mission.Reset();
		}
	}
	
	private void OnMissionCompleted(IMission mission)
	{
		if (MissionCompleted != null)
			MissionCompleted(mission);
		
		if (_playerProfile.CurrentMissionSet.IsAllCompleted)
		{
			DeactivateMissionSet(_playerProfile.CurrentMissionSet);
			
			if (MissionSetCompleted != null)
				MissionSetCompleted(_playerProfile.CurrentMissionSet);
			_playerProfile.CompleteCurrentMissionSet();
			
			if (_playerProfile.CurrentMissionSet != null)
				ActivateMissionSet(_playerProfile.CurrentMissionSet);
		}
		
		if (RunnerApp.Instance != null)
			RunnerApp.Instance.SaveGame();
	}
	
	private void OnMissionProgressUpdate(IMission mission)
	{		
	}
	
	/*
	  Singleton and MonoBehaviour implementation
	*/
	protected override void Awake() 
	{
		base.Awake();
		if (RunnerApp.Instance != null)
			_playerProfile = RunnerApp.Instance.PlayerProfile;
	}
	
	private void Start()
	{
		if (_playerProfile != null && _playerProfile.CurrentMissionSet != null)
		{
			ActivateMissionSet(_playerProfile.CurrentMissionSet);
			CheckResetConditions(MissionData.ResetConditions.RunStart);
		}
	}
	
	protected override void OnDestroy()
	{
		if (_playerProfile != null  && _playerProfile.CurrentMissionSet != null)
			DeactivateMissionSet(_playerProfile.CurrentMissionSet);
		
		base.OnDestroy();
	}	
	
	/*
		IMissionGameEvents implementation
	*/
	/// <summary>
	/// Launch the CollectedPowerUp event.
	/// </summary>
	public void OnCollectedPowerUp(PowerUp powerUp) 
	{
		if (CollectedPowerUp != null)
			CollectedPowerUp(powerUp);		
	}
	
	/// <summary>
	/// Launch the PlayerDodge event.
	/// </summary>
	public void OnPlayerDodge(RunnerEnums.Direction direction, bool isGrounded) 
	{
		if (PlayerDodge != null)
			PlayerDodge();
	}
	
	/// <summary>
	/// Launch the PlayerJump event.
	/// </summary>
	public void OnPlayerJump(bool special, float extraSpeed)
	{
		if (PlayerJump != null)
			PlayerJump();
	}
	
	/// <summary>
	/// Launch the PlayerSlide event.
	/// </summary>
	public void OnPlayerSlide(float slideTime, bool isGrounded)
	{
		if (PlayerSlide != null)
			PlayerSlide();
	}
	
	/// <summary>
	/// Launch the PlayerShoot event.
	/// </summary>
	public void OnPlayerShoot()
	{
		if (PlayerShoot != null)
			PlayerShoot();
	}
	
	/// <summary>
	/// Launch the CollectedCoin event.
	/// </summary>
	public void OnCollectedCoin(int amount)
	{
		CheckResetConditions(MissionData.ResetConditions.CollectCoin);
		
		if (CollectedCoin != null)
			CollectedCoin(amount);
	}
	
	/// <summary>
	/// Launch the ScoreAdded event.
	/// </summary>
	public void OnScoreAdded(float score)
	{
		if (ScoreAdded != null)
			ScoreAdded(score);
	}
	
	/// <summary>
	/// Launch the DestroyedObstacle event.
	/// </summary>
	public void OnObstacleDestroyed(Destructable obstacle)
	{
		if (DestroyedObstacle != null)
			DestroyedObstacle(obstacle);
	}
	
	/// <summary>
	/// Launch the BoughtItem event.
	/// </summary>
	public void OnBoughtItem(StoreItemData itemData)
	{
		if (BoughtItem != null)
			BoughtItem(itemData);
	}
	
	/// <summary>
	/// Launch the SpentCoins event.
	/// </summary>
	public void OnSpentCoins(int amount)
	{
		if (SpentCoins != null)
			SpentCoins(amount);
	}
	
	/// <summary>
	/// Launch the UsedPowerUp event.
	/// </summary>
	public void OnUsedPowerUp(PowerUp powerUp)
	{
		if (UsedPowerUp != null)
			UsedPowerUp(powerUp);
	}
	
	public void OnFriendBeaten(int score)
	{
		if (FriendBeaten != null)
			FriendBeaten(score);
	}
}
