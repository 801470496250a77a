public partial class UnitTests
{
	partial class EventTests
	{
		/// <summary>
		/// Two distinct empty EventManager.IEvent types that carry no data.
		/// </summary>
		private class A : EventManager.IEvent
		{
		}

		private class B : EventManager.IEvent
		{
		}
	}
}
