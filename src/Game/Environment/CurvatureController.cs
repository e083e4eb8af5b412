/*
 * Drives a global curved-world shader effect. LateUpdate toggles shader keywords and publishes
 * distortion values and the source transform's matrices as shader globals. Update scales the speed
 * of enabled animation states by how fast the source moves along z. The effect also runs in the
 * editor when edit mode is allowed.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CurvatureController : Singleton<CurvatureController> {
	
	[SerializeField]
	[Range(-10f, 10f)]
	private float _horizontalDistortion;
	
	[SerializeField]
	[Range(-10f, 10f)]
	private float _verticalDistortion;

	[SerializeField]
	private Transform _curveSourceTransform;

	[SerializeField]
	private bool _activeInEditMode;
	
	[SerializeField]
	private float _animationBaseSpeed = 10f;
	
	/// <summary>
	/// This is the multiplier last computed in Update, and PlayAnimationClip also scales its
	/// cross-fade time by it.
	/// </summary>
	private float _animSpeed = 1f;

	public void PlayAnimationClip(AnimationClip clip) {
		animation.CrossFade(clip.name, 0.5f * clip.length * _animSpeed);
	}
	
	private bool _shaderEnabled;
	
	private Vector3 _lastSourcePosition;
	
	private void OnEnable() {
		if (_curveSourceTransform != null) {
			_lastSourcePosition = _curveSourceTransform.position;
		}
	}
	
	void Update() {
		float delta;
		// Returning on zero deltaTime keeps the speed division below from dividing by zero.
		if (_curveSourceTransform == null || Time.deltaTime == 0f) {
			return;
		}

		Vector3 sourcePosition = _curveSourceTransform.position;
		delta = Mathf.Abs(sourcePosition.z - _lastSourcePosition.z);
		
		// For example, moving 0.5 units in z over 0.05 s gives 10 units per second, and dividing
		// by a base speed of 10 yields a speed of 1.
		_animSpeed = (delta / Time.deltaTime / _animationBaseSpeed);

		foreach (AnimationState state in animation) {
				if(state.enabled)
				state.speed = _animSpeed;
		}
		
		
		_lastSourcePosition = _curveSourceTransform.position;
	}
	
	private void LateUpdate() {
		// Outside play mode the effect is switched off unless _activeInEditMode is set.
		if (!_activeInEditMode && !Application.isPlaying) {
			DisableShader();
			return;
		} else {
			EnableShader();
		}
		
		// The inspector range of -10 to 10 becomes -0.01 to 0.01 for the shaders.
		Shader.SetGlobalFloat("_HorizontalDistortion", _horizontalDistortion / 1000);
		Shader.SetGlobalFloat("_VerticalDistortion", _verticalDistortion / 1000);
		
		if (_curveSourceTransform != null) {
			Shader.SetGlobalMatrix("_CurvatureMV", _curveSourceTransform.worldToLocalMatrix);
			Shader.SetGlobalMatrix("_CurvatureI_MV", _curveSourceTransform.localToWorldMatrix);
		}
	}

	
	private void EnableShader() {
		// _shaderEnabled caches the keyword state, so keywords change only on transitions.
		if (_shaderEnabled) {
			return;
		}
		
		Shader.EnableKeyword("CURVATURE_ENABLED");
		Shader.DisableKeyword("CURVATURE_DISABLED");
		
		_shaderEnabled = true;
	}
	
	private void DisableShader() {
		if (!_shaderEnabled) {
			return;
		}
		
		Shader.DisableKeyword("CURVATURE_ENABLED");
		Shader.EnableKeyword("CURVATURE_DISABLED");
		
		_shaderEnabled = false;
	}
	
	private void OnDisable() {
		DisableShader();
	}
}
