/*
 * Level segment that measures its own bounds in local space on Awake and exposes the connector
 * points, the player speed range and the repeat flag. Because of ExecuteInEditMode, Awake and the
 * bounds computation also run in the editor. When no connectors are set, Awake adds one at the far
 * z end of the bounds.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LevelChunk : MonoBehaviour {
	
	[SerializeField]
	private Transform[] _connectors;

	[SerializeField]
	private bool _canRepeat = true;

	[SerializeField]
	[Range(0f, 50f)]
	private float _minPlayerSpeed;

	[SerializeField]
	[Range(0f, 50f)]
	private float _maxPlayerSpeed;
	
	private Bounds _localBounds;
	
	public Transform[] Connectors {
		get {
			return _connectors;
		}
	}
	
	/// <summary>
	/// Zero extents mean Awake has not yet filled the bounds, so reading before then throws.
	/// </summary>
	public Bounds LocalBounds {
		get {
			if (_localBounds.extents == Vector3.zero) {
				throw new UnityException("Invalid chunk local bounds");
			}
			return _localBounds;
		}
	}

	public float MaxPlayerSpeed {
		get {
			return _maxPlayerSpeed;
		}
	}
	
	public float MinPlayerSpeed {
		get {
			return _minPlayerSpeed;
		}
	}

	/// <summary>
	/// Chunk length along z, for example 30 when the bounds run from z 0 to z 30.
	/// </summary>
	public float Distance {
		get { return LocalBounds.size.z; }
	}

	public bool CanRepeat {
		get { return _canRepeat; }
	}
		
	void Awake() {
		_localBounds = ComputeBounds(true);
		
		if (_connectors == null || _connectors.Length == 0) {
			GameObject extremity = new GameObject("Connector01");
			extremity.transform.parent = transform;		
			// The default connector sits on the chunk's local axis at the far z edge of the
			// bounds.
			extremity.transform.localPosition = new Vector3(0, 0, _localBounds.size.z);
			_connectors = new Transform[1];
			_connectors[0] = extremity.transform;
		}
	}
	
	/// <summary>
	/// Draws the bounds in magenta in chunk space, then a sphere and a one-unit forward line at
	/// each connector in that connector's space.
	/// </summary>
	void OnDrawGizmosSelected() {
		Gizmos.color = Color.magenta;
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.DrawWireCube(_localBounds.center, _localBounds.size);
	
		Gizmos.color = Color.green * Color.gray;
		
		foreach (Transform ext in _connectors) {
			Gizmos.matrix = ext.localToWorldMatrix;
			Gizmos.DrawSphere(Vector3.zero, 0.1f);
			Gizmos.DrawLine(Vector3.zero, Vector3.forward);
		}
	}
	
	/// <summary>
	/// Draws a thin black slab just below y 0 that matches the bounds' x and z footprint.
	/// </summary>
	void OnDrawGizmos2() {
		Gizmos.color = Color.black;
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.DrawWireCube(new Vector3(_localBounds.center.x, -0.1f, _localBounds.center.z), new Vector3(_localBounds.size.x, 0.05f, _localBounds.size.z));
	}

	
	/// <summary>
	/// Collider bounds are in world space, so the chunk is moved to the origin with no rotation
	/// while they are gathered, making them match local space; position and rotation are then
	/// restored, but scale is not reset.
	/// </summary>
	Bounds ComputeBounds(bool includeConnectors) {
		Vector3 p = transform.position;
		Quaternion r = transform.rotation;
		transform.position = Vector3.zero;
		transform.rotation = Quaternion.identity;
		
		Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
		
		Collider[] colliders = gameObject.GetComponentsInChildren<Collider>(true);
		if (colliders != null && colliders.Length > 0) {
			// Seeding from the first collider keeps the zero-size box at the origin out of the
			// union; with no colliders that box is the starting point.
			bounds = colliders[0].bounds;
			for (int i = 1; i < colliders.Length; i++) {
				bounds.Encapsulate(colliders[i].bounds);
			}
		}
		
		// Forces the bounds to reach a height of 10 whatever the colliders cover.
		bounds.Encapsulate(new Vector3(0, 10, 0));
		
		if (includeConnectors) {
			foreach (Transform ext in _connectors) {
				bounds.Encapsulate(ext.position);
			}
		}
		
		
		transform.position = p;
		transform.rotation = r;
		
		return bounds;
	}
}
