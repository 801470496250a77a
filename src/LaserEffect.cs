using UnityEngine;

/// <summary>
/// A beam one unit long along its local up axis, stretched between two points.
/// </summary>
public class LaserEffect : Effect
{
	public void SetPoints(Vector3 start, Vector3 end)
	{
		Vector3 line = end - start;
		transform.position = (start + end) * 0.5f;
		transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(line.y, line.x) * Mathf.Rad2Deg - 90f);
		transform.localScale = new Vector3(transform.localScale.x, line.magnitude, 1);
	}
}
