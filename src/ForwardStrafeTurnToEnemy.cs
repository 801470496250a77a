/// <summary>
/// Each update takes the relative direction from the base RelativeVector for this owner and target,
/// recomputes the angle toward the target, then hands over to the base update.
/// </summary>
public class ForwardStrafeTurnToEnemy : ShipMovementState
{
    public ForwardStrafeTurnToEnemy(ShipMovementState nextState, System.Func<CompletionEvalData, bool> completionDelegate) : base(nextState, completionDelegate)
    {
    }

    public override void Update(Ship owner, Ship target, float relativeAngleToEnemy, float distanceToEnemy)
    {
        m_relativeDirection = RelativeVector(owner, target);
        m_relativeAngle = CalculateRelativeAngleToTarget(owner, target);
        base.Update(owner, target, relativeAngleToEnemy, distanceToEnemy);
    }
}
