// One battle as BattleRecorder sums it up; its JSON is the battle "replay" the server rewards.
public class RecordData
{
	public string playerShip;
	public string enemyShip;
	public int modulesLost;
	public int slotsDestroyed;
	public int modulesKilled;
	public bool result;
	public int dr;
	public int tp;
	public float playerDPS;
	public float enemyDPS;
	public float playerSpeed;
	public float enemySpeed;
	public long playerMass;
	public long enemyMass;
	public long playerHP;
	public long enemyHP;
}
