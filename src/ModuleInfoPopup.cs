/*
 * Fills a popup with the details of one ship module, in one of two layouts chosen by the
 * expert-view setting. Callers assign `module` (or call SetInfo), which records the module, hides
 * both layouts and builds either the rated "simple" view or the text-based "expert" view. The
 * expert text is joined from several builders in a fixed order: base stats, category-specific
 * stats, then explosion and size. The last module is kept so a locale-change event can rebuild
 * every localized string. The price and buy-button parts start hidden and are turned on only by
 * ShowPriceMenu and ShowButtons.
 */
using System.Collections.Generic;
using System.Text;
using Data;
using ShipBuilding.Modules;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;

/// <summary>
/// Shows info about the module
/// </summary>
public class ModuleInfoPopup : UI.Popup.Popup
{
    [SerializeField]
    private GameObject m_expertContainer;
    [SerializeField]
    private GameObject m_simpleContainer;
    [SerializeField]
    private GameObject m_defenseContainer;
    [SerializeField]
    private GameObject m_weaponContainer;
    [SerializeField]
    private GameObject m_durabilityContainer;
    [SerializeField]
    private GameObject m_damageContainer;
    [SerializeField]
    private GameObject m_powerUseContainer;
    [SerializeField]
    private GameObject m_powerGenContainer;
    [SerializeField]
    private Text m_simpleModuleName;
    [SerializeField]
    private Text m_simpleModuleDescription;
    [SerializeField]
    private Text m_expertModuleName;
    [SerializeField]
    private Text m_expertData;
    [SerializeField]
    private Text m_defenseBallistic;
    [SerializeField]
    private Text m_defenseMissile;
    [SerializeField]
    private Text m_defenseEnergy;
    [SerializeField]
    private Text m_weaponArmor;
    [SerializeField]
    private Text m_weaponShield;
    /// <summary>
    /// Each dot list is indexed 0 to 4 in SetSimpleInfo, so each needs at least five images or that
    /// loop throws.
    /// </summary>
    [SerializeField]
    private List<Image> m_durabilityDots;
    [SerializeField]
    private List<Image> m_damageDots;
    [SerializeField]
    private List<Image> m_powerDots;
    [SerializeField]
    private List<Image> m_powerGenDots;
    /// <summary>
    /// Tint colours for the weapon and defense ratings, picked by GetColor; the field names do not
    /// match the rating names one to one (Perfect uses the bypass colour, Excellent the strong
    /// one).
    /// </summary>
    [SerializeField]
    private Color m_bypassColor;
    [SerializeField]
    private Color m_strongColor;
    [SerializeField]
    private Color m_goodColor;
    [SerializeField]
    private Color m_averageColor;
    [SerializeField]
    private Color m_weakColor;
    [SerializeField]
    private Color m_uselessColor;
    /// <summary>
    /// Builds a localization key from a rating's enum name in upper case, so Good becomes
    /// "%MODULESTATS_GOOD%" before it is passed to the Localizer.
    /// </summary>
    [SerializeField]
    private string moduleStatsStringFormat = "%MODULESTATS_{0}%";
    [SerializeField]
    private Image m_simpleIcon;
    [SerializeField]
    private Image m_expertIcon;
    [SerializeField]
    private Image m_gradient;
    [SerializeField]
    private Transform m_techUnlockContainer;
    [SerializeField]
    private Button m_techYes;
    [SerializeField]
    private Text m_techUnlockPrice;
    /// <summary>
    /// Receives the module's footprint width and height after the simple layout has been forced to
    /// update.
    /// </summary>
    [SerializeField]
    private ModuleInfoGrid m_sizeGrid;
    /// <summary>
    /// Shared "label : value" line used for most expert stats, so a health of 100 prints as
    /// "&lt;Health text&gt; : 100" followed by a newline.
    /// </summary>
    [SerializeField]
    private string detailInfoStringFormat = "{0} : {1}\n";
    [SerializeField]
    private string weaponDefaultStringFormat = "{0} : {1}\n";
    [SerializeField]
    private string weaponDamageStringFormat = "{0} x {1}\n";
    [SerializeField]
    private string weaponFireRateStringFormat = "{0} : {1} {2}\n";
    [SerializeField]
    private string weaponFireConeStringFormat = "{0} : {1} °\n";
    /// <summary>
    /// Two-line explosion block: the "explodes" label and damage label with the damage value, then
    /// the radius label and radius value.
    /// </summary>
    [SerializeField]
    private string shipExplosionInfoStringFormat = "{0} \\ {1} : {2}\n{3}:{4}\n";
    [SerializeField]
    private string shipSizeInfoStringFormat = "{0} : {1} x {2}\n";
    /// <summary>
    /// Localization keys for every expert-view label; each is run through Localizer.Convert at
    /// build time, so they can be changed in the inspector without code changes.
    /// </summary>
    [SerializeField]
    private ModuleInfoLocales locales;

