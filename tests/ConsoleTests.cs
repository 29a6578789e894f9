using System.Runtime.Loader;
using Warlite;

// The console program and the army builder's example both use the process's console.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The console unit creator as it runs: typed lines in, printed lines out.
/// </summary>
public class ConsoleTests
{
    /// <summary>
    /// Runs the program from its start on the typed lines, each time in a fresh copy, so no unit
    /// or library is left over from another run.
    /// </summary>
    static string Run(params string[] lines)
    {
        // A collectible load context gives each run its own copy of the program with fresh static
        // state, and that copy is unloaded afterwards.
        var context = new AssemblyLoadContext(null, true);
        var program = context.LoadFromAssemblyPath(typeof(Unit).Assembly.Location);
        // The real console streams are kept so they can be put back.
        var (input, output) = (Console.In, Console.Out);
        var printed = new StringWriter();
        // The trailing newline lets the last line be read as a whole line. After it the reader
        // reports end of input.
        Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
        Console.SetOut(printed);
        try
        {
            // The program runs on another task so that one which never ends fails after 60 seconds
            // instead of stalling the whole test run. The entry point gets an empty argument
            // array.
            var run = Task.Run(() => program.EntryPoint!.Invoke(null, [Array.Empty<string>()]));
            Assert.True(run.Wait(TimeSpan.FromSeconds(60)), "the program did not end at the end of input");
        }
        finally
        {
            // The console is restored even when an assertion fails, because other tests share the
            // process's console.
            Console.SetIn(input);
            Console.SetOut(output);
            context.Unload();
        }
        return printed.ToString();
    }

    static string Folder() => Directory.CreateTempSubdirectory("warlite").FullName;

    [Fact]
    public void EndOfInputEndsTheProgram()
    {
        // With no input at all, the prompt is the last thing printed.
        Assert.EndsWith("> ", Run());
    }

    [Fact]
    public void HelpPrintsTheMenuAndEachSubmenu()
    {
        var printed = Run("help", "help new", "help set", "help attack", "help attack add", "help attack set");
        Assert.Contains("- attack: Performs some operation on an attack, by name.", printed);
        Assert.Contains("- new [name] [models] [health] [move] [defense] [morale]", printed);
        Assert.Contains("- set fear [0..4]", printed);
        Assert.Contains("- attack remove [name]: Removes the attack.", printed);
        Assert.Contains("[class(S|M|A)] [range(0..999)] [shots(1..999)] [accuracy(2..6)]", printed);
        Assert.Contains("- attack set [name] penetration|pen [0..4]", printed);
    }

    [Fact]
    public void NewBuildsAUnitOnlyFromANameOrSixValidValues()
    {
        // A bare "new" gives the default Infantry with a Pistol at 127. A name alone gives a unit
        // with no attacks. Ogres shows twice because both rejected "Bad" lines (defense 7, models
        // 0) leave it unchanged.
        var printed = Run("new", "show", "new Orcs", "show", "new Ogres 3 4 8 5 3", "show", "new Bad 3 4 8 7 3", "new Bad 0 4 8 5 3", "show");
        Assert.Contains("(127) Infantry [6] (1 hp, 6\" move) 4+/4+\n\tPistol (M1) 12\" 4+", printed);
        Assert.Contains(") Orcs [6] (1 hp, 6\" move) 4+/4+\n\tMelee (M1) 6+", printed);
        Assert.Equal(2, printed.Split(") Ogres [3] (4 hp, 8\" move) 5+/3+").Length - 1);
        Assert.DoesNotContain("Bad", printed);
    }

    [Fact]
    public void SetChangesEachFieldWithinItsRange()
    {
        // Every rejected value after the second show leaves the unit unchanged, which is why the
        // same profile is printed twice.
        var printed = Run("set name Elves", "set models 10", "set hp 2", "set mv 9", "set def 3", "set mrl 5",
            "set str y", "set fly y", "set tpt 4", "set stl 2", "set fear 1", "set regen y", "show",
            "set pry 3", "set fly n", "set str n", "set regen n", "show",
            "set def 7", "set mrl 1", "set stl 5", "set pry 9", "set fear 5", "set tpt 1000", "set models ten", "set color red", "set name", "show");
        Assert.Contains("Elves [10] (2 hp, 9\" fly) 3+/5+; 2 stealth, regen, striding, 4 transport, 1 fear\n", printed);
        Assert.Contains("Elves [10] (2 hp, 9\" move) 3+/5+; 3 parry, 4 transport, 1 fear\n", printed);
        Assert.Equal(2, printed.Split("Elves [10] (2 hp, 9\" move) 3+/5+; 3 parry, 4 transport, 1 fear\n").Length - 1);
        Assert.Contains("Supposed defense value 7 is not within the range [2..6].", printed);
        Assert.Contains("Supposed defense value 1 is not within the range [2..6].", printed);
        Assert.Contains("Supposed defense value 5 is not within the range [0..4].", printed);
        Assert.Contains("Supposed defense value 9 is not within the range [0..4].", printed);
        Assert.Contains("Supposed fear value 5 is not within the range [0..4].", printed);
        Assert.Contains("Supposed transport value 1000 is not within the range [0..999].", printed);
        Assert.Contains("Invalid Integer Input: ten", printed);
        // The usage line comes from the unknown field "color" and from "set name" given without a
        // value.
        Assert.Equal(2, printed.Split("Usage: set [field] [value]").Length - 1);
    }

