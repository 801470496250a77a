/*
 * Zero-pads text on the left to length; longer text is kept whole.
 */
namespace Utils
{
	public static class StringUtil
	{
		public static string WrapZeroFront(string text, int length)
		{
			return text.PadLeft(length, '0');
		}
	}
}
