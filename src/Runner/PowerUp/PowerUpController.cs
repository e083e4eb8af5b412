/*
 * Applies power-ups picked up in the run. Single-use ones take effect at once, and time-based ones
 * are tracked until they run out. Use dispatches on the runtime type; time-based power-ups go to
 * the nested PowerUpQueue, which starts the effect, spawns a feedback prefab and accessory
 * objects, and takes over any active entry of the same exact type. Each Update ticks every entry's
 * elapsed time, reports progress through UpdateEffect and EventPowerUpTimeChange, eases and fades
 * the feedback, and ends finished entries. CollisionOccurred sets a flag that the next UpdateTime
 * reads to end EndOnCollision power-ups before clearing it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PowerUpController : Singleton<PowerUpController>
{
	[SerializeField] MovementController _moveController;

	/// <summary>
	/// Raised every frame for each active time-based power-up with its progress, which is elapsed
	/// time divided by active time.
	/// </summary>
	public Action<TimeBasedPowerUp, float> EventPowerUpTimeChange;
	public Action<TimeBasedPowerUp> EventTimeBasedPowerUpUsed;
	public Action<TimeBasedPowerUp> EventTimeBasedPowerUpEnded;
	public Action<SingleUsePowerUp> EventSingleUsePowerUpUsed;

	private PowerUpQueue _queue;

	public MovementController MoveController { get { return _moveController; } }

	/// <summary>
	/// Set by CollisionOccurred and cleared at the end of the next UpdateTime, so it affects only
	/// one queue update.
	/// </summary>
	public bool RemoveCollisionPowerUps { get; set; }

	protected override void Awake()
	{
		base.Awake();

		_queue = new PowerUpQueue(this);
	}

	void Update()
	{
		_queue.UpdateTime();
	}

	void Use(TimeBasedPowerUp powerUp)
	{
		if (powerUp != null)
			_queue.AddPowerUp(powerUp);
		else
			Debug.LogWarning("ops, null powerUp");
	}

	void Use(SingleUsePowerUp powerUp)
	{
		if (powerUp != null)
		{
			powerUp.ApplyEffect(MoveController);

			if (EventSingleUsePowerUpUsed != null)
				EventSingleUsePowerUpUsed(powerUp);
		}
		else
			Debug.LogWarning("ops, null powerUp");
	}

	public void Use(PowerUp powerUp)
	{
		// A null argument matches neither type check and falls through to the unknown-type
		// warning.
		if (powerUp is TimeBasedPowerUp)
			Use(powerUp as TimeBasedPowerUp);
		else if (powerUp is SingleUsePowerUp)
			Use(powerUp as SingleUsePowerUp);
		else
			Debug.LogWarning("unknow powerUp type");
	}

	public void CollisionOccurred()
	{
		RemoveCollisionPowerUps = true;
	}

	private class PowerUpQueue
	{
		private class PowerUpElement
		{
			readonly PlayerProfile _playerProfile;

			public PowerUpElement(TimeBasedPowerUp poweUp, PlayerProfile playerProfile)
			{
				PowerUp = poweUp;
				ElapsedTime = 0;
				_playerProfile = playerProfile;
				FX = new List<GameObject>(2);
			}

			public TimeBasedPowerUp PowerUp { get; set; }

			public float ElapsedTime { get; set; }

			public GameObject VisualFeedback { get; set; }

			public float VisualFeedbackDisplayTime { get; set; }

			public List<GameObject> FX { get; set; }

			public void Update()
			{
				ElapsedTime += GameTime.DeltaTime;
				// Clamped so ElapsedTime stays between 0 and the active time, which keeps Progress
				// at most 1.
				ElapsedTime = Mathf.Clamp(ElapsedTime, 0, PowerUp.GetActiveTime(_playerProfile));
			}

			public float Progress()
			{
				return ElapsedTime / PowerUp.GetActiveTime(_playerProfile);
			}

			public bool IsDone()
			{
				return ElapsedTime >= PowerUp.GetActiveTime(_playerProfile);
			}
		}

		private List<PowerUpElement> _queue;
		private PowerUpController _controller;

		public PowerUpQueue(PowerUpController controller)
		{
			_queue = new List<PowerUpElement>();
			_controller = controller;
		}

		public void AddPowerUp(TimeBasedPowerUp powerUp)
		{
			// The profile is null when no RunnerApp instance exists.
			var profile = Singleton<RunnerApp>.Instance != null ? Singleton<RunnerApp>.Instance.PlayerProfile : null;
			var dup = GetOverride(powerUp);
			// An active entry of the same type is ended and reused in place. Its end event fires
			// and its spawned objects are destroyed, then the new power-up restarts from zero, so
			// one type never runs twice at once.
			if (dup != null)
			{
				dup.PowerUp.EndEffect(_controller.MoveController);

				if (_controller.EventTimeBasedPowerUpEnded != null)
					_controller.EventTimeBasedPowerUpEnded(dup.PowerUp);

				if (dup.VisualFeedback != null)
				{
					Destroy(dup.VisualFeedback);
					dup.VisualFeedback = null;
				}

				foreach (var fx in dup.FX)
				{
					Destroy(fx);
				}
				dup.FX.Clear();

				dup.PowerUp = powerUp;
				dup.ElapsedTime = 0;

				dup.PowerUp.StartEffect(_controller.MoveController);

				if (_controller.EventTimeBasedPowerUpUsed != null)
					_controller.EventTimeBasedPowerUpUsed(powerUp);
			}
			else
			{
				dup = new PowerUpElement(powerUp, profile);
				_queue.Add(dup);
				powerUp.StartEffect(_controller.MoveController);

				if (_controller.EventTimeBasedPowerUpUsed != null)
					_controller.EventTimeBasedPowerUpUsed(powerUp);
			}

			// Runs for both new and reused entries; the feedback shows for 2 seconds before
			// UpdateTime starts shrinking it.
			if (powerUp.PlayerFeedbackPrefab != null)
			{
				var go = (GameObject)Instantiate(powerUp.PlayerFeedbackPrefab);
				go.transform.parent = _controller.MoveController.PowerUpFeedbackParent;
				go.transform.localPosition = Vector3.zero;
				dup.VisualFeedback = go;
				dup.VisualFeedbackDisplayTime = 2;
			}

			foreach (var item in powerUp.Accessory)
			{
				var go = (GameObject)Instantiate(item.Prefab);
				// The local transform is saved before reparenting and restored after it, so the
				// prefab keeps its own offset relative to AttachTransform.
				var pos = go.transform.localPosition;
				var rot = go.transform.localRotation;
				var scale = go.transform.localScale;
				go.transform.parent = item.AttachTransform;
				go.transform.localPosition = pos;
				go.transform.localRotation = rot;
				go.transform.localScale = scale;
				dup.FX.Add(go);
			}
		}

		public void UpdateTime()
		{
			var profile = Singleton<RunnerApp>.Instance != null ? Singleton<RunnerApp>.Instance.PlayerProfile : null;
			if (_queue.Count > 0)
			{
				List<PowerUpElement> remove = null;
				// Feedback objects stack upward: the first eases toward local y 1, the next toward
				// 1.6, then 2.2.
				float feedbackPos = 1;

				foreach (var item in _queue)
				{
					item.Update();
					item.PowerUp.UpdateEffect(_controller.MoveController, item.Progress());

					if (_controller.EventPowerUpTimeChange != null)
						_controller.EventPowerUpTimeChange(item.PowerUp, item.Progress());

					if (item.PowerUp.EndOnCollision && _controller.RemoveCollisionPowerUps)
					{
						// Jumps the entry to its end so the IsDone check below ends it in this
						// same frame.
						item.ElapsedTime = item.PowerUp.GetActiveTime(profile);
					}

					if (item.VisualFeedback != null)
					{
						float y = Mathf.SmoothStep(item.VisualFeedback.transform.localPosition.y, feedbackPos, GameTime.DeltaTime * 15);
						item.VisualFeedback.transform.localPosition = new Vector3(0, y, 0);
						feedbackPos += 0.6f;

						item.VisualFeedbackDisplayTime -= GameTime.DeltaTime;
						// Once the display time runs out, the object shrinks each frame and is
						// destroyed when its scale is about zero.
						if (item.VisualFeedbackDisplayTime < 0)
						{
							float size = Mathf.SmoothStep(item.VisualFeedback.transform.localScale.x, 0, GameTime.DeltaTime * 10);
							item.VisualFeedback.transform.localScale = Vector3.one * size;

							if (Mathf.Approximately(size, 0))
							{
								Destroy(item.VisualFeedback);
								item.VisualFeedback = null;
							}
						}
					}

					if (item.IsDone())
					{
						item.PowerUp.EndEffect(_controller.MoveController);

						if (_controller.EventTimeBasedPowerUpEnded != null)
							_controller.EventTimeBasedPowerUpEnded(item.PowerUp);

						// Finished entries are collected and removed after the loop, because
						// removing from the list inside its foreach would throw.
						if (remove == null)
							remove = new List<PowerUpElement>();

						remove.Add(item);

						if (item.VisualFeedback != null)
						{
							Destroy(item.VisualFeedback);
							item.VisualFeedback = null;
						}

						foreach (var fx in item.FX)
						{
							Destroy(fx);
						}
						item.FX.Clear();
					}
				}

				if (remove != null)
				{
					foreach (var item in remove)
					{
						_queue.Remove(item);
					}
				}
			}

			// Cleared even when the queue is empty, so a collision with no active power-ups is not
			// carried into a later frame.
			_controller.RemoveCollisionPowerUps = false;
		}

		private PowerUpElement GetOverride(TimeBasedPowerUp powerUp)
		{
			foreach (var item in _queue)
			{
				// Matches on exact runtime type, so two assets of the same TimeBasedPowerUp
				// subclass replace each other.
				if (item.PowerUp.GetType() == powerUp.GetType())
					return item;
			}

			return null;
		}
	}
}
