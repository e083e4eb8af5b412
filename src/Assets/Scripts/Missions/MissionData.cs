/*
 * Serialized mission description: localization keys for the mission text and its progress text,
 * plus the reset conditions as flags. Subclasses supply the formatted text and the IMission that
 * tracks progress.
 */
using System;
using UnityEngine;

/// <summary>
/// What a mission asks for; creates the mission that tracks it.
/// </summary>
[Serializable]
public abstract class MissionData
{
	/// <summary>
	/// The values are bit flags and combine: RunStart | CollectCoin is 3.
	/// </summary>
	[Flags]
	public enum ResetConditions
	{
		None = 0,
		RunStart = 1,
		CollectCoin = 2
	}

	[SerializeField]
	private string _textFormat;

	[SerializeField]
	private string _progressTextFormat;

	[SerializeField]
	private ResetConditions _resetConditions;

	/// <summary>
	/// Localized again on every read.
	/// </summary>
	public string TextFormat { get { return Localization.Localize(_textFormat); } }

	public string ProgressTextFormat { get { return Localization.Localize(_progressTextFormat); } }

	public ResetConditions MissionResetConditions { get { return _resetConditions; } }

	public abstract string Text { get; }

	public abstract IMission CreateMission();
}
