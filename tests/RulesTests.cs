/*
 * xUnit tests that pin down the Warlite rules. They cover how a unit keys its attacks by name,
 * which way each stat moves the attack and unit ratings, the exact printed profiles, the JSON
 * round trip of a unit library, and the outcome counts of Battle.SimulateBulk. Every test builds
 * its own units, so no state is shared between tests. The duel tests use thousands of runs and
 * wide bounds so the random outcomes stay within range.
 */
using System.Text.Json;
using Warlite;

/// <summary>
/// The Warlite rules that the console and the army builder rest on.
/// </summary>
public class RulesTests
{
    [Fact]
    public void AUnitHoldsOneAttackPerName()
    {
        var unit = new Unit("Orcs");
        unit.AddAttack(new Attack("Axe"));
        // A second AddAttack with a name already present leaves the first attack in place, so
        // Shots stays at the default 1.
        unit.AddAttack(new Attack("Axe", 'S', 5, 24, 2));
        Assert.Equal(1, unit.Attacks.Single().Shots);

        // SetAttack, unlike AddAttack, replaces the same-named attack; the third constructor
        // argument is the shot count, so Shots becomes 5.
        unit.SetAttack(new Attack("Axe", 'S', 5, 24, 2));
        Assert.Equal(5, unit.GetAttack("Axe")!.Value.Shots);

        // Removal matches by name only, so a default-stat Axe removes the 5-shot Axe.
        unit.RemoveAttack(new Attack("Axe"));
        Assert.Empty(unit.Attacks);
        // GetAttack returns a nullable value, hence the .Value above and null once the name is
        // gone.
        Assert.Null(unit.GetAttack("Axe"));
    }

    [Fact]
    public void EachStatMovesTheAttacksValuesItsWay()
    {
        var pistol = new Attack("Pistol");
        // The default attack, Pistol (M1) 12" 4+, gives a power of 1.5 and is the baseline for
        // every comparison below.
        Assert.Equal(1.5, pistol.EvaluatePower());
        Assert.Equal(1, new Attack("Melee", 'M', 1, 0, 6).EvaluatePrimary());

        // In order, these raise shots, improve the roll to 3+, and raise penetration, deadly and
        // blast by one each, matching the order printed for the Bomb below.
        Assert.True(new Attack("A", 'M', 2, 12, 4).EvaluatePower() > pistol.EvaluatePower());
        Assert.True(new Attack("A", 'M', 1, 12, 3).EvaluatePower() > pistol.EvaluatePower());
        Assert.True(new Attack("A", 'M', 1, 12, 4, 1, 1, 1, false, false).EvaluatePower() > pistol.EvaluatePower());
        Assert.True(new Attack("A", 'M', 1, 12, 4, 0, 2, 1, false, false).EvaluatePower() > pistol.EvaluatePower());
        Assert.True(new Attack("A", 'M', 1, 12, 4, 0, 1, 2, false, false).EvaluatePower() > pistol.EvaluatePower());

        // Range does not affect power but raises the overall Evaluate value, as do sniper and type
        // 'A', while type 'S' lowers the primary value.
        var longer = new Attack("A", 'M', 1, 24, 4);
        Assert.Equal(pistol.EvaluatePower(), longer.EvaluatePower());
        Assert.True(longer.Evaluate() > pistol.Evaluate());
        Assert.True(new Attack("A", 'M', 1, 12, 4, 0, 1, 1, true, false).Evaluate() > pistol.Evaluate());
        Assert.True(new Attack("A", 'A', 1, 12, 4).Evaluate() > pistol.Evaluate());
        Assert.True(new Attack("A", 'S', 1, 12, 4).EvaluatePrimary() < pistol.EvaluatePrimary());
    }

    [Fact]
    public void EachStatMovesTheUnitsValuesItsWay()
    {
        // Each lambda changes one stat on a fresh default unit, and every result must rate above
        // the default cost; setting Magic to 0 counts as an improvement.
        var cost = Unit.Default().Evaluate();
        var better = new Func<Unit, Unit>[]
        {
            u => { u.Models = 7; return u; }, u => { u.Health = 2; return u; }, u => { u.Move = 9; return u; },
            u => { u.Defense = 3; return u; }, u => { u.Morale = 3; return u; }, u => { u.MoveType = MoveClass.Flying; return u; },
            u => { u.Striding = true; return u; }, u => { u.Transport = 2; return u; }, u => { u.Stealth = 1; return u; },
            u => { u.Parry = 1; return u; }, u => { u.Fear = 1; return u; }, u => { u.Magic = 0; return u; },
            u => { u.Regeneration = true; return u; }, u => { u.FrontArmor = 1; return u; }, u => { u.SideArmor = 1; return u; },
        };
        foreach (var change in better)
            Assert.True(change(Unit.Default()).Evaluate() > cost);

        var ranged = Unit.Default();
        // As with attacks, a 36" range raises RangeRating but leaves PowerRating unchanged.
        ranged.SetAttack(new Attack("Pistol", 'M', 1, 36, 4));
        Assert.True(ranged.RangeRating() > Unit.Default().RangeRating());
        Assert.Equal(Unit.Default().PowerRating(), ranged.PowerRating());
    }

