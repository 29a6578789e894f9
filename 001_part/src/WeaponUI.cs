/*
 * Connects one weapon editor panel to an Attack. InjectUI copies an attack's fields into the
 * exported controls, and GenerateAttack reads those controls back into a new Attack. Both use the
 * same class-index mapping (0 S, 1 M, 2 A). Both also use the same boost rule: a single spin box
 * holds either the Deadly or the Blast value, depending on the boost type selection. Every
 * exported control must be assigned in the scene before either method runs.
 */
using Godot;
using Warlite;


public partial class WeaponUI : PanelContainer
{
    [Export]
    public Button deleteButton;
    [Export]
    internal LineEdit nameUI;
    [Export]
    internal OptionButton classUI;
    [Export]
    internal SpinBox shotsUI;
    [Export]
    internal SpinBox rangeUI;
    [Export]
    internal PointDistributor accuracyUI;
    [Export]
    internal PointDistributor penetrationUI;
    [Export]
    internal OptionButton damageBoostTypeUI;
    [Export]
    internal SpinBox damageBoostPowerUI;
    [Export]
    internal CheckBox sniperUI;
    [Export]
    internal CheckBox medkitUI;

    public void InjectUI(Attack attack)
    {
        nameUI.Text = attack.Name;

        // A class character other than M, A or S leaves the previous selection in place.
        switch (attack.WeaponClass)
        {
            case 'M':
                classUI.Selected = 1;
                break;
            case 'A':
                classUI.Selected = 2;
                break;
            case 'S':
                classUI.Selected = 0;
                break;
        }

        shotsUI.Value = attack.Shots;
        rangeUI.Value = attack.Range;

        GD.Print(attack.Accuracy);

        accuracyUI.Value = attack.Accuracy;
        penetrationUI.Value = attack.Penetration;

        // Only one boost is shown. For example, Blast 3 with Deadly 2 displays Blast 3, and
        // GenerateAttack then returns Deadly 1.
        if (attack.Blast <= 1)
        {
            damageBoostTypeUI.Selected = 0;
            damageBoostPowerUI.Value = attack.Deadly;
        }
        else
        {
            damageBoostTypeUI.Selected = 1;
            damageBoostPowerUI.Value = attack.Blast;
        }

        sniperUI.ButtonPressed = attack.Sniper;
        medkitUI.ButtonPressed = attack.Medkit;
    }

    public Attack GenerateAttack()
    {
        char weaponClass;
        switch (classUI.Selected)
        {
            case 1:
                weaponClass = 'M';
                break;
            case 2:
                weaponClass = 'A';
                break;
            default:
                weaponClass = 'S';
                break;
        }

        int deadlyValue = 1;
        int blastValue = 1;
        // Any selection other than 1, including none, counts as Deadly, and the unused boost stays
        // 1.
        if (damageBoostTypeUI.Selected != 1)
        {
            deadlyValue = (int)damageBoostPowerUI.Value;
        }
        else
        {
            blastValue = (int)damageBoostPowerUI.Value;
        }

        return new Attack(nameUI.Text, weaponClass, (int)shotsUI.Value, (int)rangeUI.Value, accuracyUI.Value, penetrationUI.Value, deadlyValue, blastValue, sniperUI.ButtonPressed, medkitUI.ButtonPressed);
    }
}
