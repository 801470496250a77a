/*
 * Thrusts against the ship's current velocity to brake, and reports the direct angle to the target
 * without leading.
 */
using System;
using UnityEngine;

public class StopTurnToEnemy : ShipMovementState
{
    public StopTurnToEnemy(ShipMovementState nextState,
        Func<CompletionEvalData, bool> completionDelegate)
        : base(nextState, completionDelegate)
    {
    }

    public override void Update(Ship owner, Ship target, float relativeAngleToEnemy, float distanceToEnemy)
    {
        m_relativeAngle = CalculateRelativeAngleToTarget(owner, target);
        // A ship at rest gets a zero direction, so it is given no thrust.
        m_relativeDirection = InverseVelocityVector(owner);

        base.Update(owner, target, relativeAngleToEnemy, distanceToEnemy);
    }
}