    [Fact]
    public void AttacksAndUnitsPrintTheirProfile()
    {
        Assert.Equal("Pistol (M1) 12\" 4+", new Attack("Pistol").ToString());
        Assert.Equal("Bomb (A2) 3+; +1 penetration, 2 deadly, 3 blast, sniper, medkit",
            new Attack("Bomb", 'A', 2, 0, 3, 1, 2, 3, true, true).ToString());

        var unit = new Unit("Elves", 5, 2, 8, 3, 5, MoveClass.Hover, true, 0, 2, 3, 1, 1, true, 1, 2);
        unit.AddAttack(new Attack("Bow", 'S', 1, 24, 3));
        unit.AddAttack(new Attack("Knife"));
        // EndsWith skips the leading cost in parentheses; each attack follows on its own
        // tab-indented line.
        Assert.EndsWith(") Elves [5] (2 hp, 8\" hover) 3+/5+; +1 front armor, +2 side armor, 2 parry, regen, striding, 3 transport, 1 fear, +1 magic\n\tBow (S1) 24\" 3+\n\tKnife (M1) 12\" 4+",
            unit.ToString());
        // The long constructor's unit prints a Melee (M1) 6+ line even though no attack was added,
        // unlike the name-only unit above.
        Assert.Equal("(59) Infantry [6] (1 hp, 6\" move) 4+/4+\n\tMelee (M1) 6+", new Unit("Infantry", 6, 1, 6, 4, 4, MoveClass.Normal).ToString());
    }

    [Fact]
    public void ALibraryComesBackFromJsonUnchanged()
    {
        var unit = new Unit("Elves", 5, 2, 8, 3, 5, MoveClass.Hover, true, 0, 2, 3, 1, 1, true, 1, 2);
        unit.AddAttack(new Attack("Bomb", 'A', 2, 0, 3, 1, 2, 3, true, true));
        var library = new Dictionary<string, Unit> { ["Elves"] = unit, ["Infantry"] = Unit.Default() };

        // The test compares printed profiles because ToString shows every stat, so any field lost
        // in the round trip would change the string.
        var read = JsonSerializer.Deserialize<Dictionary<string, Unit>>(JsonSerializer.Serialize(library))!;

        Assert.Equal(library.Keys, read.Keys);
        Assert.Equal(unit.ToString(), read["Elves"].ToString());
        Assert.Equal(unit.Attacks.Single().ToString(), read["Elves"].Attacks.Single().ToString());
        Assert.Equal(Unit.Default().ToString(), read["Infantry"].ToString());
    }

    [Fact]
    public void BattleIsWonByTheOnlySideThatCanFight()
    {
        var army = new Unit("Army", 10, 1, 6, 4, 4, MoveClass.Normal);
        army.AddAttack(new Attack("Guns", 'S', 10, 24, 2, 0, 1, 1, false, false));
        var lone = new Unit("Lone", 1, 1, 6, 6, 4, MoveClass.Normal);
        var none = new Unit("None", 0, 1, 6, 4, 4, MoveClass.Normal);

        // The third count is the second side's wins, as swapping the sides shows. A unit with 0
        // models loses in either order.
        Assert.Equal((100, 0, 0), Battle.SimulateBulk(100, army, lone));
        Assert.Equal((0, 0, 100), Battle.SimulateBulk(100, lone, army));
        Assert.Equal((0, 0, 100), Battle.SimulateBulk(100, none, lone));
        Assert.Equal((100, 0, 0), Battle.SimulateBulk(100, lone, none));
    }

    [Fact]
    public void ASideWipedOutInTheFifthRoundLoses()
    {
        // The gun takes at most one of the five models a round, so the squad can only fall in
        // round five, which happens in about 16% of duels.
        var gunner = new Unit("Gunner", 1, 10, 6, 2, 2, MoveClass.Normal);
        gunner.AddAttack(new Attack("Gun", 'S', 1, 12, 2));
        var squad = new Unit("Squad", 5, 1, 6, 6, 2, MoveClass.Normal);

        var (gunnerWins, _, _) = Battle.SimulateBulk(10000, gunner, squad);

        // At about 16%, 10000 duels give roughly 1600 gunner wins. The lower bound of 1000 fails
        // if a fifth-round wipe-out is not scored as a win.
        Assert.InRange(gunnerWins, 1000, 10000);
    }

    [Fact]
    public void APinnedUnitShootsAgainAfterItsLostTurn()
    {
        // The scary unit pins the pair after its first loss most of the time; the pair wins only
        // by shooting, which a unit that stayed pinned would never do again (about 42% of wins
        // against 54%).
        var scary = new Unit("Scary", 1, 3, 6, 6, 2, MoveClass.Normal, false, 0, 0, 0, 4, -1, false, 0, 0);
        scary.AddAttack(new Attack("Gun", 'S', 1, 12, 2));
        var pair = new Unit("Pair", 2, 1, 6, 6, 2, MoveClass.Normal);
        pair.AddAttack(new Attack("Cannon", 'S', 3, 12, 2, 0, 3, 1, false, false));

        var (_, _, pairWins) = Battle.SimulateBulk(20000, scary, pair);

        // 9600 of 20000 is 48%, which lies between the 42% and 54% win rates described above and
        // so tells the two behaviours apart.
        Assert.InRange(pairWins, 9600, 20000);
    }
}
