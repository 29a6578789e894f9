/*
 * Edits one Unit through a panel of input controls, converting in both directions between the
 * Unit's stats and those controls. LoadUnit links a UnitSummaryUI and fills the controls from its
 * saved unit via InjectUI; SaveUnit builds a fresh Unit and hands it back to that summary. Every
 * control change, including changes in any weapon row, rebuilds the whole Unit with GenerateUnit
 * and passes it to ShowCost to refresh the cost and description. Weapon rows are WeaponUI scenes
 * kept in weaponUIs and added or removed together with their node under weaponUIParent.
 */
using Godot;
using System.Collections.Generic;
using System.Linq;
using Warlite;

public partial class UnitUI : PanelContainer
{
    [Export] private PackedScene weaponUI;
    [Export] private LineEdit nameUI;
    [Export] internal Button saveButton;
    [Export] internal LineEdit costUI;
    [Export] private SpinBox modelsUI;
    [Export] private SpinBox healthUI;
    [Export] private SpinBox moveUI;
    [Export] private PointDistributor armorUI;
    [Export] private PointDistributor moraleUI;
    [Export] private Control weaponUIParent;
    [Export] private OptionButton moveTypeUI;
    [Export] private CheckBox stridingUI;
    [Export] private SpinBox transportUI;
    [Export] private OptionButton defenseBoostTypeUI;
    [Export] private PointDistributor defenseBoostPowerUI;
    [Export] private PointDistributor fearUI;
    [Export] private CheckBox magicTypeUI;
    [Export] private PointDistributor magicPowerUI;
    [Export] private CheckBox regenerationUI;
    [Export] private PointDistributor frontArmorUI;
    [Export] private PointDistributor sideArmorUI;
    [Export] private Button newWeaponButton;
    [Export] private Label descriptor;
    /// <summary>
    /// Set only by LoadUnit; while it is null, SaveUnit does nothing.
    /// </summary>
    public UnitSummaryUI currentLinkedSummary;
    /// <summary>
    /// Rows in this list are read in order by GenerateUnit, so list order decides the order of the
    /// unit's attacks.
    /// </summary>
    private List<WeaponUI> weaponUIs = new List<WeaponUI>();

    public override void _Ready()
    {
        // Every handler below discards the event argument and rebuilds the unit from all controls,
        // not only the one that changed.
        saveButton.Pressed += () => SaveUnit();

        nameUI.TextChanged += x => ShowCost(GenerateUnit());
        modelsUI.ValueChanged += x => ShowCost(GenerateUnit());
        healthUI.ValueChanged += x => ShowCost(GenerateUnit());
        moveUI.ValueChanged += x => ShowCost(GenerateUnit());
        armorUI.ValueChanged += x => ShowCost(GenerateUnit());
        moraleUI.ValueChanged += x => ShowCost(GenerateUnit());
        moveTypeUI.ItemSelected += x => ShowCost(GenerateUnit());
        stridingUI.Pressed += () => ShowCost(GenerateUnit());
        transportUI.ValueChanged += x => ShowCost(GenerateUnit());
        defenseBoostTypeUI.ItemSelected += x => ShowCost(GenerateUnit());
        defenseBoostPowerUI.ValueChanged += x => ShowCost(GenerateUnit());
        fearUI.ValueChanged += x => ShowCost(GenerateUnit());
        // Shows or hides the power control before recomputing, so the visible state matches what
        // GenerateUnit will read.
        magicTypeUI.Pressed += () => { magicPowerUI.Visible = magicTypeUI.ButtonPressed;
            ShowCost(GenerateUnit()); };
        magicPowerUI.ValueChanged += x => ShowCost(GenerateUnit());
        regenerationUI.Pressed += () => ShowCost(GenerateUnit());
        frontArmorUI.ValueChanged += x => ShowCost(GenerateUnit());
        sideArmorUI.ValueChanged += x => ShowCost(GenerateUnit());
        // Adds a row with fixed default attack values, then recomputes so the new weapon's cost
        // appears at once.
        newWeaponButton.Pressed += () => { AddAttackUI(new Attack("Pistol", 'M', 1, 12, 4));
                                           ShowCost(GenerateUnit()); };
    }

    /// <summary>
    /// Returns baseName if no attack already on the unit uses it; otherwise appends " 2", " 3" and
    /// so on until the name is unused. For example, with "Pistol" and "Pistol 2" taken, "Pistol"
    /// becomes "Pistol 3". The counter starts at 1 but is raised before first use, so the first
    /// suffix tried is 2.
    /// </summary>
    string GetUniqueWeaponName(string baseName, Unit unit)
    {
        string uniqueName = baseName;
        List<string> existingNames = unit.Attacks.Select(x => x.Name).ToList();

        int nameNumber = 1;
        if (existingNames.Contains(uniqueName))
        {
            while (true)
            {
                nameNumber++;
                uniqueName = $"{baseName} {nameNumber}";

                if (!existingNames.Contains(uniqueName))
                    break;
            }
        }

        return uniqueName;
    }

    public void ShowCost(Unit unit)
    {
        // The cast to int drops any fractional part of the evaluated cost before display.
        costUI.Text = ((int)unit.Evaluate()).ToString();
        descriptor.Text = unit.ToString();
    }

