/*
 * Activates the first progress objects and hides the rest; progress 2 shows two.
 */
using UnityEngine;

public class ObjectProgressBar : MonoBehaviour
{
	[SerializeField]
	private GameObject[] _countObjects;

	public void SetProgress(int progress)
	{
		for(int i = 0; i < _countObjects.Length; i++)
		{
			_countObjects[i].SetActive(i < progress);
		}
	}
}