    [Fact]
    public void AttackAddTakesRangeBeforeShots()
    {
        // The order is class, range, shots, accuracy. Bow is rejected for accuracy 7, and the
        // double space gives Gun an empty class. Those two make up the two cancellations. "attack
        // add" without a name prints usage instead.
        var printed = Run("attack add Rifle S 24 2 3", "attack add Bow a 18 1 7", "attack add Axe", "attack add", "attack add Gun  24 2 3", "show");
        Assert.Contains("\tRifle (S2) 24\" 3+\n", printed);
        Assert.Contains("\tAxe (M1) 12\" 4+", printed);
        Assert.DoesNotContain("Gun", printed);
        Assert.Equal(2, printed.Split("Operation canceled: One or more invalid arguments.").Length - 1);
        Assert.Contains("Usage: attack add [name]. See 'help attack'", printed);
    }

    [Fact]
    public void AttackRemoveTakesTheAttackOfThatName()
    {
        Assert.Contains("\tMelee (M1) 6+", Run("attack remove Pistol", "show"));
    }

    [Fact]
    public void AttackSetChangesEachFieldOfTheNamedAttack()
    {
        // After the rename, every later line is rejected, so the Gun profile prints identically at
        // both shows. "Pistol" is no longer found.
        var printed = Run("attack set Pistol name Gun", "attack set Gun cls a", "attack set Gun shots 3", "attack set Gun rng 24",
            "attack set Gun acc 3", "attack set Gun pen 2", "attack set Gun dmg 2", "attack set Gun bls 4",
            "attack set Gun snp y", "attack set Gun med y", "show",
            "attack set Gun acc 7", "attack set Gun pen 5", "attack set Gun dmg 0", "attack set Gun bls 0",
            "attack set Gun color red", "attack set Pistol acc 3", "attack set Gun cls ", "show");
        Assert.Equal(2, printed.Split("\tGun (A3) 24\" 3+; +2 penetration, 2 deadly, 4 blast, sniper, medkit\n").Length - 1);
        Assert.DoesNotContain("Pistol (", printed);
        Assert.Contains("Supposed accuracy value 7 is not within the range [2..6].", printed);
        Assert.Contains("Supposed penetration value 5 is not within the range [0..4].", printed);
        Assert.Contains("Supposed deadly value 0 is not within the range [1..999].", printed);
        Assert.Contains("Supposed blast value 0 is not within the range [1..999].", printed);
        Assert.Contains("Usage: attack set [name] [field] [value]. See 'help attack set'", printed);
        Assert.Contains("An attack by the name Pistol could not be found.", printed);
    }

    [Fact]
    public void LibrarySavesLoadsShowsAndRemovesUnits()
    {
        // The first save stores the default Infantry. The unsaved Goblins is not listed, the
        // second remove of Orcs fails, and after the removal only Infantry is left to show.
        var printed = Run("save", "new Orcs", "set models 9", "save", "new Goblins", "show names",
            "load Infantry", "show", "remove Orcs", "remove Orcs", "load Orcs", "show all");
        Assert.Contains("> Infantry\nOrcs\n", printed);
        Assert.Contains("(127) Infantry [6] (1 hp, 6\" move) 4+/4+\n\tPistol (M1) 12\" 4+\n", printed);
        Assert.Contains("Unit Orcs not present in the current unit library.", printed);
        Assert.EndsWith("> (127) Infantry [6] (1 hp, 6\" move) 4+/4+\n\tPistol (M1) 12\" 4+\n> ", printed);
    }

    [Fact]
    public void ExportWritesJsonAndTextThatImportReads()
    {
        var name = Path.Combine(Folder(), "army");
        // The first export finds an empty library. "{name}/army" fails because name is a file
        // path, not a folder. Parry 1 and a medkit raise the cost from 127 to 153.
        var printed = Run($"export {name}", "set parry 1", "attack set Pistol med y", "save", "new Orcs", "save", $"export {name}/army", $"export {name}");
        Assert.Contains("Empty Library. No action was taken.", printed);
        Assert.Contains($"Could not find a part of the path '{name}/army.json'.", printed);
        Assert.StartsWith("(153) Infantry [6] (1 hp, 6\" move) 4+/4+; 1 parry\n\tPistol (M1) 12\" 4+; Medkit\n(", File.ReadAllText(name + ".txt"));

        printed = Run($"import {name}", "show all");
        Assert.Contains(File.ReadAllText(name + ".txt"), printed);

        // Both "null" and a cut-off object are rejected, and the program goes on with the default
        // unit.
        File.WriteAllText(name + ".json", "null");
        Assert.Contains("Invalid Unit Library", Run($"import {name}"));
        File.WriteAllText(name + ".json", "{");
        printed = Run($"import {name}", $"import {name}x", "show");
        // Slicing from the first '>' drops anything printed before the first prompt.
        Assert.StartsWith("> Invalid Unit Library\n> Could not find file '" + name + "x.json'.\n> (127) Infantry", printed[printed.IndexOf('>')..]);
    }

    [Fact]
    public void SimulatePrintsWinsDrawsAndLosses()
    {
        // Infantry is saved with 0 models, so Orcs wins all 50 duels, and "battle" gives the same
        // mirrored result.
        var printed = Run("set models 0", "save", "new Orcs", "save", "simulate Orcs Infantry 50", "battle Infantry Orcs 50");
        Assert.Contains("Orcs vs Infantry: 50 wins, 0 draws, 0 losses", printed);
        Assert.Contains("Infantry vs Orcs: 0 wins, 0 draws, 50 losses", printed);
    }
}
