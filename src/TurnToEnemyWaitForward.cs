/*
 * Thrusts forward once the ship is within 5 degrees of the target's predicted position. Until then
 * it brakes against its velocity, or, if braking is off, keeps the direction it already held.
 */
using System;
using UnityEngine;

public class TurnToEnemyWaitForward : ShipMovementState
{
    bool m_braking;

    public TurnToEnemyWaitForward(bool braking, ShipMovementState nextState, Func<CompletionEvalData, bool> completionDelegate)
        : base(nextState, completionDelegate)
    {
        m_braking = braking;
    }

    public override void Update(Ship owner, Ship target, float relativeAngleToEnemy, float distanceToEnemy)
    {
        // This reads the angle stored by the previous Update, because it is recomputed below;
        // Enter does not reset it, so the check lags one frame.
        if (Mathf.Abs(relativeAngle) < 5)
        {
            m_relativeDirection = Vector3.up;
        }
        else
        {
            if (m_braking)
            {
                m_relativeDirection = InverseVelocityVector(owner);
            }
        }

        m_relativeAngle = CalculateRelativeAngleToTargetLeading(owner, target);

        base.Update(owner, target, relativeAngleToEnemy, distanceToEnemy);
    }
}