    /// <summary>
    /// Last module shown; kept so OnLocaleChanged can redraw it, and still null until a module is
    /// first set.
    /// </summary>
    private Module m_module;

    /// <summary>
    /// The missile explosion radius key and the ship explosion radius key share the same default,
    /// so both labels translate alike unless one is changed.
    /// </summary>
    [System.Serializable]
    private class ModuleInfoLocales
    {
        public string healthId = "%HEALTH%";
        public string armorId = "%ARMOR%";
        public string reflectId = "%REFLECT%";
        public string powerUsageId = "%POWER_USE%";
        public string massId = "%MASS%";
        public string thurstPowerId = "%THRUST_POWER%";
        public string turnPowerId = "%TURN_POWER%";
        public string shieldRadiusId = "%SHIELD_RADIUS%";
        public string shieldMaxRegenerateId = "%MAX_REGENERATE%";
        public string shieldRegenSpeedId = "%REGEN_SPEED%";
        public string shieldStrengthId = "%SHIELD_STRENGTH%";
        public string powerRegenerationId = "%POWER_GENERATION%";
        public string weaponDamageId = "%DAMAGE%";
        public string weaponFireRateId = "%FIRE_RATE%";
        public string weaponShotsPerSecondId = "%SHOTS_PER_SECOND%";
        public string weaponFireConeId = "%FIRE_CONE%";
        public string weaponRangeId = "%RANGE%";
        public string weaponLaserDurationId = "%LASER_DURATION%";
        public string weaponMissileExplosionRadiusId = "%EXPLOSION_RADIUS%";
        public string shipExplodesWhenDestroyedId = "%EXPLODES_WHEN_DESTROYED%";
        public string shipExplosionDamageId = "%EXPLOSION_DAMAGE%";
        public string shipExplosionRadiusId = "%EXPLOSION_RADIUS%";
        public string shipSizeId = "%SIZE%";
    }

    /// <summary>
    /// Set stuff to default values
    /// </summary>
    protected void Awake()
    {
        // Gradient, price area and buy button stay hidden until SetInfo, ShowPriceMenu or
        // ShowButtons turn them on.
        m_gradient.enabled = false;
        m_techUnlockContainer.gameObject.SetActive(false);
        m_techYes.gameObject.SetActive(false);
        
        // Need to update module info on locale change
        EventManager.Attach<Utils.Localization.Localizer.LocalizeTextsEvent>(OnLocaleChanged);
    }

    /// <summary>
    /// Detaches the handler attached in Awake so the event no longer reaches a destroyed popup; the
    /// two calls must stay paired.
    /// </summary>
    private void OnDestroy()
    {
        EventManager.Detach<Utils.Localization.Localizer.LocalizeTextsEvent>(OnLocaleChanged);
    }

    /// <summary>
    /// Rebuilds everything from the stored module so every label is converted again in the new
    /// language; does nothing before the first module is set.
    /// </summary>
    private void OnLocaleChanged(Utils.Localization.Localizer.LocalizeTextsEvent e)
    {
        if(m_module != null)
            SetInfo(m_module);
    }

    /// <summary>
    /// Only makes the price area visible; the buy button inside it stays hidden until ShowButtons.
    /// </summary>
    public void ShowPriceMenu()
    {
        m_techUnlockContainer.gameObject.SetActive(true);
    }

