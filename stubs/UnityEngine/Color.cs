// Stand-in for the Unity engine: colours.
namespace UnityEngine
{
	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public Color(float r, float g, float b) : this(r, g, b, 1f)
		{
		}

		public static Color white => new Color(1f, 1f, 1f);
		public static Color clear => new Color(0f, 0f, 0f, 0f);
		public static Color red => new Color(1f, 0f, 0f);
		public static Color green => new Color(0f, 1f, 0f);
		public static Color blue => new Color(0f, 0f, 1f);
		public static Color yellow => new Color(1f, 0.92156863f, 0.015686275f);
		public static Color gray => new Color(0.5f, 0.5f, 0.5f);

		public static Color Lerp(Color x, Color y, float t)
		{
			t = Mathf.Clamp01(t);
			return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
		}

		public static implicit operator Color32(Color c) => new Color32(Byte(c.r), Byte(c.g), Byte(c.b), Byte(c.a));
		public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
		static byte Byte(float f) => (byte)Mathf.Round(Mathf.Clamp01(f) * 255f);
	}

	public struct Color32
	{
		public byte r, g, b, a;

		public Color32(byte r, byte g, byte b, byte a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
	}
}
