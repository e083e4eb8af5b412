using UnityEngine;

/// <summary>
/// Shows an object for a moment (a screen flash).
/// </summary>
public class GameObjectToggle : MonoBehaviour
{
	[SerializeField] private GameObject _target;
	[SerializeField] private float _duration = 0.2f;

	public void EnableGameObject()
	{
		_target.SetActive(true);
		CancelInvoke("DisableGameObject");
		Invoke("DisableGameObject", _duration);
	}

	private void DisableGameObject()
	{
		_target.SetActive(false);
	}
}
