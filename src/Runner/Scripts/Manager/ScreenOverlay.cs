/*
 * Fades a UITexture's alpha to 1 or to 0 over _fadeTime seconds in a coroutine. The returned
 * Coroutine can be yielded to wait for the fade to finish.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Full-screen overlay that fades the screen to black and back.
/// </summary>
public class ScreenOverlay : MonoBehaviour
{
	[SerializeField] private UITexture _overlay;
	[SerializeField] private float _fadeTime = 0.3f;

	public Color Color
	{
		get { return _overlay.color; }
		set { _overlay.color = value; }
	}

	public Coroutine FadeToBlack()
	{
		return StartCoroutine(Fade(1f));
	}

	public Coroutine FadeFromBlack()
	{
		return StartCoroutine(Fade(0f));
	}

	private IEnumerator Fade(float alpha)
	{
		_overlay.enabled = true;
		// The fade starts from the current alpha, so an interrupted fade continues from where it
		// was. It ends exactly on the target and hides the texture once it is fully transparent.
		float from = _overlay.alpha;
		for (float t = 0f; t < _fadeTime; t += Time.deltaTime)
		{
			_overlay.alpha = Mathf.Lerp(from, alpha, t / _fadeTime);
			yield return null;
		}
		_overlay.alpha = alpha;
		_overlay.enabled = alpha > 0f;
	}
}
