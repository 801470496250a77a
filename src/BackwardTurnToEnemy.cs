/// <summary>
/// Each update sets the relative direction to Vector3.up while half the enemy distance exceeds
/// owner.maxRange, otherwise Vector3.down (with maxRange 10, distance 30 gives up and distance 16
/// gives down), sets the angle toward the target, then runs the base update.
/// </summary>
public class BackwardTurnToEnemy : ShipMovementState
{
    public BackwardTurnToEnemy(ShipMovementState nextState, System.Func<CompletionEvalData, bool> completionDelegate) : base(nextState, completionDelegate)
    {
    }

    public override void Update(Ship owner, Ship target, float relativeAngleToEnemy, float distanceToEnemy)
    {
        if(distanceToEnemy * .5f > owner.maxRange)
        {
            m_relativeDirection = UnityEngine.Vector3.up;
        }
        else
        {
            m_relativeDirection = UnityEngine.Vector3.down;
        }
        m_relativeAngle = CalculateRelativeAngleToTarget(owner, target);
        base.Update(owner, target, relativeAngleToEnemy, distanceToEnemy);
    }
}