    /// <summary>
    /// The price is turned into a string and passed to TextNumberDotDivider.Convert for display.
    /// </summary>
    public void SetPrice(long price)
    {
        m_techUnlockPrice.text = TextNumberDotDivider.Convert(price.ToString());
    }

    /// <summary>
    /// Setter-only; assigning a module renders it at once through SetInfo.
    /// </summary>
    public Module module
    {
        set
        {
            m_module = value;
            SetInfo(m_module);
        }
    }

    /// <summary>
    /// Exposed so the caller can attach the buy action to the button's onClick.
    /// </summary>
    public Button techYes
    {
        get
        {
            return m_techYes;
        }
    }

    /// <summary>
    /// Entry point for drawing a module; it also advances the first-time flow by clearing the
    /// forced-tap flag and hiding the Build3 dialog, so showing info counts as that step.
    /// </summary>
    public void SetInfo(Module m)
    {
        BehaviourSingleton<FirstTimeFlow>.Instance.data.forceModuleInfoTap = false;

        m_module = m;

        // The gradient is first enabled here, so it stays hidden until a module is shown.
        m_gradient.enabled = true;

        // Kill any scale tween
        NonPersistentSingleton<HelpModuleDrag>.Instance.EndScalingSequence();

        // Stop Build3 on modules info
        if (BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState() == FirstTimeFlow.FlowState.Build3)
            BehaviourSingleton<FirstTimeFlow>.Instance.HideDialog();

        // Both layouts are hidden first so that only the one chosen below is left active, even
        // when the view setting changes between calls.
        m_expertContainer.SetActive(false);
        m_simpleContainer.SetActive(false);

        // If expert view is active
        if (BehaviourSingleton<Settings>.Instance.expertModuleView)      
            SetExpertInfo(m);        
        else
            SetSimpleInfo(m);
    }

    /// <summary>
    /// Builds the rated view: general stats as five-dot bars, plus a weapon-vs-armor/shield block
    /// for weapons or a three-type defense block for everything else.
    /// </summary>
    private void SetSimpleInfo(Module m)
    {
        m_simpleContainer.SetActive(true);
        m_simpleIcon.sprite = BehaviourSingleton<ModuleDatabase>.Instance.GetCategorySprite(m.category);

        m_simpleModuleName.text = BehaviourSingleton<Localizer>.Instance.Convert(m.moduleName);
        m_simpleModuleDescription.text = BehaviourSingleton<Localizer>.Instance.Convert(m.description);

        m_defenseContainer.SetActive(false);
        m_weaponContainer.SetActive(false);

        // A general stat of Off hides its whole row, while its dots are still coloured below.
        m_durabilityContainer.SetActive(m.durabilityStat != ModuleGeneralStats.Off);
        m_damageContainer.SetActive(m.damageStat != ModuleGeneralStats.Off);
        m_powerUseContainer.SetActive(m.powerUseStat != ModuleGeneralStats.Off);
        m_powerGenContainer.SetActive(m.powerGenStat != ModuleGeneralStats.Off);

        // Dot i is white when the stat's integer value is at least i, so a value of 2 lights dots
        // 0, 1 and 2 and greys dots 3 and 4; dot 0 is white for any non-negative value.
        for (int i = 0; i < 5; ++i)
        {
            m_damageDots[i].color = ((int)m.damageStat < i) ? Color.gray : Color.white;
            m_durabilityDots[i].color = ((int)m.durabilityStat < i) ? Color.gray : Color.white;
            m_powerDots[i].color = ((int)m.powerUseStat < i) ? Color.gray : Color.white;
            m_powerGenDots[i].color = ((int)m.powerGenStat < i) ? Color.gray : Color.white;
        }

        // Category is tested as a bit flag, so any category sharing a bit with Weapons gets the
        // weapon block and every other category gets the defense block.
        if ((m.category & ModuleCategories.Weapons) > 0)
        {
            m_weaponContainer.SetActive(true);
            m_weaponArmor.text = BehaviourSingleton<Localizer>.Instance.Convert(string.Format(moduleStatsStringFormat, m.weaponArmorStat.ToString().ToUpper()));
            m_weaponArmor.color = GetColor(m.weaponArmorStat);
            m_weaponShield.text = BehaviourSingleton<Localizer>.Instance.Convert(string.Format(moduleStatsStringFormat, m.weaponShieldStat.ToString().ToUpper()));
            m_weaponShield.color = GetColor(m.weaponShieldStat);
        }
        else
        {
            m_defenseContainer.SetActive(true);
            m_defenseBallistic.text = BehaviourSingleton<Localizer>.Instance.Convert(string.Format(moduleStatsStringFormat, m.defenseBallisticStat.ToString().ToUpper()));
            m_defenseBallistic.color = GetColor(m.defenseBallisticStat);
            m_defenseMissile.text = BehaviourSingleton<Localizer>.Instance.Convert(string.Format(moduleStatsStringFormat, m.defenseMissileStat.ToString().ToUpper()));
            m_defenseMissile.color = GetColor(m.defenseMissileStat);
            m_defenseEnergy.text = BehaviourSingleton<Localizer>.Instance.Convert(string.Format(moduleStatsStringFormat, m.defenseEnergyStat.ToString().ToUpper()));
            m_defenseEnergy.color = GetColor(m.defenseEnergyStat);
        }

        // Force layout update
        Canvas.ForceUpdateCanvases();
        // Canvas.ForceUpdateCanvases runs first, so the layout changes made above are applied
        // before the size grid is set.
        m_sizeGrid.SetSize(m.GetSize().x, m.GetSize().y);
    }

