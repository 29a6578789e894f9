/*
 * Holds one unit's profile of stats, traits and attacks, turns it into a point value, and prints
 * it as a profile line. Evaluate combines VirtualHealth, OffenseScore and MovementScore, which
 * draw on the armor, morale, magic and attack scores. Battle reads the stats directly and fights
 * with BestAttack. Unit is a struct holding a HashSet, so its copies share one attack set until
 * MakeAttacksUnique gives one its own.
 */
using System.ComponentModel;
using System.Text;
using System.Text.Json.Serialization;

namespace Warlite;

public struct Unit
{
    public string Name { readonly get; set; }
    public int Models { readonly get; set; }
    public int Health { readonly get; set; }
    public int Move { readonly get; set; }
    public int Defense { readonly get; set; }
    public int Morale { readonly get; set; }
    public MoveClass MoveType { readonly get; set; }
    public bool Striding { readonly get; set; }
    public int Transport { readonly get; set; }
    
    /// <summary>
    /// Stealth and Parry exclude each other: setting either above zero zeroes the other, while zero
    /// or below leaves it alone.
    /// </summary>
    private int stealth;
    public int Stealth
    {
        get => stealth;
        set
        {
            if (value > 0)
                parry = 0;
            stealth = value;
        }
    }

    private int parry;
    public int Parry
    {
        get => parry;
        set
        {
            if (value > 0)
                stealth = 0;
            parry = value;
        }
    }
    public int Fear { readonly get; set; }

    /// <summary>
    /// -1 means no magic, which scores 0 and prints no label; the attribute is only metadata, so
    /// the constructors assign -1 themselves.
    /// </summary>
    [DefaultValue(-1)]
    public int Magic { readonly get; set; }
    public bool Regeneration { readonly get; set; }

    public int FrontArmor { readonly get; set; }
    public int SideArmor { readonly get; set; }

    [JsonInclude]
    public HashSet<Attack> Attacks { readonly get; private set; }
    
    public void AddAttack(Attack attack)
    {
        Attacks.Add(attack);
    }

    public void RemoveAttack(Attack attack)
    {
        Attacks.Remove(attack);
    }

