/// <summary>
/// Each update requests Vector3.up as the relative direction and the angle toward the target,
/// recomputed on every call, then runs the base update; the constructor only forwards its
/// arguments.
/// </summary>
public class ForwardTurnToEnemy : ShipMovementState
{
    public ForwardTurnToEnemy(ShipMovementState nextState, System.Func<CompletionEvalData, bool> completionDelegate) : base(nextState, completionDelegate)
    {
    }

    public override void Update(Ship owner, Ship target, float relativeAngleToEnemy, float distanceToEnemy)
    {
        m_relativeDirection = UnityEngine.Vector3.up;

        m_relativeAngle = CalculateRelativeAngleToTarget(owner, target);
        base.Update(owner, target, relativeAngleToEnemy, distanceToEnemy);
    }
}
