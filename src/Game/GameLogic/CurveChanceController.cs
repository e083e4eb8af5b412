/*
 * Singleton that grants enable requests with a probability read from a curve over the time elapsed
 * since the run started or since the last granted request.
 */
using UnityEngine;

public class CurveChanceController : Singleton<CurveChanceController>
{
	public bool RequestChildEnable()
	{
		 // For example, a curve value of 0.3 grants about 30 percent of requests, and a value of 1
		 // or more grants every request; each grant restarts the clock.
		 bool enable = Random.Range( 0f , 1f ) <= _chanceCurve.Evaluate( _elapsedTime );
		if( enable )
		{
			_elapsedTime = 0;
		}
		return enable;
	}
	
	
	public void OnRunStart()
	{
		_started = true;
	}
	
	private void Update()
	{
		if( _started == true )
		{
			_elapsedTime += GameTime.DeltaTime;	
		}
	}
	
	
	[SerializeField]
	private AnimationCurve _chanceCurve;
	
	private float _elapsedTime;
	private bool _started;
}
