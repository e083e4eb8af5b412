/*
 * Rotates this transform toward a target light's rotation after the run starts, using a curve over
 * elapsed time as the slerp factor, and stops once time passes the curve's last key.
 */
using UnityEngine;

public class CharacterLight : MonoBehaviour 
{
	[SerializeField]
	private Transform _targetLight;
	
	[SerializeField]
	private AnimationCurve _interpolationCurve;
	
	private bool _start;
	private float _curveTime;
	
	private void Start ()
	{
		_start = false;
	}
	
	public void OnRunStart () 
	{
		_start = true;
		_curveTime = 0;
	}
	
	private void Update () 
	{
		if( _start == true )
		{
			transform.rotation = Quaternion.Slerp( transform.rotation, _targetLight.rotation, _interpolationCurve.Evaluate( _curveTime ) );
			_curveTime += Time.deltaTime;
			// The run ends after the time of the last key, so the curve's length sets the duration
			// of the blend.
			if( _curveTime > _interpolationCurve.keys[_interpolationCurve.length - 1].time )
			{
				_start = false;
			}
		}
	}
}
