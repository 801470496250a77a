/*
 * Plays a free-for-all battle as a timed UI sequence, then plays its rewards. Enabling the object
 * starts AnimateBattle. It clears the views and polls ServerManager until results arrive, then
 * sorts the player's entry to index 0 and fills each fleet's slots. It draws coloured target
 * markers and then reveals destroyed ships one at a time in random order. While doing this it
 * fills the kill and loss lists that AnimateResults later shows. The rewards button is made
 * interactable only at the end of AnimateBattle. ShowRewards then runs AnimateResults, which
 * updates PlayerData ships, currency and experience.
 */
using Data;
using Holoville.HOTween;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UI;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.Localization;

public class FFABattle : MonoBehaviour
{
    /// <summary>
    /// One destroyed ship to reveal, given by its index in the sorted replay list and its slot in
    /// that fleet's sorted ship list.
    /// </summary>
    private class ShipDestroyedEvent
    {
        public int fleetIndex;
        public int slot;
    }

    [SerializeField]
    private Color[] m_teamColors;
    [SerializeField]
    private GameObject m_battleUI;
    [SerializeField]
    private GameObject m_pickTargets;
    [SerializeField]
    private GameObject m_rewardsUI;
    [SerializeField]
    private GameObject m_perfectKills;
    [SerializeField]
    private GameObject m_perfectLosses;
    [SerializeField]
    private Text m_pickTargetsText;
    [SerializeField]
    private FFAFleetView[] m_fleetViews;
    [SerializeField]
    private Text[] m_fleetNames;
    [SerializeField]
    private RectTransform m_killsContainer;
    [SerializeField]
    private RectTransform m_lossesContainer;
    [SerializeField]
    private RectTransform[] m_fleetIconContainers;
    [SerializeField]
    private GameObject m_slotTemplate;
    [SerializeField]
    private GameObject m_hardRewardContainer;
    [SerializeField]
    private GameObject m_xpRewardContainer;
    [SerializeField]
    private Text m_hardRewardText;
    [SerializeField]
    private Button m_rewardsButton;
    [SerializeField]
    private Button m_seenRewardsButton;
    [SerializeField]
    private Image m_attackIconTemplate;
    [SerializeField]
    private ExperienceCounter m_experienceCounter;
    [SerializeField]
    private UI.Popup.Popup m_levelUpPopup;

  
    /// <summary>
    /// Ship names the player lost and destroyed. AnimateBattle fills them, Clear resets them, and
    /// AnimateResults reads them, so they carry state between the two coroutines.
    /// </summary>
    private List<string> m_playerLosses = new List<string>();
    private List<string> m_playerKills = new List<string>();

    public void OnEnable()
    {
        StartCoroutine(AnimateBattle());
    }

    public void OnDisable()
    {
        
    }

