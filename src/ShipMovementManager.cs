/*
 * Chooses and runs the ship's movement states. AddState registers each state with an angle window
 * and a distance window. ChangeState exits the current state, collects every state whose windows
 * hold the absolute angle and the distance (bounds included) except the state from two picks back,
 * and enters one of them at random. Update advances a completed state either to its chained
 * nextState or to a fresh random pick, then updates the current state and checks again. The
 * requested direction and angle pass through the current state's output, or zero when there is
 * none.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShipMovementManager
{
    /// <summary>
    /// All bounds are inclusive, and the angle bounds are compared against the absolute angle, so a
    /// window of 0..45 also covers -30 degrees.
    /// </summary>
    private class StateItem
    {
        public float minAngle;
        public float maxAngle;
        public float minDistance;
        public float maxDistance;
        public ShipMovementState state;
    }

    private ShipMovementState m_currentState;
    /// <summary>
    /// The last two picks form the history. Picking A and then A again is allowed, but the pick
    /// after that cannot be A, and a run of A, B, A is ruled out too.
    /// </summary>
    private ShipMovementState m_lastState;
    private ShipMovementState m_beforeLastState;
    private List<StateItem> m_states = new List<StateItem>();

    public ShipMovementManager()
    {
    }

    public void ChangeState(float relativeAngleToEnemy, float distanceToEnemy)
    {
        if (m_currentState != null)
        {
            m_currentState.Exit();
        }

        float absRelativeAngleToEnemy = Mathf.Abs(relativeAngleToEnemy);
        List<ShipMovementState> possibleStates = new List<ShipMovementState>();
        foreach (StateItem si in m_states)
        {
            if (absRelativeAngleToEnemy >= si.minAngle
                && absRelativeAngleToEnemy <= si.maxAngle
                && distanceToEnemy >= si.minDistance
                && distanceToEnemy <= si.maxDistance
                && si.state != m_beforeLastState)
            {
                possibleStates.Add(si.state);
            }
        }

        // When no window matches, m_currentState still holds the state just exited, and the
        // history is left unchanged.
        if (possibleStates.Count > 0)
        {
            // The integer Random.Range excludes its maximum, so any listed state can be chosen; a
            // state added twice appears twice and is twice as likely.
            m_currentState = possibleStates[Random.Range(0, possibleStates.Count)];
            m_currentState.Enter();

            m_beforeLastState = m_lastState;
            m_lastState = m_currentState;
        }
    }

    public void AddState(float minAngle, float maxAngle, float minDistance, float maxDistance, ShipMovementState state)
    {
        // Windows may overlap, and every matching entry becomes a candidate.
        m_states.Add(new StateItem() { maxAngle = maxAngle, minAngle = minAngle, maxDistance = maxDistance, minDistance = minDistance, state = state });
    }

    public void Update(Ship owner, Ship target, float relativeAngleToEnemy, float distanceToEnemy)
    {
        if (m_currentState != null && m_currentState.isComplete)
        {
            if (m_currentState.nextState == null)
            {
                ChangeState(relativeAngleToEnemy, distanceToEnemy);
            }
            else
            {
                // A chained next state is switched to directly, without updating the history.
                m_currentState.Exit();
                m_currentState = m_currentState.nextState;
                m_currentState.Enter();
            }
        }

        if (m_currentState != null)
        {
            m_currentState.Update(owner, target, relativeAngleToEnemy, distanceToEnemy);
            // Checked again right after the update, so a replacement is picked in the same frame.
            // A chained next state is switched to at the start of the next update.
            if(m_currentState.isComplete && m_currentState.nextState == null)
            {
                ChangeState(relativeAngleToEnemy, distanceToEnemy);
            }
        }
        else
        {
             // With no current state yet, the first update only picks a state; that state is
             // updated on the next call.
             ChangeState(relativeAngleToEnemy, distanceToEnemy);
        }
    }

    /// <summary>
    /// Without a current state these return a zero direction and an angle of 0.
    /// </summary>
    public Vector2 requestedRelativeDirection { get { return m_currentState != null ? m_currentState.relativeDirection : Vector2.zero; } }
    public float requestedRelativeAngle { get { return m_currentState != null ? m_currentState.relativeAngle : 0; } }

    public override string ToString()
    {
        // The string "null" is returned when no state is running.
        return m_currentState != null ? m_currentState.ToString() : "null";
    }
}
