using UnityEngine;
using System;


[Serializable]
public class MissionUsePowerUpsData : MissionData
{
	[SerializeField]
	private PowerUp _powerUp;
	
	[SerializeField]
	private int _total;
	
	public MissionUsePowerUpsData()
	{
	}
	
	/// <summary>
	/// Gets the number of times the power-up needs to be grabbed
	/// </summary>
	/// <value>Total</value>
	public int Total { get { return _total; } }
	
	/// <summary>
	/// Gets the power up to grab
	/// </summary>
	/// <value>The power up</value>
	public PowerUp PowerUp { get { return _powerUp; } }
	
	/// <summary>
	/// Create the mission.
	/// </summary>
	/// <returns> A new instance of MissionUsePowerUps.</returns>
	public override IMission CreateMission()
	{
		return new MissionUsePowerUps(this);
	}

	/// <summary>
	/// Gets the text.
	/// </summary>
	/// <value>The text.</value>
	public override string Text { get { return string.Format(TextFormat, _total); } }
}

/// <summary>
/// Mission for grabbing a power-up a given number of times
/// </summary>
public class MissionUsePowerUps : IMission, ISaveable 
{
	private static readonly string SaveTagUsedAmount = "UsedAmount";
	
	/// <summary>
	/// Event launched when the mission is fully completed
	/// </summary>
	public event Action<IMission> Completed;
	
	/// <summary>
	/// Event launched when the mission has been partially completed
	/// </summary>
	public event Action<IMission> ProgressUpdate;
	
	private MissionUsePowerUpsData _missionData;
	
	/// <summary>
	/// Initializes a new instance of the <see cref="MissionUsePowerUps"/> class.
	/// </summary>
	/// <param name="missionData">Data for the mission</param>
	public MissionUsePowerUps(MissionUsePowerUpsData missionData)
	{
		_missionData = missionData;
	}
	
	/// <summary>
	/// Gets or sets the amount of power-ups used since last reset
	/// This is used to compute completion percentage
	/// </summary>
	/// <value>The amount of power-ups</value>
	public int UsedAmount { get; set; }
	
	/// <summary>
	/// Gets the mission data.
	/// </summary>
	/// <value>The mission data</value>
	public MissionData MissionData { get { return _missionData; } }
	
	/// <summary>
	/// Gets the progress text.
	/// Value is used to show in the UI how close is the mission to completion
	/// Compute automatically from Total and UsedAmount.
	/// </summary>
	/// <value>The progress text</value>
	public string ProgressText { get { return string.Format(_missionData.ProgressTextFormat, _missionData.Total - UsedAmount); } }
	
	/// <summary>
	/// Gets the progress -- 0.0 means still to start, 1.0 is completed
	/// </summary>
	/// <value>The progress.</value>
	public float Progress { get { return (float)UsedAmount/(float)(_missionData.Total);  } }
	
	/// <summary>
	/// Gets a value indicating whether this instance is completed.
	/// </summary>
	/// <value><c>true</c> if this instance is completed; otherwise, <c>false</c>.</value>
	public bool IsCompleted { get { return UsedAmount >= _missionData.Total; } }
	
	/// <summary>
	/// Save this mission into the specified saveObject and document into the mission.
	/// </summary>
	/// <param name="saveObject">Where to save this mission</param>
	/// <param name="document">Save document (unused)</param>
	public void Save(SaveObject saveObject, SaveDocument document) 
	{
		saveObject[SaveTagUsedAmount] = UsedAmount;
	}
	
	/// <summary>
	/// Load this mission from the specified saveObject and document.
	/// </summary>
	/// <param name="saveObject">Where to read the state of this mission</param>
	/// <param name="document">Save document (unused)</param>
	public void Load(SaveObject saveObject, SaveDocument document) 
	{
		UsedAmount = saveObject[SaveTagUsedAmount];
	}
	
	/// <summary>
	/// Register into the specified missions object.
	/// </summary>
	/// <param name="events">The missions object where to register this mission</param>
	public void Register(IMissionGameEvents events) 
	{
		events.UsedPowerUp += OnGrabbedPowerUp;
	}
	
	/// <summary>
	/// Unregister from the specified missions object.
	/// </summary>
	/// <param name="events">The missions object where to unregister this mission</param>
	public void Unregister(IMissionGameEvents events) 
	{
		events.UsedPowerUp -= OnGrabbedPowerUp;
	}
	
	private void OnGrabbedPowerUp(PowerUp powerUp)
	{
		if (IsCompleted || (_missionData.PowerUp != null && powerUp != _missionData.PowerUp)) 
			return;
		
		UsedAmount++;
		if (ProgressUpdate != null)
			ProgressUpdate(this);
		
		if (UsedAmount >= _missionData.Total)
			Complete();
	}
	
	/// <summary>
	/// Resets this instance.
	/// </summary>
	public void Reset()
	{
		UsedAmount = 0;
	}
	
	/// <summary>
	/// Completes this instance since now
	/// </summary>
	public void Complete()
	{
		UsedAmount = _missionData.Total;
		if (Completed != null)
			Completed(this);
	}
}
