using UnityEngine;
using System;


/// <summary>
/// Mission for spending Coins
/// </summary>
public class MissionSpendCoins : IMission, ISaveable 
{
	private static readonly string SaveTagSpentAmount = "SpentAmount";
	
	/// <summary>
	/// Event launched when the mission is fully completed
	/// </summary>
	public event Action<IMission> Completed;
	
	/// <summary>
	/// Event launched when the mission has been partially completed
	/// </summary>
	public event Action<IMission> ProgressUpdate;
	
	private MissionSpendCoinsData _missionData;
	
	public MissionSpendCoins(MissionSpendCoinsData missionData)
	{
		_missionData = missionData;
	}
	
	/// <summary>
	/// Amount of coins spent since last reset
	/// This value is used to compute completion percentage
	/// </summary>
	/// <value>Amount of coins spent</value>
	public int SpentAmount { get; set; }
	
	/// <summary>
	/// Gets the mission data.
	/// </summary>
	/// <value>The mission data</value>
	public MissionData MissionData { get { return _missionData; } }

	/// <summary>
	/// Gets the progress text.
	/// This text is displayed in the UI to show how close the mission is to completion
	/// </summary>
	/// <value>Progress text</value>
	public string ProgressText { get { return string.Format(_missionData.ProgressTextFormat, _missionData.Total - SpentAmount); } }
	
	/// <summary>
	/// Gets the progress -- 0.0 means still-to-start, 1.0f is completed
	/// </summary>
	/// <value>Progress.</value>
	public float Progress { get { return (float)SpentAmount/(float)(_missionData.Total);  } }
	
	/// <summary>
	/// Gets a value indicating whether this instance of the mission is completed
	/// </summary>
	/// <value><c>true</c> if this instance is completed; otherwise, <c>false</c>.</value>
	public bool IsCompleted { get { return SpentAmount >= _missionData.Total; } }
	
	/// <summary>
	/// Save the specified saveObject and document into the mission.
	/// </summary>
    /// <param name="saveObject">Object where to save this mission</param>
	/// <param name="document">Save document (unused)</param>
	public void Save(SaveObject saveObject, SaveDocument document)
	{
		saveObject[SaveTagSpentAmount] = SpentAmount; 
	}
	
	/// <summary>
	/// Load the specified saveObject and document from the mission.
	/// </summary>
	/// <param name="saveObject">Object from which to load this mission</param>
	/// <param name="document">Save document (unused)</param>
	public void Load(SaveObject saveObject, SaveDocument document)
	{
		SpentAmount = saveObject[SaveTagSpentAmount];
	}
	
	/// <summary>
	/// Register the specified missions object
	/// </summary>
	/// <param name="events">Missions.</param>
	public void Register(IMissionGameEvents events) 
	{
		events.SpentCoins += SpentCoins;
	}
	
	/// <summary>
	/// Unregister the specified missions object.
	/// </summary>
	/// <param name="events">Missions.</param>
	public void Unregister(IMissionGameEvents events)
	{
		events.SpentCoins -= SpentCoins;
	}
	
	private void SpentCoins(int amount)
	{
		if (IsCompleted)
			return;
		
		SpentAmount += amount;
		
		if (ProgressUpdate != null)
			ProgressUpdate(this);

		if (SpentAmount >= _missionData.Total)
			Complete();
	}
	
	/// <summary>
	///  Reset this mission to its initial state.
	/// </summary>
	public void Reset()
	{
		SpentAmount = 0;
	}
	
	/// <summary>
	/// Complete this mission immedately
	/// </summary>
	public void Complete()
	{
		SpentAmount = _missionData.Total;
		if (Completed != null)
			Completed(this);
	}
}
