/*
 * Estimates how two units fare against each other by running many short dice fights and tallying
 * left wins, draws and right wins. Each fight alternates turns, left first: the attacker fires its
 * highest-power attack, the defender rolls saves and loses models, and it may then test morale,
 * which can pin it so it skips its next turn. Each side's losses pass between the steps as
 * UnitHealth copies.
 */
namespace Warlite;

public static class Battle
{
    /// <summary>
    /// One unseeded Random supplies every fight's seed, so batches differ between calls; a count of
    /// zero or less returns (0, 0, 0).
    /// </summary>
    public static (int, int, int) SimulateBulk(int count, Unit a, Unit b)
    {
        var leftWins = 0;
        var draws = 0;
        var rightWins = 0;
        var rand = new Random();
        for(int x = 0; x < count; x ++)
        {
            var result = Simulate(rand.Next(), a, b);
            switch (result)
            {
                case SimulationResult.LeftWin:
                    leftWins++;
                    break;
                case SimulationResult.Draw:
                    draws++;
                    break;
                case SimulationResult.RightWin:
                    rightWins++;
                    break;
            }
        }
        return (leftWins, draws, rightWins);
    }

    private enum SimulationResult
    {
        LeftWin,
        Draw,
        RightWin,
    }
    
    private struct UnitHealth
    {
        public int models;
        public int wounds;
        public bool pinned;

        public UnitHealth(Unit unit)
        {
            models = unit.Models;
            wounds = 0;
            pinned = false;
        }
    }
    
    /// <summary>
    /// Left always shoots first, so right fires only with the models that survive. A round that
    /// leaves both sides standing after the fifth is a draw. Models can go below zero, which the
    /// &gt; 0 tests count as destroyed, and a left side that starts with no models loses.
    /// </summary>
    private static SimulationResult Simulate(int seed, Unit leftStats, Unit rightStats)
    {
        var rand = new Random(seed);
        var leftCondition = new UnitHealth(leftStats);
        var rightCondition = new UnitHealth(rightStats);
        var isMoreRounds =leftCondition.models > 0 && rightCondition.models > 0;
        var numberOfTurns = 0;
        while(isMoreRounds)
        {
            rightCondition = SimulationTurn(leftStats, ref leftCondition, rightStats, rightCondition, rand);
            leftCondition = SimulationTurn(rightStats, ref rightCondition, leftStats, leftCondition, rand);
            isMoreRounds = leftCondition.models > 0 && rightCondition.models > 0;
            numberOfTurns++;
            if (isMoreRounds && numberOfTurns >= 5)
                return SimulationResult.Draw;
        }
        return leftCondition.models > 0
                   ? SimulationResult.LeftWin
                   : SimulationResult.RightWin;
    }

    /// <summary>
    /// Returns the defender's new state. A pinned attacker loses this turn to recover instead of
    /// shooting; its condition is passed by ref, so the caller sees the cleared pin.
    /// </summary>
    private static UnitHealth SimulationTurn(Unit attackerStats, ref UnitHealth attackerCondition, Unit defenderStats, UnitHealth defenderCondition, Random rand)
    {
        if (attackerCondition.pinned)
        {
            attackerCondition.pinned = false;
            return defenderCondition;
        }
        var attack = attackerStats.BestAttack();
        var hits = ToHitRoll(attack, attackerCondition, defenderStats, defenderCondition, rand);
        var wounds = ArmorSave(hits, attack, defenderStats, defenderCondition, rand);
        defenderCondition = AssignWounds(wounds, attack.Deadly, defenderStats, defenderCondition);
        // Integer half of the starting total, e.g. 5 one-health models give 2, so morale is tested
        // once 2 or less health remains and at least one hit landed, even if every hit was saved.
        var defenderHalfHealth = defenderStats.Models * defenderStats.Health / 2;
        var defenderHealthLeft = defenderCondition.models * defenderStats.Health - defenderCondition.wounds;
        if (hits > 0 && defenderHealthLeft <= defenderHalfHealth)
        {
            defenderCondition = MoraleCheck(attackerStats, defenderStats, defenderCondition, rand);
        }
        return defenderCondition;
    }
    
    /// <summary>
    /// A 6 always hits and a 1 always misses; otherwise the roll must reach Accuracy plus the
    /// defender's Stealth and Parry. Each hit counts Blast times, capped at the defender's current
    /// models: Blast 3 against 2 models adds 2.
    /// </summary>
    private static int ToHitRoll(Attack attack, UnitHealth attackerCondition, Unit defenderStats, UnitHealth defenderCondition, Random rand)
    {
        var numberOfShots = attackerCondition.models * attack.Shots;
        var numberOfHits = 0;
        for(int x = 0; x < numberOfShots; x ++)
        {
            var roll = rand.Next(1, 7);
            if ((roll == 6 || roll >= attack.Accuracy + defenderStats.Stealth + defenderStats.Parry) && roll != 1)
                numberOfHits += Math.Min(attack.Blast, defenderCondition.models);
        }
        return numberOfHits;
    }

    /// <summary>
    /// A 1 always wounds and a 6 always saves; otherwise rolls below Defense plus Penetration
    /// wound, so Defense 4 with Penetration 1 wounds on 1 to 4. Regeneration then cancels each
    /// wound on a 5 or 6.
    /// </summary>
    private static int ArmorSave(int hits, Attack attack, Unit defenderStats, UnitHealth defenderCondition, Random rand)
    {
        var wounds = 0;
        for(int x = 0; x < hits; x++)
        {
            var roll = rand.Next(1, 7);
            if ((roll == 1 || roll < defenderStats.Defense + attack.Penetration) && roll != 6)
                wounds++;
        }
        if (!defenderStats.Regeneration)
            return wounds;
        for(int x = wounds; x > 0; x--)
        {
            var roll = rand.Next(1, 7);
            if(roll >= 5)
                wounds--;
        }
        return wounds;
    }

    /// <summary>
    /// Damage builds up on the current model until it reaches Health; then the model is removed and
    /// any excess is lost. With Health 3 and damage 2, two wounds remove one model.
    /// </summary>
    private static UnitHealth AssignWounds(int wounds, int damage, Unit defenderStats, UnitHealth defenderCondition)
    {
        for(int x = 0; x < wounds; x ++)
        {
            defenderCondition.wounds += damage;
            if (defenderCondition.wounds >= defenderStats.Health)
            {
                defenderCondition.wounds = 0;
                defenderCondition.models--;
            }
        }
        return defenderCondition;
    }

    /// <summary>
    /// Fails below Morale plus the attacker's Fear, with 1 always failing and 6 always passing; a
    /// first failure pins, a failure while pinned wipes the unit out.
    /// </summary>
    private static UnitHealth MoraleCheck(Unit attackerStats, Unit defenderStats, UnitHealth defenderCondition, Random rand)
    {
        var roll = rand.Next(1, 7);
        if ((roll == 1 || roll < defenderStats.Morale + attackerStats.Fear) && roll != 6)
        {
            if (defenderCondition.pinned)
            {
                defenderCondition.models = 0;
            }
            else
            {
                defenderCondition.pinned = true;
            }
        }
        return defenderCondition;
    }
}
