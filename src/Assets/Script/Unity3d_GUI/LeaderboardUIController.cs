/*
 * Builds the ranking from the social manager's player profile and that profile's friends, sorted
 * by score from highest down, and fills one frame per entry. Frames beyond the ranking are hidden,
 * and entries beyond the last frame are not shown. The player is included only when their score is
 * not null.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The friends ranking: the player and the friends who play, best score first.
/// </summary>
public class LeaderboardUIController : MonoBehaviour
{
	[SerializeField] private ProfileImageFrame[] _frames;
	[SerializeField] private Color _playerColor = Color.yellow;
	[SerializeField] private Color _friendColor = Color.white;

	public void Show()
	{
		gameObject.SetActive(true);
		ShowFriendsList();
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void ShowFriendsList()
	{
		RunnerSocialManager social = Singleton<RunnerSocialManager>.Instance;
		var ranking = new List<UserProfile>();
		if (social != null && social.PlayerProfile != null)
		{
			if (social.PlayerProfile.Score != null)
				ranking.Add(social.PlayerProfile);
			ranking.AddRange(social.PlayerProfile.Friends);
		}
		// Sorts from highest down: 300, 500 and 100 become 500, 300 and 100. List.Sort is not
		// stable, so equal scores may come out in either order.
		ranking.Sort((a, b) => b.Score.value.CompareTo(a.Score.value));
		for (int i = 0; i < _frames.Length; i++)
		{
			_frames[i].gameObject.SetActive(i < ranking.Count);
			if (i >= ranking.Count)
				continue;
			// Compared by reference, so only the player's own profile object gets the player
			// color.
			_frames[i].SetBgColor(ranking[i] == social.PlayerProfile ? _playerColor : _friendColor);
			((FacebookPlatform.FBScore)ranking[i].Score).SetRank(i + 1);
			// Ranks start at 1 and are stored on the score object itself. The cast on the line
			// above needs every score to be an FBScore.
			_frames[i].ShowFriend(ranking[i]);
		}
	}
}