    /// <summary>
    /// Any rating not listed here falls back to the weak colour, the same as Weak itself.
    /// </summary>
    private Color GetColor(ModuleStats moduleStats)
    {
        switch (moduleStats)
        {
            case ModuleStats.Average:
                return m_averageColor;
            case ModuleStats.Perfect:
                return m_bypassColor;
            case ModuleStats.Good:
                return m_goodColor;
            case ModuleStats.Excellent:
                return m_strongColor;
            case ModuleStats.Useless:
                return m_uselessColor;
            case ModuleStats.Weak:
                return m_weakColor;
            default:
                return m_weakColor;
        }
    }

    /// <summary>
    /// Expects a ShieldModule; it is reached only for the Shield category, and the cast result is
    /// used without a null check.
    /// </summary>
    private string GetShieldInfoString(Module m)
    {
        StringBuilder infoString = new StringBuilder();

        // Output is four "label : value" lines: radius, maximum regeneration, regeneration speed
        // and absorb amount as strength.
        ShieldModule shieldModule = m as ShieldModule;

        // Radius 
        infoString.Append(string.Format(detailInfoStringFormat, 
            BehaviourSingleton<Localizer>.Instance.Convert(locales.shieldRadiusId), shieldModule.radius));
        // Regen
        infoString.Append(string.Format(detailInfoStringFormat, 
            BehaviourSingleton<Localizer>.Instance.Convert(locales.shieldMaxRegenerateId), shieldModule.regen));
        // Regen speed
        infoString.Append(string.Format(detailInfoStringFormat, 
            BehaviourSingleton<Localizer>.Instance.Convert(locales.shieldRegenSpeedId), shieldModule.regenSpeed));
        // Strength  
        infoString.Append(string.Format(detailInfoStringFormat, 
            BehaviourSingleton<Localizer>.Instance.Convert(locales.shieldStrengthId), shieldModule.absorbAmount));

        return infoString.ToString();
    }