    IEnumerator AnimateBattle()
    {
        // Prepare
        Clear();
        m_rewardsButton.interactable = false;
        m_pickTargets.gameObject.SetActive(true);

        m_battleUI.gameObject.SetActive(true);
        m_rewardsUI.gameObject.SetActive(false);

        // Colour i marks fleet i here and also marks attacker i's target icons, so colours
        // identify fleets. The fixed count of 5 needs at least five icon containers and team
        // colours.
        for (int i = 0; i < 5; i++)
        {
            var img = m_fleetIconContainers[i].FindChild("Flag").GetComponent<Image>();
            img.color = m_teamColors[i];
        }

        // Wait for battle results
        m_pickTargetsText.text = Localizer.Instance.Convert("%FFA_PRE_BATTLE%");
        // Checked once per frame; nothing below runs until the server flags the results as
        // received.
        while (!ServerManager.Instance.ffaBattleResultsReceived)
        {
            yield return null;
        }

        yield return new WaitForSeconds(0.5f);

        // Sort data
        var data = ServerManager.Instance.ffaBattleResultData;
        // PlayerFirstSort moves the local player's replay to index 0, which later steps rely on:
        // fleet view 0, and losses counted only for i == 0. List.Sort is not stable, so the
        // opponents' relative order may change.
        data.replay.Sort(PlayerFirstSort);
        foreach (var player in data.replay)
        {
            // Highest requiredLevel first, so each fleet's top ship sits in slot 0, which gets its
            // own destroyed marker.
            player.ships.Sort(CommanderFirstSort);
        }

        // First show player fleet
        SetFleetData(0, data.replay[0], false);

        // Announce opponents
        m_pickTargetsText.text = Localizer.Instance.Convert("%FFA_PRE_BATTLE_OPPONENT%");
        // Opponents appear one by one, 1 to 2 seconds apart, with a counter; with five replays the
        // counter runs from 1/4 to 4/4.
        for (int i = 1; i < data.replay.Count; i++)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 2f));
            m_pickTargetsText.text = Localizer.Instance.Convert("%FFA_PRE_BATTLE_OPPONENT%\n" + i + "/" + (data.replay.Count - 1));
            SetFleetData(i, data.replay[i]);
        }
        yield return new WaitForSeconds(1f);

        // Lock selected target
        m_pickTargets.gameObject.SetActive(true);

        m_pickTargetsText.text = Localizer.Instance.Convert("%FFA_MESSAGE_WAIT%");
        yield return new WaitForSeconds(2f);

        m_pickTargetsText.text = Localizer.Instance.Convert("%FFA_MESSAGE_CHOOSE%");
        yield return new WaitForSeconds(2f);

        // Show self target
        m_pickTargets.gameObject.SetActive(false);
        yield return new WaitForSeconds(1.5f);

        // Show targets icons
        for (int i = 0; i < data.replay.Count; i++)
        {
            // For each attacker, the first fleet whose nickname matches attacker.target gets an
            // icon in the attacker's colour. With no match, no icon is added, but the 0.6 second
            // pause still happens.
            var attacker = data.replay[i];
            for (int j = 0; j < data.replay.Count; j++)
            {
                var defender = data.replay[j];
                if (defender.nickname.Equals(attacker.target))
                {
                    var icon = Instantiate<Image>(m_attackIconTemplate);
                    icon.gameObject.SetActive(true);
                    icon.color = m_teamColors[i];
                    icon.transform.SetParent(m_fleetIconContainers[j], false);
                    break;
                }
            }
            yield return new WaitForSeconds(0.6f);
        }

        yield return new WaitForSeconds(1.5f);

        m_pickTargets.gameObject.SetActive(true);
        m_pickTargetsText.text = Localizer.Instance.Convert("%FFA_MESSAGE_LOCKED%");
        // Saves the text colour so the white flash can tween back to it after half a second.
        var fontColor = m_pickTargetsText.color;
        HOTween.To(m_pickTargetsText, 0.5f, "color", new Color(1f, 1f, 1f));
        yield return new WaitForSeconds(0.5f);
        HOTween.To(m_pickTargetsText, 0.5f, "color", fontColor);
        yield return new WaitForSeconds(2f);

        m_pickTargetsText.text = Localizer.Instance.Convert("%FFA_MESSAGE_ENGAGE%");
        yield return new WaitForSeconds(2f);

        m_pickTargets.gameObject.SetActive(false);
        yield return new WaitForSeconds(1.5f);

        // Display destroyed ship icons
        m_playerKills = data.destroyedByPlayer;
        // One event is collected per dead ship in every fleet, including the player's. The
        // player's dead ships are also recorded by name as losses. Kills come straight from the
        // server's destroyedByPlayer list.
        var events = new List<ShipDestroyedEvent>();
        for (int i = 0; i < data.replay.Count; i++)
        {
            for (int j = 0; j < data.replay[i].ships.Count; j++)
            {
                var ship = data.replay[i].ships[j];
                if (!ship.alive)
                {
                    if (i == 0)
                    {
                        m_playerLosses.Add(ship.ship);
                    }
                    var evnt = new ShipDestroyedEvent();
                    evnt.fleetIndex = i;
                    evnt.slot = j;
                    events.Add(evnt);
                }
            }
        }
        while (events.Count > 0)
        {
            // Each pass picks a random remaining event, shows its marker and removes it, so every
            // dead ship is revealed exactly once in shuffled order.
            var evnt = events[UnityEngine.Random.Range(0, events.Count)];
            m_fleetViews[evnt.fleetIndex].ShowDestroyedIcon(evnt.slot);
            events.Remove(evnt);
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.2f, 0.4f));
        }
        yield return new WaitForSeconds(1f);

        // End Battle
         m_pickTargets.gameObject.SetActive(true);

         m_pickTargetsText.text = Localizer.Instance.Convert("%FFA_MESSAGE_BATTLE_OVER%");
         yield return new WaitForSeconds(3f);

         m_pickTargets.gameObject.SetActive(false);
        // The only place the rewards button becomes interactable, so rewards cannot be opened
        // before the battle sequence ends.
        m_rewardsButton.interactable = true;
    }

    /// <summary>
    /// Resets everything a previous run left behind. Destroy takes effect at the end of the frame,
    /// so removed children still exist until then.
    /// </summary>
    private void Clear()
    {
        m_playerKills = new List<string>();
        m_playerLosses = new List<string>();
        // Names 1 and up are blanked; SetFleetData is called with setName false for fleet 0, so
        // that text is never overwritten.
        for (int i = 1; i < m_fleetNames.Length; i++) // Skip first because it has default name announcing
        {
            m_fleetNames[i].text = string.Empty;
        }
        foreach (var view in m_fleetViews)
        {
            view.Clear();
        }
        foreach (var container in m_fleetIconContainers)
        {
            // Every child except the Flag is destroyed, which removes the target icons added
            // during the last battle.
            foreach (RectTransform tform in container)
            {
                if (!tform.name.Equals("Flag"))
                {
                    Destroy(tform.gameObject);
                }
            }
        }
        foreach (RectTransform tform in m_killsContainer)
        {
            Destroy(tform.gameObject);
        }
        foreach (RectTransform tform in m_lossesContainer)
        {
            Destroy(tform.gameObject);
        }
    }

    /// <summary>
    /// Relies on m_playerKills and m_playerLosses already filled by AnimateBattle.
    /// </summary>
    public void ShowRewards()
    {
        m_pickTargets.gameObject.SetActive(false);

        m_battleUI.gameObject.SetActive(false);
        m_rewardsUI.gameObject.SetActive(true);

        StartCoroutine(AnimateResults());
    }

    IEnumerator AnimateResults()
    {
        m_perfectKills.gameObject.SetActive(false);
        m_perfectLosses.gameObject.SetActive(false);
        m_seenRewardsButton.interactable = false;
        m_hardRewardContainer.SetActive(false);
        m_xpRewardContainer.SetActive(false);

        // Show killed icons by player
        foreach(var kill in m_playerKills)
        {
            // One slot per kill, 0.3 seconds apart, using the icon of the blueprint looked up by
            // ship name.
            var slot = Instantiate<GameObject>(m_slotTemplate);
            slot.transform.FindChild("Icon").GetComponent<Image>().sprite = BlueprintDatabase.Instance.GetBlueprint(kill).icon;
            slot.transform.SetParent(m_killsContainer, false);
            slot.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.3f);
        }
        yield return new WaitForSeconds(0.5f);

        // Perfect kills
        if (m_playerKills.Count == 9)
        {
            // The perfect-kills banner needs exactly 9 kills.
            m_perfectKills.gameObject.SetActive(true);
            yield return new WaitForSeconds(1.5f);
        }

        // Show loss icons by enemy
        foreach (var lostShip in m_playerLosses)
        {
            var slot = Instantiate<GameObject>(m_slotTemplate);
            slot.transform.FindChild("Icon").GetComponent<Image>().sprite = BlueprintDatabase.Instance.GetBlueprint(lostShip).icon;
            slot.transform.SetParent(m_lossesContainer, false);
            slot.gameObject.SetActive(true);
            // Each lost ship is also removed from the player's FFA ship data as it is shown.
            PlayerData.FFAShips.Remove(lostShip);
            yield return new WaitForSeconds(0.3f);
        }
        yield return new WaitForSeconds(0.5f);

        // Perfect losses
        if (m_playerLosses.Count == 0)
        {
            // Shown only when the player lost no ships.
            m_perfectLosses.gameObject.SetActive(true);
            yield return new WaitForSeconds(1.5f);
        }

        // Give reward
        ServerManager.FFADataTorlevik data = ServerManager.Instance.ffaBattleResultData;
        m_hardRewardText.text = data.hardReward.ToString();
        m_hardRewardContainer.SetActive(true);
        m_xpRewardContainer.SetActive(true);

        // SetStats must come before Animate. It gets the pre-reward experience and level, which
        // are added to PlayerData only after the counter finishes, so the animation starts from
        // the old state.
        m_experienceCounter.SetStats(data.xpReward, PlayerData.playerExperience, PlayerData.playerLevel);
        m_experienceCounter.Animate();
        while (!m_experienceCounter.isDone)
        {
            yield return null;
        }
        
        // Blueprint unlock popups queued by the counter during level-ups are shown only after its
        // animation is done.
        if (m_experienceCounter.popupQueue.Count > 0)
        {
            // Show popup queue
            PopupManager.Instance.ShowPopupQueue(m_experienceCounter.popupQueue, null);
        }

        PlayerData.hardCurrency += data.hardReward;
        PlayerData.AddExperience(data.xpReward);

        yield return new WaitForSeconds(0.5f);
        m_seenRewardsButton.interactable = true;
    }

    /// <summary>
    /// Orders by blueprint requiredLevel, highest first. For example, 5 against 3 gives -1, so x
    /// comes first; equal levels give 0.
    /// </summary>
    int CommanderFirstSort(ServerManager.FFADataTorlevik.FFAShips x, ServerManager.FFADataTorlevik.FFAShips y)
    {
        if (BlueprintDatabase.Instance.GetBlueprint(x.ship).requiredLevel > BlueprintDatabase.Instance.GetBlueprint(y.ship).requiredLevel)
        {
            return -1;
        }
        else
        {
            return BlueprintDatabase.Instance.GetBlueprint(x.ship).requiredLevel == BlueprintDatabase.Instance.GetBlueprint(y.ship).requiredLevel ? 0 : 1;
        }
    }

    /// <summary>
    /// Returns -1 when only x is the local player, 1 when only y is, and 0 otherwise, so only the
    /// player's position is fixed.
    /// </summary>
    int PlayerFirstSort(ServerManager.FFADataTorlevik.FFAReplayTorlevik x, ServerManager.FFADataTorlevik.FFAReplayTorlevik y)
    {
        if (x.nickname.Equals(PlayerData.nickname))
        {
            return y.nickname.Equals(PlayerData.nickname) ? 0 : -1;
        }
        else if (y.nickname.Equals(PlayerData.nickname))
        {
            return 1;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Slot icons are set in list order from 0, so the fleet view needs at least as many slot icons
    /// as the replay has ships. The nickname label is written only when setName is true.
    /// </summary>
    private void SetFleetData(int fleetIndex, ServerManager.FFADataTorlevik.FFAReplayTorlevik replay, bool setName = true)
    {
        if (setName)
        {
            m_fleetNames[fleetIndex].text = replay.nickname.Possessive() + Localizer.Instance.Convert(" %FFA_ENEMY_FLEET%");
        }
        int slot = 0;
        foreach (var ship in replay.ships)
        {
            var blueprint = BlueprintDatabase.Instance.GetBlueprint(ship.ship);
            m_fleetViews[fleetIndex].SetSlotIcon(slot, blueprint.icon);
            slot++;
        }
    }
}
