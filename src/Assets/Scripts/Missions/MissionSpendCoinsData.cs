using System;
using UnityEngine;

[Serializable]
public class MissionSpendCoinsData : MissionData
{
	[SerializeField]
	private int _total;

	/// <summary>
	/// Gets the number of coins to spend
	/// </summary>
	public int Total { get { return _total; } }

	public override IMission CreateMission()
	{
		return new MissionSpendCoins(this);
	}

	public override string Text { get { return string.Format(TextFormat, _total); } }
}
