using UnityEngine;

/// <summary>
/// Tutorial hints: the try-again message when a tutorial chunk is replayed.
/// </summary>
public class TutorialController : MonoBehaviour
{
	[SerializeField] private GameObject _tryAgainMessage;
	[SerializeField] private float _messageTime = 2f;

	public void ShowTryAgainMessage()
	{
		_tryAgainMessage.SetActive(true);
		CancelInvoke("EndAll");
		Invoke("EndAll", _messageTime);
	}

	public void EndAll()
	{
		CancelInvoke("EndAll");
		foreach (Transform hint in transform)
			hint.gameObject.SetActive(false);
	}
}
