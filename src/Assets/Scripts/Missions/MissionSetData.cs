using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A set of missions, the cost to skip one and the multiplier earned by completing them all.
/// </summary>
public class MissionSetData : ScriptableObject
{
	[SerializeField]
	private List<MissionSpendCoinsData> _spendCoinsMissions = new List<MissionSpendCoinsData>();

	[SerializeField]
	private List<MissionUsePowerUpsData> _usePowerUpsMissions = new List<MissionUsePowerUpsData>();

	[SerializeField]
	private int _costToSkipMissions;

	[SerializeField]
	private float _multiplierReward = 1f;

	public int CostToSkipMissions { get { return _costToSkipMissions; } }

	public float MultiplierReward { get { return _multiplierReward; } }

	public IEnumerable<MissionData> Missions
	{
		get
		{
			foreach (MissionData data in _spendCoinsMissions)
				yield return data;
			foreach (MissionData data in _usePowerUpsMissions)
				yield return data;
		}
	}
}
