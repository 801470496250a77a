/// <summary>
/// Each update requests Vector3.up as the relative direction and the angle toward the target plus
/// 180 degrees, so the ship is asked to face directly away; the Enter override only calls the base.
/// </summary>
public class ForwardAwayFromEnemy : ShipMovementState
{
    public ForwardAwayFromEnemy(ShipMovementState nextState, System.Func<CompletionEvalData, bool> completionDelegate) : base(nextState, completionDelegate)
    {
    }

    public override void Update(Ship owner, Ship target, float relativeAngleToEnemy, float distanceToEnemy)
    {
        m_relativeDirection = UnityEngine.Vector3.up;
        m_relativeAngle = CalculateRelativeAngleToTarget(owner, target) + 180;
        base.Update(owner, target, relativeAngleToEnemy, distanceToEnemy);
    }

    public override void Enter()
    {
        base.Enter();
    }
}
