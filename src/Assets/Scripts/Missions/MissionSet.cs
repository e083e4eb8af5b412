/*
 * Creates one mission for each MissionData of the set's data, in the data's order, and reports the
 * set as done once every mission is completed.
 */
using System.Collections.Generic;

/// <summary>
/// The missions of one set, with their progress.
/// </summary>
public class MissionSet
{
	private readonly List<IMission> _missions = new List<IMission>();

	public MissionSet(MissionSetData data)
	{
		Data = data;
		foreach (MissionData missionData in data.Missions)
			_missions.Add(missionData.CreateMission());
	}

	public MissionSetData Data { get; private set; }

	public IList<IMission> Missions { get { return _missions; } }

	/// <summary>
	/// TrueForAll on an empty list returns true, so a set without missions counts as completed.
	/// </summary>
	public bool IsAllCompleted { get { return _missions.TrueForAll(mission => mission.IsCompleted); } }
}
