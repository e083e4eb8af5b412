/*
 * Sets up the home screen. Init fills in the login prize text and the best score; the other
 * methods show or hide the login button and the profile image. The image gets the logged-in
 * player's picture, or the social manager's default picture when there is no player profile. When
 * there is no RunnerSocialManager, the image is still shown but its texture is left as it was.
 */
using UnityEngine;

/// <summary>
/// The home screen: tap to start, best score, the Facebook login button with its prize and the profile image.
/// </summary>
public class GameStartUIController : MonoBehaviour
{
	[SerializeField] private UILabel _bestScoreLabel;
	[SerializeField] private GameObject _fbLoginButton;
	[SerializeField] private UILabel _loginPrizeLabel;
	[SerializeField] private string _loginPrizeTextId = "LoginPrize";
	[SerializeField] private UITexture _profileImage;

	public void Init(int socialLoginPrize)
	{
		// The localized text is used as a format string, and its {0} receives the prize amount.
		_loginPrizeLabel.text = string.Format(Localization.Localize(_loginPrizeTextId), socialLoginPrize);
		ShowScore();
	}

	public void ShowScore()
	{
		if (Singleton<RunnerApp>.Instance != null)
			_bestScoreLabel.text = Singleton<RunnerApp>.Instance.PlayerProfile.Score.ToString();
	}

	public void ShowFBLoginButton()
	{
		_fbLoginButton.SetActive(true);
	}

	public void HideFBLoginButton()
	{
		_fbLoginButton.SetActive(false);
	}

	public void ShowProfileImage(bool show)
	{
		_profileImage.gameObject.SetActive(show);
		RunnerSocialManager social = Singleton<RunnerSocialManager>.Instance;
		if (show && social != null)
			_profileImage.mainTexture = social.PlayerProfile != null ? social.PlayerProfile.Profile.image : social.DefaultProfileImage;
	}
}
