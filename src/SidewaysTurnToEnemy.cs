/*
 * Thrusts sideways relative to the ship, to the right when the caller's angle to the enemy is
 * negative and to the left otherwise, and reports the leading angle to the target.
 */
using System;
using UnityEngine;

public class SidewaysTurnToEnemy : ShipMovementState
{
    public SidewaysTurnToEnemy(ShipMovementState nextState,
        Func<CompletionEvalData, bool> completionDelegate)
        : base(nextState, completionDelegate)
    {
    }

    public override void Update(Ship owner, Ship target, float relativeAngleToEnemy, float distanceToEnemy)
    {
        // An angle of exactly 0 falls into the left branch.
        if (relativeAngleToEnemy < 0)
        {
            m_relativeDirection = Vector3.right;
        }
        else
        {
            m_relativeDirection = Vector3.left;
        }

        m_relativeAngle = CalculateRelativeAngleToTargetLeading(owner, target);
        base.Update(owner, target, relativeAngleToEnemy, distanceToEnemy);
    }
}