    /// <summary>
    /// First throws when no name matches, and the catch turns that or any other failure into null.
    /// </summary>
    public Attack? GetAttack(string name)
    {
        try
        {
            return Attacks.First(x => x.Name == name);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// HashSet.Add keeps an existing equal element, so removing it first makes the set hold the
    /// passed instance.
    /// </summary>
    public void SetAttack(Attack attack)
    {
        Attacks.Remove(attack);
        Attacks.Add(attack);
    }

    /// <summary>
    /// Copies made before this call keep the old set, so later changes stop reaching them.
    /// </summary>
    public void MakeAttacksUnique()
    {
        Attacks = new HashSet<Attack>(Attacks);
    }

    /// <summary>
    /// Backing fields are assigned first, so the struct is fully assigned before the Stealth and
    /// Parry setters, which write each other's field, run.
    /// </summary>
    public Unit(string name)
        {
            stealth = 0;
            parry = 0;
            Fear = 0;
            Regeneration = false;
            FrontArmor = 0;
            SideArmor = 0;
            Magic = -1;
            Attacks = new HashSet<Attack>();
            
            Name = name;
            Models = 6;
            Health = 1;
            Move = 12;
            Defense = 4;
            Morale = 4;
            Striding = false;
            MoveType = MoveClass.Normal;
            Transport = 0;
            Stealth = 0;
            Parry = 0;
        }

        public Unit(string name, int models, int health, int move, int defense, int morale, MoveClass moveClass)
        {
            stealth = 0;
            parry = 0;
            Fear = 0;
            Regeneration = false;
            FrontArmor = 0;
            SideArmor = 0;
            Magic = -1;
            Attacks = new HashSet<Attack>();
            
            Name = name;
            Models = models;
            Health = health;
            Move = move;
            Defense = defense;
            Morale = morale;
            Striding = false;
            MoveType = moveClass;
            Transport = 0;
            Stealth = 0;
            Parry = 0;
        }

        /// <summary>
        /// Stealth is set before Parry, so passing both above zero keeps only parry: stealth 1 and
        /// parry 2 end as Stealth 0, Parry 2.
        /// </summary>
        public Unit(string name, int models, int health, int move, int defense, int morale, MoveClass moveClass, bool striding,
            int stealth, int parry, int transport, int fear, int magic, bool regeneration, int frontArmor, int sideArmor)
        {
            Transport = 0;
            this.stealth = 0;
            this.parry = 0;
            Fear = 0;
            Regeneration = false;
            FrontArmor = 0;
            SideArmor = 0;
            Magic = -1;
            Attacks = new HashSet<Attack>();
            
            Name = name;
            Models = models;
            Health = health;
            Move = move;
            Defense = defense;
            Morale = morale;
            Striding = striding;
            MoveType = moveClass;
            Stealth = stealth;
            Parry = parry;
            Transport = transport;
            Fear = fear;
            Magic = magic;
            Regeneration = regeneration;
            FrontArmor = frontArmor;
            SideArmor = sideArmor;
        }
        
        public static Unit Default()
        {
            var u = new Unit("Infantry", 6, 1, 6, 4, 4, MoveClass.Normal);
            u.AddAttack(new("Pistol", 'M', 1, 12, 4));
            return u;
        }

        /// <summary>
        /// Attacks are ranked by Evaluate; the top one counts through EvaluatePrimary and the rest
        /// add half their summed Evaluate, so ranks 10, 6, 4 add 5 to the first. No attacks scores
        /// 1.
        /// </summary>
        public double WeaponScore()
        {
            Attacks ??= new();
            if (Attacks.Count > 0)
            {
                var attacks = Attacks.OrderByDescending(x => x.Evaluate()).ToList();
                var primary = attacks[0].EvaluatePrimary();
                attacks.RemoveAt(0);
                var add = attacks.Sum(x => x.Evaluate()) / 2;
                return primary + add;
            }
            return 1;
        }

        /// <summary>
        /// Ranking still uses Evaluate, so the primary here may not be the attack with the highest
        /// EvaluatePower.
        /// </summary>
        public double WeaponPowerScore()
        {
            Attacks ??= new();
            if (Attacks.Count > 0)
            {
                var attacks = Attacks.OrderByDescending(x => x.Evaluate()).ToList();
                var primary = attacks[0].EvaluatePower();
                attacks.RemoveAt(0);
                var add = attacks.Sum(x => x.EvaluatePower()) / 2;
                return primary + add;
            }
            return 1;
        }

        /// <summary>
        /// Levels 0, 1 and 2 score 4, 6 and 9; -1 and anything else score 0.
        /// </summary>
        internal double MagicScore()
        {
            return Magic switch
            {
                0 => 4,
                1 => 6,
                2 => 9,
                _ => 0
            };
        }

        /// <summary>
        /// With no attacks a fixed Melee attack is used; otherwise the highest EvaluatePower wins.
        /// Attacks must be non-null.
        /// </summary>
        internal Attack BestAttack()
        {
            if (Attacks.Count == 0) return new Attack("Melee", 'M', 1, 0, 6);
            var sorted = Attacks.OrderByDescending(x => x.EvaluatePower()).ToList();
            return sorted[0];
        }

        /// <summary>
        /// Each facing term is floored at 1 and side armor weighs twice front armor. Defense 4 with
        /// no armor gives 6 / (0.75 + 0.75 + 1.5) = 2, and FrontArmor 2 raises it to 2.4.
        /// </summary>
        public double ArmorScore()
        {
            double avDif = Defense - 1;
            var front = Math.Max(avDif - FrontArmor, 1d);
            var side = Math.Max(avDif - SideArmor, 1d);
            double del = avDif / 4d + front / 4d + side / 2d;
            return 6d / del;
        }

        /// <summary>
        /// Normal move 12 with Transport 6 gives 0.75 + 1 + 1 = 2.75; Striding adds 2/12, computed
        /// in float.
        /// </summary>
        public double MovementScore()
        {
            return MovementClassCost(MoveType, Move)
                   + (Striding ? 2f / 12f : 0)
                   + (Transport / 6d);
        }

        /// <summary>
        /// A base cost plus the square of speed over a per-class reference speed; Hover at 6 costs
        /// 2 + 1 = 3, and unknown values use the Normal formula.
        /// </summary>
        internal static double MovementClassCost(MoveClass moveClass, int speed)
        {
            return moveClass switch
            {
                MoveClass.Normal => 0.75 + Math.Pow(speed / 12d, 2),
                MoveClass.Flying => 0.75 + Math.Pow(speed / 9d, 2),
                MoveClass.Tires => 1.25 + Math.Pow(speed / 21d, 2),
                MoveClass.Tracks => 1.25 + Math.Pow(speed / 18d, 2),
                MoveClass.Hover => 2.0 + Math.Pow(speed / 6d, 2),
                MoveClass.Plane => 2.0 + Math.Pow(speed / 15d, 2),
                _ => 0.75 + Math.Pow(speed / 12d, 2)
            };
        }

        /// <summary>
        /// Equals (13 - Morale + Fear) / 12, so Morale 4 with no Fear gives 0.75.
        /// </summary>
        internal double MoraleScore()
        {
            return 1 + 1d / 12 - Morale / 12d + Fear / 12d;
        }

        /// <summary>
        /// Seven times the geometric mean of durability and offense, plus their sum scaled by
        /// mobility; ToString shows it truncated to an int.
        /// </summary>
        public double Evaluate()
        {
            var vh = VirtualHealth();
            var os = OffenseScore();
            var ms = MovementScore();
            return Math.Sqrt(vh * os) * 7 + (vh + os) * ms;
        }

        public double OffenseScore()
        {
            var modelFactor = Models * .75 + .25;
            return modelFactor * (WeaponScore() + MagicScore());
        }

        /// <summary>
        /// Unlike OffenseScore, magic is added after the model factor, which is 3.5 for six models.
        /// </summary>
        public double PowerRating()
        {
            var modelFactor = Models * .5 + .5;
            return modelFactor * WeaponPowerScore() + MagicScore();
        }

        public double RangeRating()
        {
            return OffenseScore() / PowerRating();
        }

        /// <summary>
        /// Regeneration multiplies by 1.5, and Stealth or Parry by half its value plus one. The
        /// default infantry gives 6 × 1 × 2 × 0.75 × 1 = 9.
        /// </summary>
        public double VirtualHealth()
        {
            return Models * Health * (Regeneration ? 1.5 : 1) * ArmorScore() * MoraleScore() * ((Stealth + Parry) / 2d + 1);
        }
        
        public override string ToString()
        {
	        var power = "";
	        var labels = new List<string>();
	        if(FrontArmor != 0)
		        labels.Add("+" + FrontArmor + " front armor");
	        if(SideArmor != 0)
		        labels.Add("+" + SideArmor + " side armor");
	        if(Stealth != 0)
		        labels.Add(Stealth + " stealth");
	        if(Parry != 0)
		        labels.Add(Parry + " parry");
	        if(Regeneration)
		        labels.Add("regen");
	        if(Striding)
		        labels.Add("striding");
	        if(Transport != 0)
		        labels.Add(Transport + " transport");
	        if (Fear != 0) 
		        labels.Add(Fear + " fear");
	        if(Magic != -1)
		        labels.Add("+" + Magic + " magic");
            
	        // The joined labels get their first character uppercased and a "; " prefix, so
	        // Regeneration alone gives "; Regen".
	        if (labels.Count > 0)
	        {
		        power = string.Join(", ", labels);
		        power = "; " + char.ToUpper(power[0]) + power.Substring(1, power.Length - 1);
	        }

	        // One tab-indented line per attack, best Evaluate first; a null or empty set gets the
	        // fixed Melee line.
	        var weapons = new StringBuilder();
	        if (Attacks != null)
	        {
		        foreach (var a in Attacks.OrderByDescending(x =>  x.Evaluate()))
		        {
			        weapons.Append('\n');
			        weapons.Append('\t');
			        weapons.Append(a.ToString());
		        }
	        }
            
	        if (weapons.Length == 0)
		        weapons.Append("\n\tMelee (M1) 6+");
	        
	        var unitString = $"({(int)Evaluate()}) {Name} [{Models}] ({Health} hp, {Move}\" {MovementClassString(MoveType)}) {Defense}+/{Morale}+{power}{weapons}";
	        return unitString;
        }

        internal string MovementClassString(MoveClass moveClass)
        {
            return moveClass switch
            {
                MoveClass.Normal => "move",
                MoveClass.Flying => "fly",
                MoveClass.Tires => "tire",
                MoveClass.Tracks => "track",
                MoveClass.Hover => "hover",
                MoveClass.Plane => "jet",
                _ => "move"
            };
        }
    }
