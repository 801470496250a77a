/*
 * Integer grid coordinate with component-wise arithmetic against another IntVector2, an int or a
 * float. Each operator copies the left operand into a new instance before changing it, so neither
 * argument is modified. Float operators floor their results to get back to integers.
 */
using UnityEngine;

/// <summary>
/// Class id containing an x,y integer grid id
/// As well as some helpful functions.
/// </summary>
[System.Serializable]
public class IntVector2{

	public int x;
	public int y;

	public IntVector2(){
		x = 0;
		y = 0;
	}

	public IntVector2(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	/// <summary>
	/// Converts to a float Vector2 first, so (3,4) gives 25f.
	/// </summary>
	public float sqrMagnitude{
		get{
			return new Vector2(x, y).sqrMagnitude;
		}
	}


	public override string ToString ()
	{
		return "x: " + x + " y: " + y;	
	}

	internal Vector2 ToVector2()
	{
		return new Vector2(x, y);
	}

	//Operators

	public static IntVector2 operator + (IntVector2 a, IntVector2 b){
		IntVector2 output = new IntVector2(a.x, a.y);
		output.x += b.x;
		output.y += b.y;
		return output;
	}
	public static IntVector2 operator - (IntVector2 a, IntVector2 b){
		IntVector2 output = new IntVector2(a.x, a.y);
		output.x -= b.x;
		output.y -= b.y;
		return output;
	}
	public static IntVector2 operator * (IntVector2 a, IntVector2 b){
		IntVector2 output = new IntVector2(a.x, a.y);
		output.x = output.x * b.x;
		output.y = output.y * b.y;
		return output;
	}
	/// <summary>
	/// Integer division truncates toward zero, so (7,-7)/(2,2) gives (3,-3). A zero component in b
	/// throws DivideByZeroException.
	/// </summary>
	public static IntVector2 operator / (IntVector2 a, IntVector2 b){
		IntVector2 output = new IntVector2(a.x, a.y);
		output.x = output.x / b.x;
		output.y = output.y / b.y;
		return output;
	}
	public static IntVector2 operator * (IntVector2 a, int b){
		IntVector2 output = new IntVector2(a.x, a.y);
		output.x = output.x * b;
		output.y = output.y * b;
		return output;
	}
	/// <summary>
	/// Truncates like the vector form, and b of zero throws.
	/// </summary>
	public static IntVector2 operator / (IntVector2 a, int b){
		IntVector2 output = new IntVector2(a.x, a.y);
		output.x = output.x / b;
		output.y = output.y / b;
		return output;
	}
	/// <summary>
	/// Floors rather than truncates, so (3,-3)*0.5f gives (1,-2), unlike int division.
	/// </summary>
	public static IntVector2 operator * (IntVector2 a, float b){
		IntVector2 output = new IntVector2(a.x, a.y);
		output.x = Mathf.FloorToInt(output.x * b);
		output.y = Mathf.FloorToInt(output.y * b);
		return output;
	}
	/// <summary>
	/// Floors as well, so (5,-5)/2f gives (2,-3).
	/// </summary>
	public static IntVector2 operator / (IntVector2 a, float b){
		IntVector2 output = new IntVector2(a.x, a.y);
		output.x = Mathf.FloorToInt(output.x / b);
		output.y = Mathf.FloorToInt(output.y / b);
		return output;
	}
}
