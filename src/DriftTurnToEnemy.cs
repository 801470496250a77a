/// <summary>
/// Each update requests a zero relative direction, so no movement is asked for, while the relative
/// angle is recomputed toward the target before the base update runs.
/// </summary>
public class DriftTurnToEnemy : ShipMovementState
{
    public DriftTurnToEnemy(ShipMovementState nextState, System.Func<CompletionEvalData, bool> completionDelegate) : base(nextState, completionDelegate)
    {
    }

    public override void Update(Ship owner, Ship target, float relativeAngleToEnemy, float distanceToEnemy)
    {
        m_relativeDirection = UnityEngine.Vector3.zero;

        m_relativeAngle = CalculateRelativeAngleToTarget(owner, target);
        base.Update(owner, target, relativeAngleToEnemy, distanceToEnemy);
    }
}
