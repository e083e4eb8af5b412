using System;

/// <summary>
/// The native rate-me dialogs: the option the player chose.
/// </summary>
public static class AppRater
{
	public static event Action<string> EventAppLikeOptionSelected;
	public static event Action<string> EventAppReviewOptionSelected;
}
