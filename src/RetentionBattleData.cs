/// <summary>
/// One retention battle as listed in the login answer's retention array.
/// </summary>
public class RetentionBattleData
{
	public bool result;
	public string blueprint;
	public int slot;
	public int rewardMoney;
	public int rewardXP;
}
