/*
 * Shows one friend's photo, score, name and optional rank in a frame, swapping content behind a
 * tween. Showing or hiding plays the tween in reverse. When that finishes, TweenFinished fills in
 * the stored friend and plays forward; with no friend stored, the frame stays reversed.
 */
using UnityEngine;

public class ProfileImageFrame : MonoBehaviour
{
	[SerializeField]
	private UITexture _profileTexture;

	[SerializeField]
	private UILabel _highScoreLabel;

	[SerializeField]
	private UILabel _userName;

	[SerializeField]
	private UILabel _userRank;

	[SerializeField]
	private UISprite _background;

	[SerializeField]
	private UITweener _tweenAnimation;

	private UserProfile _friend;

	private void Awake()
	{
		if(_tweenAnimation != null)
		{
			// NGUI calls this method by name on this object when the tween ends, so renaming
			// TweenFinished breaks the swap.
			_tweenAnimation.callWhenFinished = "TweenFinished";
			_tweenAnimation.eventReceiver = gameObject;
		}
	}

	public void ShowFriend(UserProfile friend)
	{
		_friend = friend;
		if(_tweenAnimation != null)
			_tweenAnimation.Play(false);
		else
			FillNextFriend();
	}

	public void HideFriend()
	{
		_friend = null;
		if(_tweenAnimation != null)
			_tweenAnimation.Play(false);
		else
		{
			// Without a tween, the frame clears at once to the default image, and the rank label
			// is left as it is.
			_profileTexture.mainTexture = Singleton<RunnerSocialManager>.Instance.DefaultProfileImage;
			_highScoreLabel.text = string.Empty;
			_userName.text = string.Empty;
		}
	}

	public void SetBgColor(Color color)
	{
		if(_background != null)
			_background.color = color;
	}

	private void FillNextFriend()
	{
		if(_friend.HasProfilePhoto)
			_profileTexture.mainTexture = _friend.Profile.image;
		else
			_profileTexture.mainTexture = Singleton<RunnerSocialManager>.Instance.DefaultProfileImage;

		_highScoreLabel.text = _friend.Score.value.ToString();
		_userName.text = _friend.Profile.userName;
		if(_userRank != null)
			_userRank.text = _friend.Score.rank.ToString();
	}

	private void TweenFinished()
	{
		if(_tweenAnimation.direction == AnimationOrTween.Direction.Reverse && _friend != null)
		{
			FillNextFriend();
			_tweenAnimation.Play(true);
		}
	}
}
