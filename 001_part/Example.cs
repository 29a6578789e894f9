using Godot;

/// <summary>
/// Does the Godot engine's part for the army builder: builds the main scene in code, as main.tscn
/// would hold it, adds it to the tree so that _Ready runs, then plays the user's acts from standard
/// input, one a line, until its end: "PATH click", "PATH type TEXT", "PATH set NUMBER",
/// "PATH pick INDEX" or "PATH file FILE"; a bare PATH prints that node's text or value. A path
/// joins node names, or the index of a row or weapon panel, with '/', e.g. "Army/0/Quantity".
/// </summary>
public static class Example
{
    public static void Main()
    {
        var main = BuildScene();
        string? line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line == "")
                continue;
            // The engine reports a script's error and goes on.
            try
            {
                var shown = Act(main, line);
                if (shown != null)
                    Console.WriteLine(shown);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }

    public static string? Act(Node main, string line)
    {
        var words = line.Split(' ', 3);
        var node = main;
        foreach (var name in words[0].Split('/'))
            node = int.TryParse(name, out var index) ? node.GetChild(index) : node.GetNode<Node>(name);
        var value = words.Length > 2 ? words[2] : "";
        switch (words.Length > 1 ? words[1] : "")
        {
            case "click": ((Button)node).Click(); break;
            case "type": ((LineEdit)node).Type(value); break;
            case "set": ((SpinBox)node).Value = double.Parse(value); break;
            case "pick": ((OptionButton)node).Pick(int.Parse(value)); break;
            case "file": ((FileDialog)node).Choose(value); break;
            default:
                return node switch
                {
                    CheckBox box => box.ButtonPressed.ToString(),
                    OptionButton options => options.Selected.ToString(),
                    Button button => button.Text,
                    Label label => label.Text,
                    LineEdit edit => edit.Text,
                    SpinBox spin => spin.Value.ToString(),
                    CanvasItem item => item.Visible ? "visible" : "hidden",
                    _ => node.Name,
                };
        }
        return null;
    }

    public static Node BuildScene()
    {
        var main = new Control { Name = "Main" };

        // The editor comes before the new unit button, so its save button saves the unit before
        // the army total is recomputed.
        var editor = Add<UnitUI>(main, "Editor");
        editor.Visible = false;
        editor.Set("weaponUI", new PackedScene(WeaponPanel));
        Add<LineEdit>(editor, "Name", "nameUI");
        Add<Button>(editor, "Save", "saveButton");
        Add<LineEdit>(editor, "Cost", "costUI");
        var models = Add<MutualSpinner>(editor, "Models", "modelsUI");
        var health = Add<MutualSpinner>(editor, "Health", "healthUI");
        models.Set("other", health);
        models.Set("product", 100);
        health.Set("other", models);
        health.Set("product", 100);
        Add<SpinBox>(editor, "Move", "moveUI");
        Points(editor, "Defense", "armorUI", 2, 6, 4, true);
        Points(editor, "Morale", "moraleUI", 2, 6, 4, true);
        var weapons = Add<Control>(editor, "Weapons", "weaponUIParent");
        var toggle = Add<VisibilityToggle>(editor, "WeaponsToggle");
        toggle.Text = "-";
        toggle.Set("target", weapons);
        Add<OptionButton>(editor, "MoveType", "moveTypeUI");
        Add<CheckBox>(editor, "Striding", "stridingUI");
        Add<SpinBox>(editor, "Transport", "transportUI");
        Add<OptionButton>(editor, "BoostType", "defenseBoostTypeUI");
        Points(editor, "Boost", "defenseBoostPowerUI", 0, 4, 0);
        Points(editor, "Fear", "fearUI", 0, 4, 0);
        Add<CheckBox>(editor, "Magic", "magicTypeUI");
        Points(editor, "MagicPower", "magicPowerUI", 0, 2, 0);
        Add<CheckBox>(editor, "Regeneration", "regenerationUI");
        Points(editor, "FrontArmor", "frontArmorUI", 0, 4, 0);
        Points(editor, "SideArmor", "sideArmorUI", 0, 4, 0);
        Add<Button>(editor, "NewWeapon", "newWeaponButton");
        Add<Label>(editor, "Description", "descriptor");

        var battler = Add<AutoBattler>(main, "Battler");
        Add<Label>(battler, "Left", "leftLabel");
        Add<Label>(battler, "Right", "rightLabel");
        Add<Label>(battler, "Output", "outputLabel");
        Add<Button>(main, "Simulate").Pressed += battler.Simulate;

        var newUnit = Add<NewUnitButton>(main, "NewUnit");
        newUnit.Set("unitSummaryTemplate", new PackedScene(Row));
        newUnit.Set("unitSummaryParent", Add<Control>(main, "Army"));
        newUnit.Set("unitUI", editor);
        newUnit.Set("armyCost", Add<Label>(main, "ArmyCost"));
        newUnit.Set("autoBattler", battler);

        var files = Add<ImportExport>(main, "Files");
        files.Set("newButton", newUnit);
        Add<Button>(files, "Save", "saveButton");
        Add<Button>(files, "Load", "loadButton");
        Add<FileDialog>(files, "SaveMenu", "saveMenu");
        Add<FileDialog>(files, "LoadMenu", "loadMenu");

        new SceneTree().Root.AddChild(main);
        return main;
    }

