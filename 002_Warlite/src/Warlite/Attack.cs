namespace Warlite;

/// <summary>
/// One weapon of a unit. Two attacks are equal when their names are, so a unit's set holds one
/// attack per name.
/// </summary>
public struct Attack : IEquatable<Attack>
{
    public string Name { get; set; }
    /// <summary>'S' standard, 'M' allowed in melee, 'A' artillery.</summary>
    public char WeaponClass { get; set; }
    public int Shots { get; set; }
    public int Range { get; set; }
    public int Accuracy { get; set; }
    public int Penetration { get; set; }
    public int Deadly { get; set; }
    public int Blast { get; set; }
    public bool Sniper { get; set; }
    public bool Medkit { get; set; }

    public Attack(string name) : this(name, 'M', 1, 12, 4)
    {
    }

    public Attack(string name, char weaponClass, int shots, int range, int accuracy)
        : this(name, weaponClass, shots, range, accuracy, 0, 1, 1, false, false)
    {
    }

    public Attack(string name, char weaponClass, int shots, int range, int accuracy, int penetration, int deadly,
        int blast, bool sniper, bool medkit)
    {
        Name = name;
        WeaponClass = weaponClass;
        Shots = shots;
        Range = range;
        Accuracy = accuracy;
        Penetration = penetration;
        Deadly = deadly;
        Blast = blast;
        Sniper = sniper;
        Medkit = medkit;
    }

    /// <summary>
    /// The damage the attack can deal, without its range; for example 1 shot at 4+ gives
    /// 1 * 3 / 2 = 1.5.
    /// </summary>
    public readonly double EvaluatePower()
    {
        return Shots * Dice.ScoreToMultiplier(Accuracy) * (1 + Penetration / 3d) * Deadly * Blast / 2d;
    }

    /// <summary>
    /// The power scaled up by range, a sniper and artillery.
    /// </summary>
    public readonly double Evaluate()
    {
        var value = EvaluatePower() * (1 + Range / 12d);
        if (Sniper)
            value *= 1.25;
        if (WeaponClass == 'A')
            value *= 1.5;
        return value;
    }

    /// <summary>
    /// The unit's main weapon; one allowed in melee also fights there, so its power counts again.
    /// </summary>
    public readonly double EvaluatePrimary()
    {
        return Evaluate() + (WeaponClass == 'M' ? EvaluatePower() : 0);
    }

    public readonly bool Equals(Attack other) => Name == other.Name;

    public override readonly bool Equals(object? obj) => obj is Attack other && Equals(other);

    public override readonly int GetHashCode() => Name?.GetHashCode() ?? 0;

    /// <summary>
    /// For example "Rifle (S2) 24" 4+; +1 penetration, sniper".
    /// </summary>
    public override readonly string ToString()
    {
        var labels = new List<string>();
        if (Penetration != 0)
            labels.Add("+" + Penetration + " penetration");
        if (Deadly != 1)
            labels.Add(Deadly + " deadly");
        if (Blast != 1)
            labels.Add(Blast + " blast");
        if (Sniper)
            labels.Add("sniper");
        if (Medkit)
            labels.Add("medkit");
        var power = "";
        if (labels.Count > 0)
        {
            power = string.Join(", ", labels);
            power = "; " + char.ToUpper(power[0]) + power.Substring(1);
        }
        var range = Range > 0 ? $" {Range}\"" : "";
        return $"{Name} ({WeaponClass}{Shots}){range} {Accuracy}+{power}";
    }
}
