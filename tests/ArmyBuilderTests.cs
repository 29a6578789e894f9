using Godot;

/// <summary>
/// The army builder on the scene that its example builds, through the user's acts.
/// </summary>
public class ArmyBuilderTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test starts on a scene of its own.
    /// </summary>
    readonly Node main = Example.BuildScene();

    /// <summary>
    /// ToList runs every act in order before Last is taken. Last applied directly to a Select over
    /// an array may invoke the selector only for the final line. A null result reads as "".
    /// </summary>
    string Act(params string[] lines) => lines.Select(line => Example.Act(main, line)).ToList().Last() ?? "";

    /// <summary>
    /// The cost label and the description are compared together, so a change that moves only one of
    /// them still shows.
    /// </summary>
    string Shown() => Act("Editor/Cost") + " " + Act("Editor/Description");

    static string Folder() => Directory.CreateTempSubdirectory("army").FullName;

    [Fact]
    public void ANewUnitTypeAddsARowAndOpensTheEditorOnIt()
    {
        Assert.Equal("hidden", Act("Editor"));
        Act("NewUnit click");
        Assert.Equal("Infantry", Act("Army/0/Name"));
        Assert.Equal("visible", Act("Editor"));
        // A new row has no weapons yet and is described with Melee (M1) 6+.
        Assert.Equal("59 (59) Infantry [6] (1 hp, 6\" move) 4+/4+\n\tMelee (M1) 6+", Shown());
    }

    [Fact]
    public void EachEditorControlChangesTheShownUnit()
    {
        Act("NewUnit click");
        // Each control changes the text on its own. The ending below holds only because the
        // controls apply in this order: MoveType pick 5 shows as jet, Boost with BoostType pick 1
        // shows as parry, and NewWeapon brings in a Pistol in place of Melee.
        foreach (var act in new[] { "Editor/Name type Elves", "Editor/Models set 8", "Editor/Health set 2", "Editor/Move set 9",
            "Editor/Defense/More click", "Editor/Morale/More click", "Editor/MoveType pick 5", "Editor/Striding click",
            "Editor/Transport set 2", "Editor/Boost/More click", "Editor/BoostType pick 1", "Editor/Fear/More click",
            "Editor/Magic click", "Editor/MagicPower/More click", "Editor/Regeneration click", "Editor/FrontArmor/More click",
            "Editor/SideArmor/More click", "Editor/NewWeapon click" })
        {
            var before = Shown();
            Act(act);
            Assert.NotEqual(before, Shown());
        }
        Assert.EndsWith(") Elves [8] (2 hp, 9\" jet) 3+/3+; +1 front armor, +1 side armor, 1 parry, regen, striding, 2 transport, 1 fear, +1 magic\n\tPistol (M1) 12\" 4+",
            Shown());
    }

    [Fact]
    public void WeaponsAreAddedChangedNumberedAndDeleted()
    {
        Act("NewUnit click", "Editor/NewWeapon click");
        // Class pick 2 shows as A, and Boost set 2 with BoostType pick 1 shows as 2 blast.
        foreach (var act in new[] { "Name type Gun", "Class pick 2", "Shots set 2", "Range set 24", "Accuracy/More click",
            "Penetration/More click", "Boost set 2", "BoostType pick 1", "Sniper click", "Medkit click" })
        {
            var before = Shown();
            Act("Editor/Weapons/0/" + act);
            Assert.NotEqual(before, Shown());
        }
        // The second weapon is typed the same name, Gun, and is shown as "Gun 2". A unit holds one
        // attack per name.
        Act("Editor/NewWeapon click", "Editor/Weapons/1/Name type Gun");
        Assert.EndsWith("\tGun (A2) 24\" 3+; +1 penetration, 2 blast, sniper, medkit\n\tGun 2 (M1) 12\" 4+", Shown());

        // With the first weapon deleted, the one left keeps its name "Gun".
        Act("Editor/Weapons/0/Delete click");
        Assert.EndsWith(") Infantry [6] (1 hp, 6\" move) 4+/4+\n\tGun (M1) 12\" 4+", Shown());
    }

    [Fact]
    public void SavingTheEditorUpdatesItsRowAndTheArmyTotal()
    {
        // Quantity is set on the row before saving, and the save keeps it: 98 for 10 models gives
        // 9.8 per model, and 2 × 98 gives 196.
        Act("NewUnit click", "Army/0/Quantity set 2", "Editor/Name type Elves", "Editor/Models set 10", "Editor/Save click");
        Assert.Equal("Elves", Act("Army/0/Name"));
        Assert.Equal("98", Act("Army/0/Cost"));
        Assert.Equal("9.8", Act("Army/0/PerModel"));
        Assert.Equal("2 units @ 196 pts", Act("ArmyCost"));
        // A cost that is not a number counts as 0 in the total, while the quantity still counts.
        Act("Army/0/Cost type x");
        Assert.Equal("2 units @ 0 pts", Act("ArmyCost"));
    }

    [Fact]
    public void EditingARowLoadsItWithItsWeapons()
    {
        // The second NewUnit moves the editor to a fresh row, so the Edit on row 0 must reload it.
        Act("NewUnit click", "Editor/NewWeapon click", "Editor/Weapons/0/Name type Gun", "Editor/Save click", "NewUnit click");
        Assert.Equal("Infantry", Act("Editor/Name"));
        Act("Army/0/Edit click");
        Assert.Equal("Gun", Act("Editor/Weapons/0/Name"));
        Assert.EndsWith("\tGun (M1) 12\" 4+", Shown());
    }

    [Fact]
    public void DeletingARowRecomputesTheTotalAndHidesItsEditor()
    {
        // Both rows cost 59: 4 × 59 = 236, and after row 0 goes, 3 × 59 = 177. The editor stays on
        // the surviving row and hides only when that row is deleted.
        Act("NewUnit click", "Army/0/Quantity set 1", "NewUnit click", "Army/1/Quantity set 3");
        Assert.Equal("4 units @ 236 pts", Act("ArmyCost"));
        Act("Army/0/Delete click");
        Assert.Equal("3 units @ 177 pts", Act("ArmyCost"));
        Assert.Equal("visible", Act("Editor"));
        Act("Army/0/Delete click");
        Assert.Equal("0 units @ 0 pts", Act("ArmyCost"));
        Assert.Equal("hidden", Act("Editor"));
    }

    [Fact]
    public void SavedArmiesAndConsoleLibrariesLoad()
    {
        var folder = Folder();
        // Saving writes army.txt next to army.json. The text total is 2 × 59 = 118.
        Act("NewUnit click", "Editor/Name type Elves", "Editor/Save click", "Army/0/Quantity set 2", $"Files/SaveMenu file {folder}/army.json");
        Assert.Contains("\"unit_type\": {", File.ReadAllText($"{folder}/army.json"));
        Assert.Contains("\"quantity\": 2", File.ReadAllText($"{folder}/army.json"));
        Assert.Equal("army (2 units @ 118 pts)\n\n2x (59) Elves [6] (1 hp, 6\" move) 4+/4+\n\tMelee (M1) 6+\n", File.ReadAllText($"{folder}/army.txt"));

        // A console library maps keys to units. Its row takes the unit's own name, Infantry, not
        // the key. Rows are appended, so the total is 2 + 2 + 1 = 5 units at 118 + 118 + 127 =
        // 363.
        File.WriteAllText($"{folder}/library.json", "{\"Orcs\": " + System.Text.Json.JsonSerializer.Serialize(Warlite.Unit.Default()) + "}");
        Act($"Files/LoadMenu file {folder}/army.json", $"Files/LoadMenu file {folder}/library.json");
        Assert.Equal("Elves", Act("Army/1/Name"));
        Assert.Equal("Infantry", Act("Army/2/Name"));
        Assert.Equal("5 units @ 363 pts", Act("ArmyCost"));
    }

    [Fact]
    public void SimulateFightsTheLeftAndRightRows()
    {
        // Row 0 has no models and cannot fight, so the Left side, row 1, wins every duel.
        Act("NewUnit click", "Editor/Models set 0", "Editor/Save click", "NewUnit click");
        Act("Army/1/Left click", "Army/0/Right click", "Simulate click");
        Assert.Equal("Infantry", Act("Battler/Left"));
        Assert.Equal("<= (W 100%, D 0%, L 0%) | (W 0%, D 0%, L 100%) =>", Act("Battler/Output"));
    }

    [Fact]
    public void PointsStayWithinTheirRange()
    {
        // Defense starts at 4+ and stops at 2+ however often More is clicked. MagicPower stops at
        // 2, and Fear does not go below 0.
        Act("NewUnit click", "Editor/Defense/More click", "Editor/Defense/More click", "Editor/Defense/More click");
        Assert.Equal("2+", Act("Editor/Defense/Label"));
        Act("Editor/MagicPower/More click", "Editor/MagicPower/More click", "Editor/MagicPower/More click");
        Assert.Equal("2", Act("Editor/MagicPower/Label"));
        Act("Editor/Fear/Less click");
        Assert.Equal("0", Act("Editor/Fear/Label"));
    }

    [Fact]
    public void ModelsTimesHealthStaysWithinTheProduct()
    {
        // Models and health limit each other. 20 models at 7 hp drops to 14 (98), and 50 models
        // drops health to 2 (100).
        Act("NewUnit click", "Editor/Models set 20", "Editor/Health set 7");
        Assert.Equal("14", Act("Editor/Models"));
        Act("Editor/Models set 50");
        Assert.Equal("2", Act("Editor/Health"));
    }

    [Fact]
    public void TheToggleFlipsItsTarget()
    {
        Act("Editor/WeaponsToggle click");
        Assert.Equal("+ hidden", Act("Editor/WeaponsToggle") + " " + Act("Editor/Weapons"));
        Act("Editor/WeaponsToggle click");
        Assert.Equal("- visible", Act("Editor/WeaponsToggle") + " " + Act("Editor/Weapons"));
    }

    [Fact]
    public void AMedkitAndAParryOfOneComeThroughEditAndSave()
    {
        // Parry 1 and the medkit are set in code, so the test checks that they survive load, edit
        // and save unchanged.
        var unit = Warlite.Unit.Default();
        unit.Parry = 1;
        unit.SetAttack(new Warlite.Attack("Pistol", 'M', 1, 12, 4, 0, 1, 1, false, true));
        var library = Path.Combine(Folder(), "library.json");
        File.WriteAllText(library, "{\"Infantry\": " + System.Text.Json.JsonSerializer.Serialize(unit) + "}");

        Act($"Files/LoadMenu file {library}", "Army/0/Edit click", "Editor/Save click");

        var saved = Path.Combine(Folder(), "army.json");
        Act($"Files/SaveMenu file {saved}");
        Assert.Contains(unit.ToString(), File.ReadAllText(Path.ChangeExtension(saved, "txt")));
    }
}
