/*
 * Blob shadow that is placed each frame on the ground beneath a target, tilted to the surface
 * slope, and shrunk as the target rises above its starting height. Start records the initial scale
 * and ground distance that LateUpdate compares against, and DisableShadow stops the updates and
 * hides the renderer.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class BlobShadow : MonoBehaviour
{
	[SerializeField]
	private Transform _target;

	[SerializeField]
	private float _shadowResizeFactor = 1.5f;
	
	private float _initialScale = 1;
	private float _initialDistance;
	private Vector3 _scale = new Vector3();
	private bool _enabled;
	
	private void Start()
	{
		_initialScale = transform.localScale.x;
		_initialDistance = UpdateShadowPosition();
		_enabled = true;
	}
	
	private float UpdateShadowPosition()
	{		
		RaycastHit hitInfo;	
		// The ray starts one unit above the target and casts straight down against the player
		// collision mask.
		if ( Physics.Raycast ( _target.position + Vector3.up , - Vector3.up , out hitInfo , float.PositiveInfinity , RunnerUtil.PlayerCollisionMask ))
		{
			transform.position = new Vector3 ( hitInfo.point.x , hitInfo.point.y + 0.02f , hitInfo.point.z);
			transform.localRotation = Quaternion.identity;
			// Tilts around x by the angle between up and the surface normal, signed by the
			// normal's z, to follow slopes along the forward axis.
			transform.Rotate (Mathf.Sign(hitInfo.normal.z) * (Vector3.Angle(Vector3.up , hitInfo.normal)) , 0 , 0);
			return  hitInfo.distance;
		}
		// A miss returns 0, which LateUpdate treats as being at or below the initial height, so
		// the shadow shows at full size.
		return 0;
	}
	
	public void DisableShadow()
	{
		_enabled = false;
		renderer.enabled = false; 
	}
	void LateUpdate()
	{
		if ( _enabled == false )
			return;
		
		float distanceDelta = UpdateShadowPosition();
		if ( distanceDelta > _initialDistance)
		{
			// For example, an initial scale of 1, an initial distance of 1, a current distance of
			// 1.4 and a factor of 1.5 give 1 - 0.6 = 0.4; results below zero are clamped to 0.
			float scale = _initialScale - ((distanceDelta - _initialDistance)* _shadowResizeFactor);
			if (scale < 0)
				scale = 0;
			_scale.x = scale;
			_scale.y = scale;
			_scale.z = scale;
		}
		else
		{
			_scale.x = _initialScale;
			_scale.y = _initialScale;
			_scale.z = _initialScale;				
		}
		
		transform.localScale = _scale;
	}
	
	

}