    /// <summary>The army row template.</summary>
    static UnitSummaryUI Row()
    {
        var row = new UnitSummaryUI { Name = "Row" };
        Add<SpinBox>(row, "Quantity", "quantityUI");
        Add<LineEdit>(row, "Defense", "defenseUI");
        Add<LineEdit>(row, "Speed", "speedUI");
        Add<LineEdit>(row, "Attack", "attackUI");
        Add<LineEdit>(row, "Target", "targetUI");
        Add<LineEdit>(row, "PerModel", "perModelUI");
        Add<LineEdit>(row, "Cost", "costUI");
        Add<Label>(row, "Name", "nameUI");
        Add<Button>(row, "Edit", "editButton");
        Add<Button>(row, "Delete", "deleteButton");
        Add<Button>(row, "Left", "leftSet");
        Add<Button>(row, "Right", "rightSet");
        return row;
    }

    /// <summary>The weapon panel template.</summary>
    static WeaponUI WeaponPanel()
    {
        var panel = new WeaponUI { Name = "Weapon" };
        Add<Button>(panel, "Delete", "deleteButton");
        Add<LineEdit>(panel, "Name", "nameUI");
        Add<OptionButton>(panel, "Class", "classUI");
        Add<SpinBox>(panel, "Shots", "shotsUI");
        Add<SpinBox>(panel, "Range", "rangeUI");
        Points(panel, "Accuracy", "accuracyUI", 2, 6, 4, true);
        Points(panel, "Penetration", "penetrationUI", 0, 4, 0);
        Add<OptionButton>(panel, "BoostType", "damageBoostTypeUI");
        Add<SpinBox>(panel, "Boost", "damageBoostPowerUI");
        Add<CheckBox>(panel, "Sniper", "sniperUI");
        Add<CheckBox>(panel, "Medkit", "medkitUI");
        return panel;
    }

    /// <summary>
    /// A PointDistributor from min to max, starting at baseValue; an inverted one, where lower is
    /// better, shows a die target such as "4+".
    /// </summary>
    static void Points(Node parent, string name, string export, int min, int max, int baseValue, bool inverted = false)
    {
        var points = Add<PointDistributor>(parent, name, export);
        Add<Button>(points, "Less", "less");
        Add<Button>(points, "More", "more");
        Add<Label>(points, "Label", "label");
        var slots = new Control[max - min];
        var fills = new ColorRect[max - min];
        for (int i = 0; i < slots.Length; i++)
        {
            slots[i] = Add<Control>(points, "Slot" + i);
            fills[i] = Add<ColorRect>(slots[i], "Fill");
        }
        points.Set("slots", slots);
        points.Set("fills", fills);
        points.Set("min", min);
        points.Set("max", max);
        points.Set("baseValue", baseValue);
        points.Set("inverted", inverted);
        points.Set("prefix", "");
        points.Set("suffix", inverted ? "+" : "");
    }

    /// <summary>
    /// Adds a new node under parent and, when export is given, fills that [Export] of parent with it.
    /// </summary>
    static T Add<T>(Node parent, string name, string? export = null) where T : Node, new()
    {
        var node = new T { Name = name };
        parent.AddChild(node);
        if (export != null)
            parent.Set(export, node);
        return node;
    }
}