    /// <summary>
    /// Builds the weapon lines: damage, fire rate in shots per second, fire cone in degrees, range,
    /// then one extra line for lasers or missiles.
    /// </summary>
    private string GetWeaponInfoString(Module m)
    {
        StringBuilder infoString = new StringBuilder();

        // All three casts are tried on the same module; missile damage is taken from the Missile,
        // and fire rate, cone and range from the Gun.
        Gun gun = m as Gun;
        Missile missile = m as Missile;
        Laser laser = m as Laser;

        // Damage
        if (missile != null)
        {
            infoString.Append(string.Format(weaponDamageStringFormat,
            BehaviourSingleton<Localizer>.Instance.Convert(locales.weaponDamageId), missile.damage));
        }
        else
        {
            infoString.Append(string.Format(weaponDamageStringFormat,
           BehaviourSingleton<Localizer>.Instance.Convert(locales.weaponDamageId), gun.damage));
        }

        // Speed
        // Calculate projectiles per second using this messy formula
        if (gun.fireMode == Gun.FireMode.Burst)
        {
            // A burst cycle is count shots at attackSpeed apart plus the pause; with attackSpeed
            // 0.2, 3 shots and burstDelay 1, the cycle is 1.6 s and the rate 3 / 1.6 = 1.875,
            // shown as 1.8 because it is floored to one decimal.
            var totalTime = gun.attackSpeed * gun.burstFireCount + gun.burstDelay;
            float shotsInTotalTime = gun.burstFireCount;
            float shotsPerSecond = shotsInTotalTime / totalTime;

            infoString.Append(string.Format(weaponFireRateStringFormat, 
                BehaviourSingleton<Localizer>.Instance.Convert(locales.weaponFireRateId),
                Mathf.Floor(shotsPerSecond * 10) / 10,
                BehaviourSingleton<Localizer>.Instance.Convert(locales.weaponShotsPerSecondId)));
        }
        else
        {
            // Single fire gives 1 / attackSpeed shots per second, floored to one decimal; an
            // attackSpeed of 0.3 gives 3.333, shown as 3.3.
            infoString.Append(string.Format(weaponFireRateStringFormat, 
                BehaviourSingleton<Localizer>.Instance.Convert(locales.weaponFireRateId), 
                Mathf.Floor(1 / gun.attackSpeed * 10) / 10,
                BehaviourSingleton<Localizer>.Instance.Convert(locales.weaponShotsPerSecondId)));
        }
        // Fire cone is printed as given, followed by a degree sign.
        infoString.Append(string.Format(weaponFireConeStringFormat, 
            BehaviourSingleton<Localizer>.Instance.Convert(locales.weaponFireConeId), gun.fireCone));

        // Range
        infoString.Append(string.Format(weaponDefaultStringFormat,
            BehaviourSingleton<Localizer>.Instance.Convert(locales.weaponRangeId), gun.range));

        // Other unique stats
        if (laser != null)  // Laser unique stat that has range
        {
            infoString.Append(string.Format(weaponDefaultStringFormat,
            BehaviourSingleton<Localizer>.Instance.Convert(locales.weaponLaserDurationId), laser.duration));
        }
        else if (missile != null)   // Missile unique stat that has damage
        {
            infoString.Append(string.Format(weaponDefaultStringFormat,
            BehaviourSingleton<Localizer>.Instance.Convert(locales.weaponMissileExplosionRadiusId), missile.missileExplosionRadius));
        }

        return infoString.ToString();
    }

    /// <summary>
    /// Common expert text for every module: localized description, then health, armor, reflect,
    /// power use and mass, with thrust and turn power added for engines.
    /// </summary>
    private string GetModuleBaseInfo(Module m)
    {
        Engine engine = m as Engine;

        // The builder starts with the description, and the newline appended next separates it from
        // the stat lines.
        StringBuilder strBuilder = new StringBuilder(
            BehaviourSingleton<Localizer>.Instance.Convert(m.description));
        strBuilder.Append("\n");    // Line break after description

        // Health
        strBuilder.Append(string.Format(detailInfoStringFormat,
            BehaviourSingleton<Localizer>.Instance.Convert(locales.healthId), m.maxHealth));

        // Armor
        strBuilder.Append(string.Format(detailInfoStringFormat,
            BehaviourSingleton<Localizer>.Instance.Convert(locales.armorId), m.armor));

        // Reflect
        strBuilder.Append(string.Format(detailInfoStringFormat,
            BehaviourSingleton<Localizer>.Instance.Convert(locales.reflectId), Mathf.FloorToInt((1 - m.reflect) * 100)));

        // Power usage
        strBuilder.Append(string.Format(detailInfoStringFormat,
            BehaviourSingleton<Localizer>.Instance.Convert(locales.powerUsageId), m.powerUsage));

        // Mass
        strBuilder.Append(string.Format(detailInfoStringFormat, 
            BehaviourSingleton<Localizer>.Instance.Convert(locales.massId), m.mass));


        // Engine specific unique stats
        if (engine != null)
        {
            // Thrust power
            strBuilder.Append(string.Format(detailInfoStringFormat,
                BehaviourSingleton<Localizer>.Instance.Convert(locales.thurstPowerId), engine.enginePower));
            // Turn power
            strBuilder.Append(string.Format(detailInfoStringFormat,
                BehaviourSingleton<Localizer>.Instance.Convert(locales.turnPowerId), (engine.turnSpeed * 10)));
        }

        return strBuilder.ToString();
    }

