/// <summary>
/// Each update requests Vector3.up as the relative direction and the angle toward the target before
/// the base update; the constructor passes the next state and completion delegate straight to the
/// base.
/// </summary>
public class ForwardTurnToEnemyUntilAtRange : ShipMovementState
{
    public ForwardTurnToEnemyUntilAtRange(ShipMovementState nextState, System.Func<CompletionEvalData, bool> completionDelegate) : base(nextState, completionDelegate)
    {
    }

    public override void Update(Ship owner, Ship target, float relativeAngleToEnemy, float distanceToEnemy)
    {
        m_relativeDirection = UnityEngine.Vector3.up;

        m_relativeAngle = CalculateRelativeAngleToTarget(owner, target);
        base.Update(owner, target, relativeAngleToEnemy, distanceToEnemy);
    }
}
