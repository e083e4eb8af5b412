/*
 * Completes the current set's mission at _missionSetIndex and increments the profile's
 * skipped-mission count.
 */
using UnityEngine;

public class StoreItemSkipMission : StoreItemData 
{
	[SerializeField] private int _missionSetIndex;
	
	private IMission GetMission(PlayerProfile profile)
	{
		if (profile.CurrentMissionSet == null)
		{
			return null;
		}
		
		return profile.CurrentMissionSet.Missions[_missionSetIndex];
	}
	
	public override bool Apply(PlayerProfile profile)
	{
		GetMission(profile).Complete();
		profile.SkippedMissions++;
		return true;
	}
	
	public override string GetDescription(PlayerProfile profile)
	{
		return GetMission(profile).MissionData.Text;
	}
	
	/// <summary>
	/// Without a current mission set, the serialized base cost applies; otherwise the set's own
	/// skip cost overrides it.
	/// </summary>
	public override int GetSoftCurrencyCost(PlayerProfile profile)
	{
		if (profile.CurrentMissionSet == null)
		{
			return base.GetSoftCurrencyCost(profile);
		}
		
		return profile.CurrentMissionSet.Data.CostToSkipMissions;
	}
	
	public override bool GetVisible(PlayerProfile profile)
	{
		// Shown only if the item is visible by default, a mission exists at the index, and that
		// mission is not yet completed.
		return (base.GetVisible(profile) &&
				GetMission(profile) != null &&
				GetMission(profile).IsCompleted == false);
	}
}