    /// <summary>
    /// Closing expert lines: the explosion block only when both explosion radius and damage are
    /// above zero, then the footprint as "width x height".
    /// </summary>
    private string GetModuleAdditionInfo(Module m)
    {
        StringBuilder strBuilder = new StringBuilder();

        // Explosion stats needs to be before size
        if (m.explosionRadius > 0 && m.explosionDamage > 0)
        {
            // Label order here must match shipExplosionInfoStringFormat's five slots: explodes
            // label, damage label, damage, radius label, radius.
            strBuilder.Append(string.Format(shipExplosionInfoStringFormat,
                BehaviourSingleton<Localizer>.Instance.Convert(locales.shipExplodesWhenDestroyedId),
                BehaviourSingleton<Localizer>.Instance.Convert(locales.shipExplosionDamageId), m.explosionDamage,
                BehaviourSingleton<Localizer>.Instance.Convert(locales.shipExplosionRadiusId), m.explosionRadius));
        }

        // Size
        strBuilder.Append(string.Format(shipSizeInfoStringFormat,
           BehaviourSingleton<Localizer>.Instance.Convert(locales.shipSizeId), m.GetSize().x, m.GetSize().y));

        return strBuilder.ToString();
    }

    /// <summary>
    /// Builds the expert view as one text block in the order base info, category extras, then
    /// explosion and size.
    /// </summary>
    private void SetExpertInfo(Module m)
    {
        m_expertContainer.SetActive(true);
        m_expertIcon.sprite = BehaviourSingleton<ModuleDatabase>.Instance.GetCategorySprite(m.category);
        m_expertModuleName.text = BehaviourSingleton<Localizer>.Instance.Convert(m.moduleName);

        StringBuilder strBuilder = new StringBuilder();

        strBuilder.Append(GetModuleBaseInfo(m));

        // Matched on exact values, so a category that combines several flags falls to default and
        // gets no extra lines; Support, Engine and System add nothing here, since engine lines
        // come from GetModuleBaseInfo.
        switch (m.category)
        {
            case ModuleCategories.Shield:
                strBuilder.Append(GetShieldInfoString(m));
                break;
            case ModuleCategories.Support:
                break;
            case ModuleCategories.Ballistic: case ModuleCategories.Missile: case ModuleCategories.Energy:
                strBuilder.Append(GetWeaponInfoString(m));
                break;
            case ModuleCategories.Engine:
                break;
            case ModuleCategories.Power:
                // Ship energy
                strBuilder.Append(string.Format(detailInfoStringFormat,
                    BehaviourSingleton<Localizer>.Instance.Convert(locales.powerRegenerationId), m.powerGeneration));
                break;
            case ModuleCategories.System:
                break;
            default:
                break;
        }

        // Appended last so explosion and size always end the text, after any category lines.
        strBuilder.Append(GetModuleAdditionInfo(m));

        // Set the text in scrollable textbox
        m_expertData.text = strBuilder.ToString();

        m_expertContainer.SetActive(true);
    }

    /// <summary>
    /// Shows the buy button; ShowModuleInfo calls this only when a buy callback is given.
    /// </summary>
    internal void ShowButtons()
    {
        m_techYes.gameObject.SetActive(true);
    }
}
