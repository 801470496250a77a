namespace Assets.Scripts.Effects
{
	/// <summary>
	/// A pooled particle effect, such as a projectile's smoke trail, kept alive by ResetLifetime while it is used.
	/// </summary>
	public class ParticleEffect : Effect
	{
	}
}
