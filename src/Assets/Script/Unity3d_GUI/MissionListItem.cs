/*
 * Shows one mission as a list row. A completed mission gets the done icon, plain text, and a
 * half-transparent label and background. An open mission gets the pending icon with its progress
 * text appended.
 */
using UnityEngine;


public class MissionListItem : MonoBehaviour
{
	[SerializeField]
	private UISprite _iconComplete;

	[SerializeField]
	private UISprite _iconNotComplete;

	[SerializeField]
	private UILabel _descriptionLabel;

	[SerializeField]
	private UISprite _background;

	public void SetMission(IMission mission)
	{
		// A null mission leaves the row exactly as it was.
		if (mission != null) {
			if (mission.IsCompleted) {
				_iconComplete.gameObject.SetActive(true);
				_iconNotComplete.gameObject.SetActive(false);
				_descriptionLabel.text = mission.MissionData.Text;
				_descriptionLabel.color = new Color(0.16f, 0.16f, 0.16f, 0.5f);
				_background.color = new Color(_background.color.r, _background.color.g, _background.color.b, 0.5f);
			} else {
				_iconComplete.gameObject.SetActive(false);
				_iconNotComplete.gameObject.SetActive(true);
				_descriptionLabel.text = mission.MissionData.Text + ". " + mission.ProgressText + string.Empty;
			}
		}
	}
}
