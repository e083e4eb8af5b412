/*
 * Turns each game event into one log line and does nothing else with it. Events cover runs, game
 * results, tutorial retries, completed mission sets, revives, store purchases, the review popup,
 * the score-conflict popup and social sign-in and friend invites. Each public method passes its
 * event name and arguments to Record, which writes them to the log as text. The object is a
 * Singleton kept across scene loads, so callers in any scene reach the same instance.
 */
using UnityEngine;

/// <summary>
/// Game analytics: each event is written to the log.
/// </summary>
public class NinjaAnalyticsManager : Singleton<NinjaAnalyticsManager>
{
	protected override void Awake()
	{
		// The base Awake runs first. DontDestroyOnLoad then keeps this object alive when a new
		// scene loads.
		base.Awake();
		DontDestroyOnLoad(gameObject);
	}

	private void Record(string name, params object[] values)
	{
		// string.Join writes each argument's ToString and turns a null argument into an empty
		// slot. For example, GameResults(2, 150, 9000, "c3") logs "Analytics: GameResults(2, 150,
		// 9000, c3)", and ReviveUsed() logs "Analytics: ReviveUsed()".
		Debug.Log("Analytics: " + name + "(" + string.Join(", ", values) + ")");
	}

	public void RunStart(bool isRestart) { Record("RunStart", isRestart); }
	public void GameResults(int remainingLifes, int coins, int score, string chunkId) { Record("GameResults", remainingLifes, coins, score, chunkId); }
	public void TutorialRetry(int score, string chunkId) { Record("TutorialRetry", score, chunkId); }
	/// <summary>
	/// Reads missionSet.Data.name. A null mission set, or a null Data, throws here instead of
	/// logging.
	/// </summary>
	public void MissionSetCompleted(MissionSet missionSet) { Record("MissionSetCompleted", missionSet.Data.name); }
	public void ReviveUsed() { Record("ReviveUsed"); }
	public void TryPurchaseItem(string source, StoreItemData item) { Record("TryPurchaseItem", source, item.name); }
	public void ItemPurchased(string source, StoreItemData item) { Record("ItemPurchased", source, item.name); }
	/// <summary>
	/// The BuyResult is logged by its enum name, for example "FailedIAPCancelled".
	/// </summary>
	public void PurchasedFail(string source, StoreItemData item, StoreManager.BuyResult result, string reason) { Record("PurchasedFail", source, item.name, result, reason); }
	public void PurchaseCancel(string source, StoreItemData item) { Record("PurchaseCancel", source, item.name); }
	public void ShowReviewPopup() { Record("ShowReviewPopup"); }
	public void LikeAppSelected() { Record("LikeAppSelected"); }
	public void DontLikeAppSelected() { Record("DontLikeAppSelected"); }
	public void ReviewAppSelected() { Record("ReviewAppSelected"); }
	public void ReviewLaterSelected() { Record("ReviewLaterSelected"); }
	public void CancelReviewSelected() { Record("CancelReviewSelected"); }
	public void BackToAppAfterReview() { Record("BackToAppAfterReview"); }
	public void ShowScoreConflictPopup() { Record("ShowScoreConflictPopup"); }
	public void UserSocialTryAuthenticate(string where) { Record("UserSocialTryAuthenticate", where); }
	public void UserSocialAuthenticated(bool success, string where) { Record("UserSocialAuthenticated", success, where); }
	public void UserSocialLogout() { Record("UserSocialLogout"); }
	public void UserSocialTryInviteFriends(string where) { Record("UserSocialTryInviteFriends", where); }
	public void UserSocialFriendsInviteCanceled(string where) { Record("UserSocialFriendsInviteCanceled", where); }
	public void UserSocialFriendsInvited(int count, string where) { Record("UserSocialFriendsInvited", count, where); }
}
