/*
 * Shows a newly unlocked ship blueprint with its cached ship sprite and localized name, and
 * records that name in PlayerPrefs under NewShip. blueprint must be set before Start runs. Close
 * unloads the sprite before the base close.
 */
namespace UI.Popup {

	using UnityEngine;
	using UnityEngine.UI;

	public class BlueprintUnlockPopup : Popup {

		[SerializeField] private Text m_shipnameText;
		[SerializeField] private Image m_shipimage;


		public Data.Blueprint blueprint;

		public const string UNLOCKED_MESSAGE = "Unlocked: ";

		public Image IconImage { get { return m_shipimage; } }

		public Text TitleText { get { return m_shipnameText; } }

		void Start(){
			m_shipimage.sprite = ShipSpriteCache.Load("ShipGraphics/"+blueprint.name, null, m_shipimage);

			m_shipnameText.text = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(blueprint.bpName);

			PlayerPrefs.SetString( "NewShip", blueprint.bpName );
		}

		public override void Close()
		{
			ShipSpriteCache.UnloadSprite(m_shipimage.sprite);

			base.Close ();
		}
	}
}
