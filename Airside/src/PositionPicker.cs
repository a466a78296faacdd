using UnityEngine;

/// <summary>
/// Picks random points on the XZ bounding rectangle of the mesh's local vertices, not on the mesh
/// surface itself.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
public class PositionPicker : MonoBehaviour {

	private bool _isDone;
	private Vector2 _maxPos;
	private Vector2 _minPos;

	//Grabs a valid random vector2 from provided mesh dimensions
	public Vector3 GetRandomPosition()
	{
		if(!_isDone)
		{
			SetUp();
		}
		
		// Local y is always 0. The bounds are cached from the first call onward, so later mesh
		// changes are ignored.
		var local = new Vector3(Random.Range(_minPos.x,_maxPos.x),0,Random.Range(_minPos.y,_maxPos.y));
		return transform.TransformPoint(local);
	}

	//Initially sets up mesh dimensions only once
	private void SetUp()
	{
		_isDone = true;

		//Get mesh component
		var mesh = GetComponent<MeshFilter>().mesh;
		//Get Vertices
		var vertices = mesh.vertices;

		//Initializing values
		if(vertices.Length > 0)
		{
			// Bounds start from the first vertex. With no vertices, both stay at zero and every
			// point is the local origin.
			_minPos.x = vertices[0].x;
			_minPos.y = vertices[0].z;
			_maxPos.x = vertices[0].x;
			_maxPos.y = vertices[0].z;
		}

		//Loop through vertices and set max/min positions
		for (int i = 0; i < vertices.Length; ++i)
		{
			//Check if X out of bounds
			if (vertices[i].x < _minPos.x)
			{
				_minPos.x = vertices[i].x;
			}
			if (vertices[i].x > _maxPos.x)
			{
				_maxPos.x = vertices[i].x;
			}

			//Check if Y out of bounds
			if (vertices[i].z < _minPos.y)
			{
				_minPos.y = vertices[i].z;
			}
			if (vertices[i].z > _maxPos.y)
			{
				_maxPos.y = vertices[i].z;
			}
		}
	}
}
