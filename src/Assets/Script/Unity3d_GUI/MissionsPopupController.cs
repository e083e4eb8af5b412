/*
 * Builds a mission popup from the player's current mission set each time the object is enabled,
 * then drives its slide tween. Show sets the open flag before activation, so OnEnable can choose
 * between a timed open-then-close sequence and closing straight away. Without a tween, Close just
 * deactivates the object. Rows are stacked downward by their collider height.
 */
using UnityEngine;
using System.Collections;


public class MissionsPopupController : MonoBehaviour
{
	[SerializeField]
	private Transform _listAnchor;

	[SerializeField]
	private GameObject _missionListItem;

	[SerializeField]
	private UILabel _missionSetRewardLabel;

	[SerializeField]
	private UITweener _tweenAnimation;

	private bool _open;

	private void OnEnable()
	{
		ShowMissions();

		if(_tweenAnimation != null)
		{
			if(_open)
				StartCoroutine(AutoOpenClose());
			else
				Close();
		}
	}

	private void ShowMissions()
	{
		//Clean list
		foreach (Transform item in _listAnchor)
			Destroy(item.gameObject);

		// With no app instance or no current mission set, the list stays empty after the clear
		// above, and the reward label keeps its old text.
		if(Singleton<RunnerApp>.Instance != null && Singleton<RunnerApp>.Instance.PlayerProfile.CurrentMissionSet != null)
		{
			GameObject item;
			int i = 0;
			_missionSetRewardLabel.text = "x" + Singleton<RunnerApp>.Instance.PlayerProfile.CurrentMissionSet.Data.MultiplierReward;
			foreach (IMission mission in Singleton<RunnerApp>.Instance.PlayerProfile.CurrentMissionSet.Missions)
			{
				item = InstantiateListItem(i++);
				MissionListItem missionItem = item.GetComponent<MissionListItem>();
				missionItem.SetMission(mission);
			}
		}
	}

	public void Close()
	{
		if(_tweenAnimation != null)
		{
			if(_tweenAnimation.direction == AnimationOrTween.Direction.Forward)
				_tweenAnimation.Play(false);
		}
		else
			Hide();
	}

	public void Toggle()
	{
		if(_tweenAnimation != null)
			_tweenAnimation.Play(_tweenAnimation.direction == AnimationOrTween.Direction.Reverse);
	}

	private void AnimationFinished()
	{
		if(_tweenAnimation != null)
		{
		}
	}

	public void Show(bool open = false)
	{
		_open = open;
		gameObject.SetActive(true);
	}

	IEnumerator AutoOpenClose()
	{
		yield return new WaitForSeconds(1f);
		_tweenAnimation.Play(true);
		yield return new WaitForSeconds(2f);
		Close();
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	private GameObject InstantiateListItem(int pos)
	{
		GameObject item = Instantiate(_missionListItem) as GameObject;
		item.transform.parent = _listAnchor;
		item.transform.localPosition = Vector3.zero;
		// Each row is moved down by its scaled collider height times its index, so height 0.2,
		// scale 1 and index 3 give an offset of -0.6.
		item.transform.Translate(new Vector3(0f, -(item.collider.bounds.size.y * item.transform.localScale.y) * pos, 0f));
		return item;
	}
}
