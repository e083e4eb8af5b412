/*
 * Base for power-ups whose effect runs over a span of time. Subclasses implement StartEffect and
 * EndEffect and may override UpdateEffect, which receives a progress value. The inspector fields
 * supply the span, the feedback prefab, the accessories and the start and end sounds, which are
 * exposed read-only.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A power-up whose effect lasts a time that grows with its upgrade level.
/// </summary>
public abstract class TimeBasedPowerUp : PowerUp
{
	[Serializable]
	public class AccessoryItem
	{
		public GameObject Prefab;
		public Transform AttachTransform;
	}

	[SerializeField] private float _activeTime = 10f;
	[SerializeField] private float _activeTimePerLevel = 2f;
	[SerializeField] private bool _endOnCollision;
	[SerializeField] private GameObject _playerFeedbackPrefab;
	[SerializeField] private List<AccessoryItem> _accessory = new List<AccessoryItem>();
	[SerializeField] private SFXData _startSound;
	[SerializeField] private SFXData _endSound;

	public bool EndOnCollision { get { return _endOnCollision; } }
	public GameObject PlayerFeedbackPrefab { get { return _playerFeedbackPrefab; } }
	public IEnumerable<AccessoryItem> Accessory { get { return _accessory; } }
	public SFXData StartSound { get { return _startSound; } }
	public SFXData EndSound { get { return _endSound; } }

	/// <summary>
	/// The span is _activeTime plus the upgrade level times _activeTimePerLevel. With the defaults
	/// 10 and 2, level 3 gives 16, and a null profile counts as level 0 and gives 10. PlayerProfile
	/// caps stored levels at 5, so the defaults top out at 20.
	/// </summary>
	public float GetActiveTime(PlayerProfile profile)
	{
		int level = profile != null ? profile.GetPowerUpUpgradeLevel(this) : 0;
		return _activeTime + level * _activeTimePerLevel;
	}

	public abstract void StartEffect(MovementController controller);

	public abstract void EndEffect(MovementController controller);

	public virtual void UpdateEffect(MovementController controller, float progress)
	{
	}
}
