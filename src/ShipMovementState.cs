/*
 * Base for a chain of AI movement states. Each state sets a ship-local thrust direction and a
 * relative angle to the target, which the caller reads through the properties. A state is done
 * when any completion delegate returns true or a subclass calls Complete, and nextState names the
 * state that follows. Subclasses set direction and angle before calling base.Update, and Enter
 * resets the done flag and timer so a state can be used again.
 */
using System;
using UnityEngine;

public class ShipMovementState
{
    protected Vector2 m_relativeDirection;
    protected float m_relativeAngle;

    bool m_done;
    ShipMovementState m_nextState;
    Func<CompletionEvalData, bool> m_completeEvalMethod;

    /// <summary>
    /// Seconds since Enter, passed to the completion conditions as time.
    /// </summary>
    float m_time = 0;

    public class CompletionEvalData
    {
        public Ship owner;
        public Ship target;
        public float relativeAngleToTarget;
        public float distanceToTarget;
        public float time;
    }

    public ShipMovementState(ShipMovementState nextState,
        Func<CompletionEvalData, bool> completeEvalMethod)
    {
        m_completeEvalMethod = completeEvalMethod;
        m_nextState = nextState;
    }

    public virtual void Update(Ship owner, Ship target, float relativeAngleToEnemy, float distanceToEnemy)
    {
        m_time += Time.deltaTime;
        if (m_completeEvalMethod != null)
        {
            // GetInvocationList calls each combined condition on its own, so any single true
            // completes the state; invoking the delegate directly would return only the last
            // condition's result.
            foreach (Func<CompletionEvalData, bool> completionCondition in m_completeEvalMethod.GetInvocationList())
            {
                if (completionCondition(new CompletionEvalData()
                {
                    owner = owner,
                    target = target,
                    relativeAngleToTarget = relativeAngleToEnemy,
                    distanceToTarget = distanceToEnemy,
                    time = m_time
                }))
                {
                    // Update never clears m_done; it stays set until Enter.
                    m_done = true;
                }
            }
        }
    }

    public virtual void Enter()
    {
        m_done = false;
        m_time = 0;
    }

    public virtual void Exit()
    {
    }

    protected void Complete()
    {
        m_done = true;
    }

    public float CalculateRelativeAngleToTargetLeading(Ship a, Ship b)
    {
        var aForward = a.transform.up;
        // The target's predicted position is its position plus one second of its velocity.
        var directionToTargetFromSelf = b.transform.position + (Vector3)b.GetComponent<Rigidbody2D>().velocity - a.transform.position;

        // Atan2(cross, dot) gives the signed angle in radians, between -π and π, from forward to
        // the target, positive counterclockwise; the modulo leaves that range unchanged. For
        // example, forward (0,1) and direction (-1,0) give cross 1 and dot 0, so the result is 90
        // degrees.
        return Mathf.Atan2(aForward.x * (directionToTargetFromSelf).y - (directionToTargetFromSelf).x * aForward.y,
            aForward.x * (directionToTargetFromSelf).x + aForward.y * directionToTargetFromSelf.y)
            % (Mathf.PI * 2) * Mathf.Rad2Deg;
    }

    public float CalculateRelativeAngleToTarget(Ship a, Ship b)
    {
        var aForward = a.transform.up;
        var directionToTargetFromSelf = b.transform.position - a.transform.position;

        return Mathf.Atan2(aForward.x * (directionToTargetFromSelf).y - (directionToTargetFromSelf).x * aForward.y,
            aForward.x * (directionToTargetFromSelf).x + aForward.y * directionToTargetFromSelf.y)
            % (Mathf.PI * 2) * Mathf.Rad2Deg;
    }

    protected Vector2 InverseVelocityVector(Ship owner)
    {
        // A unit vector in local space pointing against the current velocity; a ship at rest gets
        // a zero vector.
        return -owner.transform.InverseTransformDirection(owner.GetComponent<Rigidbody2D>().velocity).normalized;
    }

    protected Vector2 RelativeVector(Ship owner, Ship target)
    {
        return owner.transform.InverseTransformDirection(target.transform.position - owner.transform.position).normalized;
    }

    public virtual bool isComplete
    {
        get
        {
            return m_done;
        }
    }

    public Vector2 relativeDirection
    {
        get
        {
            return m_relativeDirection;
        }
    }

    public float relativeAngle
    {
        get
        {
            return m_relativeAngle;
        }
    }

    public ShipMovementState nextState
    {
        get
        {
            return m_nextState;
        }
    }
}
