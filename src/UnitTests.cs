/*
 * Self-check of EventManager run on Start: it attaches handlers for A and B, sends one of each,
 * detaches B, then sends both again. It passes only if A was counted twice and B once, showing
 * that detaching stops delivery; otherwise a UnityException is thrown.
 */
using UnityEngine;

public partial class UnitTests : MonoBehaviour 
{
	void Start () 
    {
        EventTests tests = new EventTests();
        tests.RunTests();
	}

    partial class EventTests
    {
        private int _a = 0;
        private int _b = 0;

        public void RunTests()
        {
            EventManager.Attach<A>(OnA);
            EventManager.Attach<B>(OnB);

            EventManager.Send(new B());
            EventManager.Send(new A());

            EventManager.Detach<B>(OnB);

            EventManager.Send(new B());
            EventManager.Send(new A());

            if (_a == 2 && _b == 1)
            {
                DebugWrapper.Log("Event success!");
            }
            else
            {
                throw new UnityException("Event testing went bad");
            }
            
        }

        private void OnA(A evnt)
        {
            _a++;
        }

        private void OnB(B evnt)
        {
            _b++;
        }
    }
}