    public void InjectUI(Unit unit)
    {
        nameUI.Text = unit.Name;
        modelsUI.Value = unit.Models;
        healthUI.Value = unit.Health;
        moveUI.Value = unit.Move;
        armorUI.Value = unit.Defense;
        moraleUI.Value = unit.Morale;
        moveTypeUI.Selected = 0;
        moveTypeUI.Selected = (int)unit.MoveType;
        stridingUI.ButtonPressed = unit.Striding;
        transportUI.Value = unit.Transport;

        // A Parry of zero is shown as the Stealth option; any Parry above it selects the Parry
        // option.
        if (unit.Parry <= 0)
        {
            defenseBoostTypeUI.Selected = 0;
            defenseBoostPowerUI.Value = unit.Stealth;
        }
        else
        {
            defenseBoostTypeUI.Selected = 1;
            defenseBoostPowerUI.Value = unit.Parry;
        }

        regenerationUI.ButtonPressed = unit.Regeneration;
        fearUI.Value = unit.Fear;

        // A Magic of -1 means no magic. The power is reset to 0 and hidden, and since GenerateUnit
        // reads it only while the checkbox is pressed, the rebuilt unit gets -1 again.
        if (unit.Magic == -1)
        {
            magicTypeUI.ButtonPressed = false;
            magicPowerUI.Hide();
            magicPowerUI.Value = 0;
        }
        else
        {
            magicTypeUI.ButtonPressed = true;
            magicPowerUI.Show();
            magicPowerUI.Value = unit.Magic;
        }

        frontArmorUI.Value = unit.FrontArmor;
        sideArmorUI.Value = unit.SideArmor;

        // Old rows must be cleared first, or the previous unit's weapons would remain alongside
        // the new ones.
        RemoveAllAttackUIs();

        foreach (Attack a in unit.Attacks)
        {
            AddAttackUI(a);
        }

        // Uses the loaded unit directly rather than rebuilding one from the controls.
        ShowCost(unit);
    }

    public Unit GenerateUnit()
    {
        // These defaults stand for an unused boost and no magic; only the chosen boost and, if
        // enabled, the magic power overwrite them.
        int stealth = 0, parry = 0, magic = -1;

        // Any selection other than index 1 feeds the boost power into the stealth argument,
        // matching how InjectUI chooses the option.
        if (defenseBoostTypeUI.Selected != 1)
        {
            stealth = defenseBoostPowerUI.Value;
        }
        else
        {
            parry = defenseBoostPowerUI.Value;
        }

        if (magicTypeUI.ButtonPressed)
        {
            magic = magicPowerUI.Value;
        }

        Unit unit = new Unit(nameUI.Text, (int)modelsUI.Value, (int)healthUI.Value, (int)moveUI.Value, armorUI.Value,
                             moraleUI.Value, (MoveClass)moveTypeUI.Selected, stridingUI.ButtonPressed, stealth, parry,
                             (int)transportUI.Value, fearUI.Value, magic, regenerationUI.ButtonPressed,
                             frontArmorUI.Value, sideArmorUI.Value);

        foreach (WeaponUI wui in weaponUIs)
        {
            Attack a = wui.GenerateAttack();
            // Deduplicates against attacks already added to this unit, so two rows named "Pistol"
            // give "Pistol" and "Pistol 2". The row's own text is left unchanged.
            a.Name = GetUniqueWeaponName(a.Name, unit);
            unit.AddAttack(a);
        }

        return unit;
    }

    public void LoadUnit(UnitSummaryUI unitSummaryUI)
    {
        // Makes the editor visible before filling it.
        Visible = true;
        currentLinkedSummary = unitSummaryUI;
        InjectUI(unitSummaryUI.savedUnit);
    }

    public void SaveUnit()
    {
        if (currentLinkedSummary == null) return;
        Unit unit = GenerateUnit();
        currentLinkedSummary.SetUnit(unit);
        GD.Print($"Defense Score = {unit.ArmorScore()}");
    }

    void AddAttackUI(Attack attack)
    {
        // Each row is a new instance of the exported scene, cast to WeaponUI.
        var newWeapon = weaponUI.Instantiate<WeaponUI>();
        newWeapon.nameUI.TextChanged += x => ShowCost(GenerateUnit());
        weaponUIs.Add(newWeapon);
        weaponUIParent.AddChild(newWeapon);
        // Deleting a row removes it from the list and then recomputes, so the cost no longer
        // includes that weapon.
        newWeapon.deleteButton.Pressed += () => { RemoveAttackUI(newWeapon); ShowCost(GenerateUnit()); };
        newWeapon.classUI.ItemSelected += x => ShowCost(GenerateUnit());
        newWeapon.shotsUI.ValueChanged += x => ShowCost(GenerateUnit());
        newWeapon.rangeUI.ValueChanged += x => ShowCost(GenerateUnit());
        newWeapon.accuracyUI.ValueChanged += x => ShowCost(GenerateUnit());
        newWeapon.penetrationUI.ValueChanged += x => ShowCost(GenerateUnit());
        newWeapon.damageBoostTypeUI.ItemSelected += x => ShowCost(GenerateUnit());
        newWeapon.damageBoostPowerUI.ValueChanged += x => ShowCost(GenerateUnit());
        newWeapon.sniperUI.Pressed += () => ShowCost(GenerateUnit());
        newWeapon.medkitUI.Pressed += () =>  ShowCost(GenerateUnit());

        // Fills the row's controls from the given attack after all its handlers are attached.
        newWeapon.InjectUI(attack);
    }

    void RemoveAttackUI(WeaponUI weaponUI)
    {
        weaponUIs.Remove(weaponUI);
        // QueueFree deletes the node later, but the row is already out of weaponUIs, so
        // GenerateUnit stops reading it at once.
        weaponUI.QueueFree();
    }

    void RemoveAllAttackUIs()
    {
        // A copy is iterated because RemoveAttackUI removes from weaponUIs, and changing a List
        // while enumerating it throws.
        var copyList = new List<WeaponUI>(weaponUIs);
        foreach (WeaponUI w in copyList)
            RemoveAttackUI(w);
    }
}
