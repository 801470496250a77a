/*
 * Fills the pre-battle screen with each side's ship picture, localized ship name and player name.
 * The ship pictures come from ShipSpriteCache, and the object hands them back to the cache when it
 * is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;

public class BattleIntro : NonPersistentSingleton<BattleIntro>
{
	[SerializeField]
	private Image m_enemyShipImage;

	[SerializeField]
	private Text m_enemyShipText;

	[SerializeField]
	private Image m_playerShipImage;

	[SerializeField]
	private Text m_playerShipText;

	[SerializeField]
	private Text m_enemyNameText;

	[SerializeField]
	private Text m_playerNameText;

	public void Init(string enemyShipSprite, string enemyShip, string playerShipSprite, string playerShip, string enemyName, string playerName)
	{
		// The sprite argument is a path under ShipGraphics/, and the image it is shown on is
		// passed along with it.
		m_enemyShipImage.sprite = ShipSpriteCache.Load("ShipGraphics/" + enemyShipSprite, null, m_enemyShipImage);
		m_playerShipImage.sprite = ShipSpriteCache.Load("ShipGraphics/" + playerShipSprite, null, m_playerShipImage);
		m_enemyShipText.text = ShipName(enemyShip);
		m_playerShipText.text = ShipName(playerShip);
		m_enemyNameText.text = enemyName;
		m_playerNameText.text = playerName;
	}

	private string ShipName(string blueprintId)
	{
		// Turns the blueprint id into its bpName key, then asks the localizer for that key's
		// display text.
		return Localizer.Instance.Convert(Data.BlueprintDatabase.Instance.GetBlueprint(blueprintId).bpName);
	}

	/// <summary>
	/// Hands back to the cache the two sprites that the images hold, which Init set.
	/// </summary>
	private void OnDestroy()
	{
		ShipSpriteCache.UnloadSprite(m_enemyShipImage.sprite);
		ShipSpriteCache.UnloadSprite(m_playerShipImage.sprite);
	}
}
