/*
 * Runs an interactive console editor for tabletop units: each input line is split into words and
 * dispatched by CommandProcess, which edits the static currentUnit or the static library
 * dictionary of saved units keyed by name. Commands move units between the two: save copies
 * currentUnit into the library, load replaces it from there, and export and import write or
 * replace the whole library through JSON files. Numeric arguments go through
 * ParseNumberOrAlertUser and, for bounded fields, EnsureValueInRange before any field is changed.
 * Main seeds the starting unit with one attack and then repeats CommandProcess until input ends.
 */
using Warlite;
using System.Text.Json;
using System.Text;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
internal class Program
{
	private static string?[] UserInput()
	{
		Console.Write("> ");
		// Split() breaks on every single whitespace character, so doubled spaces produce empty
		// words: "set  hp 3" becomes ["set", "", "hp", "3"], four elements, and then fails the
		// exact length checks below.
		var input = Console.ReadLine();
		// At the end of input there is no line, and no arguments end the program. Split() with no
		// arguments splits on whitespace and always returns at least one element. An empty line
		// gives a single empty string, which matches no command and keeps the loop running.
		return input?.Split() ?? [];
	}
	/// <summary>
	/// The unit being edited at start-up, built with the same values that "new [name]" uses, in the
	/// order the seven-word new command passes models, health, move, defense and morale.
	/// </summary>
	private static Unit currentUnit = new Unit("Infantry", 6, 1, 6, DEFAULT_DIE_VALUE, DEFAULT_DIE_VALUE, MoveClass.Normal);
	/// <summary>
	/// Saved units keyed by the name they had when saved; import swaps in a whole new dictionary
	/// rather than merging into this one.
	/// </summary>
	private static Dictionary<string, Unit> library = new Dictionary<string, Unit>();
	/// <summary>
	/// Returns false only when UserInput yields no words, which ends the loop in Main; every other
	/// line returns true. The outer switch has no default, so an unknown command prints nothing and
	/// is ignored.
	/// </summary>
	private static bool CommandProcess()
	{
		var args = UserInput();
		if (args.Length == 0) return false;
		switch (args[0])
		{
		case "help":
			// With no topic the general menu prints; with a topic the switch below prints that
			// topic's page, and an unknown topic prints nothing.
			if (args.Length == 1)
			Console.WriteLine
			(
				"help: Show this menu.\n" +
				"- save: Saves the unit to the unit library.\n" +
				"- remove: Removes a unit from the unit library.\n" +
				"- load [name] loads a unit from the unit library by name.\n" +
				"- export [file_name]: Exports the unit library as a json and txt file.\n" +
				"- import [json_name]: Imports a unit library from a file.\n" +
				"- set: Set a value on the unit.\n" +
				"- show: Display the current unit.\n" +
				"- show all: Displays all units.\n" +
				"- attack: Performs some operation on an attack, by name."
			);
			if (args.Length >= 2)
			switch (args[1])
			{
			case "new":
				Console.WriteLine("- new\n- new [name]\n- new [name] [models] [health] [move] [defense] [morale]");
				break;
			case "set":
				Console.WriteLine
				(
					"- set name [value]\n" +
					"- set models [1..999]: The number of models in the unit.\n" +
					"- set health|hp [1..999]: If a unit has this much damage on it, remove that amount of damage and one of its models.\n" +
					"- set move|mv [0..999]: The move speed of the unit in inches.\n" +
					"- set defense|def [2..6]: Saving throw difficulty. Lower is better!\n" +
					"- set striding|str [Y|N]: Ignore terrain movement penalties.\n" +
					"- set flying|fly [Y|N]: No need for a ladder! Also ignore area terrain penalties.\n" +
					"- set transport|tpt [0..999]: Allows carrying this much hp worth of other models.\n" +
					"- set stealth|stl [0..4]: Makes incoming ranged attacks miss more. Higher is better!\n" +
					"- set parry|pry [0..4]: Makes incoming melee attacks miss more. Higher is better!\n" +
					"- set fear [0..4]: Makes opposing morale checks harder."
				);
				break;
			case "attack":
				// "help attack" alone prints the attack summary, and the break leaves the topic
				// switch; "help attack add" or "help attack set" falls to the sub-topic switch
				// instead.
				if (args.Length == 2)
				{
					Console.WriteLine
					(
						"- attack add [name]: Adds an attack with default values.\n" +
						"- attack add [name]: Adds an attack with default values (see 'help attack add').\n" +
						"- attack remove [name]: Removes the attack.\n" +
						"- attack set [name] [field] [value]: See 'help attack set'."
					);
					break;
				}
				if (args.Length >= 3)
				switch (args[2])
				{
				case "add":
					Console.WriteLine
					(
						"- attack add [name]\n" +
						"- attack add [name] [class(S|M|A)] [range(0..999)] [shots(1..999)] [accuracy(2..6)]"
					);
					break;
				case "set":
					Console.WriteLine
					(
						$"- attack set [name] name [value]: Renames the attack.\n" +
						$"- attack set [name] class|cls [S|M|A]: S for standard. M for allowed in melee. A for artillery.\n" +
						$"- attack set [name] shots [1..999]: Sets the number of shots per model for the weapon.\n" +
						$"- attack set [name] range|rng [0..999]: Sets the range in inches for the weapon.\n" +
						$"- attack set [name] accuracy|acc [{MIN_DIE_VALUE}..{MAX_DIE_VALUE}]: The to-hit roll difficulty for each shot. Lower is better!\n" +
						$"- attack set [name] penetration|pen [{MIN_MOD_VALUE}..{MAX_MOD_VALUE}]: Helps cut through defense. Higher is better! Incompatible with blast.\n" +
						$"- attack set [name] deadly|dmg [1..999]: Sets the damage of the weapon. Incompatible with blast.\n" +
						$"- attack set [name] blast|bls [1..999]: Each hit requires X saves, not more than the total targeted models.\n" +
						$"- attack set [name] sniper|snp y|n: Allows the attacker to choose which models take damage.\n" +
						$"- attack set [name] medkit|med y|n: This weapon heals wounds/restores models instead of dealing damage."
					);
					break;
				}
				break;
			default: break;
			}
			break;
		case "save":
			// An existing entry with the same name is overwritten without warning. Renaming the
			// unit later with "set name" does not move this entry, because the key is fixed here.
			library[currentUnit.Name] = currentUnit;
			currentUnit.MakeAttacksUnique();
			break;
		case "new":
			// Only the two-word and seven-word forms build a unit; "new" alone, or any other word
			// count, leaves currentUnit as it is.
			var newName = "Infantry";
			if (args.Length == 2)
			{
				newName = args[1];
				currentUnit = new Unit(newName, 6, 1, 6, DEFAULT_DIE_VALUE, DEFAULT_DIE_VALUE, MoveClass.Normal);
			}
			if (args.Length == 7)
			{
				newName = args[1];
				var nm = ParseNumberOrAlertUser(args[2]);
				var nh = ParseNumberOrAlertUser(args[3]);
				var nmv = ParseNumberOrAlertUser(args[4]);
				var nd = ParseNumberOrAlertUser(args[5]);
				var nmr = ParseNumberOrAlertUser(args[6]);
				// All five numbers must parse, and models, move, defense and morale must sit in
				// their ranges, or no unit is made. A range failure prints nothing, because
				// EnsureValueInRange is silent.
				if (nm != null && nh != null && nmv != null && nd != null && nmr != null && EnsureValueInRange(nm.Value, 1, 999) && EnsureValueInRange(nmv.Value, 0, 999) && EnsureValueInRange(nd.Value, MIN_DIE_VALUE, MAX_DIE_VALUE) && EnsureValueInRange(nmr.Value, MIN_DIE_VALUE, MAX_DIE_VALUE))
				{
					currentUnit = new Unit(newName, nm.Value, nh.Value, nmv.Value, nd.Value, nmr.Value, MoveClass.Normal);
				}
			}
			break;
		case "remove":
			if (args.Length == 2)
			{
				var rmn = args[1];
				if (library.ContainsKey(rmn))
				{
					library.Remove(rmn);
				}
				else
				{
					Console.WriteLine($"Unit {rmn} not present in the current unit library.");
				}
			}
			else
			{
				Console.WriteLine("Usage: remove [name]");
			}
			break;
		case "load":
			if (args.Length == 2)
			{
				var loadn = args[1];
				if (library.ContainsKey(loadn))
				{
					currentUnit = library[loadn];
					currentUnit.MakeAttacksUnique();
				}
				else
				{
					Console.WriteLine($"Unit {loadn} not present in the current unit library.");
				}
			}
			else
			{
				Console.WriteLine("Usage: load [name]");
			}
			break;
		case "export":
			// The empty check runs before the argument check, so "export" with no file name on an
			// empty library reports the empty library rather than the usage line.
			if (library.Count == 0)
			{
				Console.WriteLine("Empty Library. No action was taken.");
				break;
			}
			if (args.Length == 2)
			{
				// A file that cannot be written is reported, and the library stays.
				try
				{
					var options = new JsonSerializerOptions { WriteIndented = true };
					// The whole dictionary is written as indented JSON, which is the shape import
					// reads back as Dictionary<string, Unit>.
					var jsonString = JsonSerializer.Serialize(library, options);
					File.WriteAllText(args[1] + ".json", jsonString);
					var sb = new StringBuilder();
					// The text file lists units sorted by key, each unit's ToString followed by a
					// newline, so the output order does not depend on the dictionary's internal
					// order.
					var keys = library.Keys.Order().ToList();
					foreach (var key in keys)
					{
						sb.Append(library[key].ToString());
						sb.Append('\n');
					}
					File.WriteAllText(args[1] + ".txt", sb.ToString());
				}
				catch (IOException e)
				{
					Console.WriteLine(e.Message);
				}
			}
			else
			{
				Console.WriteLine("Usage: export [name]");
			}
			break;
		case "import":
			if (args.Length == 2)
			{
				// A file that cannot be read or holds no valid JSON is reported, and the current
				// library stays.
				try
				{
					var importText = File.ReadAllText(args[1] + ".json");
					var libraryNew = JsonSerializer.Deserialize<Dictionary<string, Unit>>(importText);
					// Deserialize returns null when the file holds the JSON literal null; that
					// case is reported and the current library is kept.
					if (libraryNew == null)
					{
						Console.WriteLine("Invalid Unit Library");
					}
					else
					{
						// Only the library is replaced; currentUnit keeps whatever unit was being
						// edited before the import.
						library = libraryNew;
					}
				}
				catch (IOException e)
				{
					Console.WriteLine(e.Message);
				}
				catch (JsonException)
				{
					Console.WriteLine("Invalid Unit Library");
				}
			}
			else
			{
				Console.WriteLine("Usage: import [name]");
			}
			break;
		case "set":
			// Exactly three words are required, so a value that contains spaces cannot be set
			// here.
			if (args.Length == 3)
			switch (args[1])
			{
			case "name":
				currentUnit.Name = args[2];
				break;
			case "models":
			case "mdl":
				var smd = ParseNumberOrAlertUser(args[2]);
				if (smd != null)
				{
					currentUnit.Models = smd.Value;
				}
				break;
			case "health":
			case "hp":
				var sh = ParseNumberOrAlertUser(args[2]);
				if (sh != null)
				{
					currentUnit.Health = sh.Value;
				}
				break;
			case "move":
			case "mv":
				var smv = ParseNumberOrAlertUser(args[2]);
				if (smv != null)
				{
					currentUnit.Move = smv.Value;
				}
				break;
			case "defense":
			case "def":
				var sd = ParseNumberOrAlertUser(args[2]);
				if (sd != null)
				{
					// Defense and morale share the die range 2..6, so a value of 7 is rejected and
					// the old value is kept.
					if (EnsureValueInRange(sd.Value, MIN_DIE_VALUE, MAX_DIE_VALUE)) currentUnit.Defense = sd.Value;
					else Console.WriteLine($"Supposed defense value {sd} is not within the range [{MIN_DIE_VALUE}..{MAX_DIE_VALUE}].");
				}
				break;
			case "morale":
			case "mrl":
				var smr = ParseNumberOrAlertUser(args[2]);
				if (smr != null)
				{
					if (EnsureValueInRange(smr.Value, MIN_DIE_VALUE, MAX_DIE_VALUE)) currentUnit.Morale = smr.Value;
					else Console.WriteLine($"Supposed defense value {smr} is not within the range [{MIN_DIE_VALUE}..{MAX_DIE_VALUE}].");
				}
				break;
			case "striding":
			case "str":
				// Flags read as false only for "0", "n" or "N"; any other word, such as "y", "1"
				// or "x", sets them true. The same rule applies to flying, regen, sniper and
				// medkit.
				currentUnit.Striding = args[2] != "0" && args[2].ToLower() != "n";
				break;
			case "flying":
			case "fly":
				var sy = !(args[2] == "0" || args[2].ToLower() == "n");
				// Flying is stored as the move class rather than as a separate flag, so turning it
				// off sets the class back to Normal.
				currentUnit.MoveType = sy ? MoveClass.Flying : MoveClass.Normal;
				break;
			case "transport":
			case "tpt":
				var stpt = ParseNumberOrAlertUser(args[2]);
				if (stpt != null)
				{
					if (EnsureValueInRange(stpt.Value, 0, 999))
					{
						currentUnit.Transport = stpt.Value;
					}
					else Console.WriteLine($"Supposed transport value {stpt} is not within the range [{0}..{999}].");
				}
				break;
			case "stealth":
			case "stl":
				var sstl = ParseNumberOrAlertUser(args[2]);
				if (sstl != null)
				{
					if (EnsureValueInRange(sstl.Value, MIN_MOD_VALUE, MAX_MOD_VALUE))
					{
						currentUnit.Stealth = sstl.Value;
					}
					else Console.WriteLine($"Supposed defense value {sstl} is not within the range [{MIN_MOD_VALUE}..{MAX_MOD_VALUE}].");
				}
				break;
			case "parry":
			case "pry":
				var spr = ParseNumberOrAlertUser(args[2]);
				if (spr != null)
				{
					if (EnsureValueInRange(spr.Value, MIN_MOD_VALUE, MAX_MOD_VALUE))
					{
						currentUnit.Parry = spr.Value;
					}
					else Console.WriteLine($"Supposed defense value {spr} is not within the range [{MIN_MOD_VALUE}..{MAX_MOD_VALUE}].");
				}
				break;
			case "fear":
				var sf = ParseNumberOrAlertUser(args[2]);
				if (sf != null)
				{
					if (EnsureValueInRange(sf.Value, MIN_MOD_VALUE, MAX_MOD_VALUE))
					{
						currentUnit.Fear = sf.Value;
					}
					else Console.WriteLine($"Supposed fear value {sf} is not within the range [{MIN_MOD_VALUE}..{MAX_MOD_VALUE}].");
				}
				break;
			case "regen":
				currentUnit.Regeneration = args[2] != "0" && args[2].ToLower() != "n";
				break;
			default:
				Console.WriteLine("Usage: set [field] [value]");
				break;
			}
			else
			{
				Console.WriteLine("Usage: set [field] [value]");
			}
			break;
		case "show":
			// Both listing forms sort the library keys first; an unrecognised option after "show"
			// prints nothing.
			if (args.Length > 1)
			switch (args[1])
			{
			default: break;
			case "names":
			case "name":
			case "-n":
			case "short":
			case "-s":
				var keys = library.Keys.Order().ToList();
				foreach (var key in keys)
				{
					Console.WriteLine(key);
				}
				break;
			case "all":
			case "-a":
			case "long":
			case "-l":
				var keys2 = library.Keys.Order().ToList();
				foreach (var key in keys2)
				{
					Console.WriteLine(library[key].ToString());
				}
				break;
			}
			else
			{
				// Writing the unit itself relies on its ToString, the same text that "show all"
				// and export produce.
				Console.WriteLine(currentUnit);
			}
			break;
		case "attack":
			if (args.Length == 1)
			{
				Console.WriteLine("Usage: attack [command] [name]. See 'help attack'");
			}
			else
			switch (args[1])
			{
			case "add":
				if (args.Length == 3)
				{
					// The three-word form builds an Attack from the name alone, through its
					// one-argument constructor.
					currentUnit.AddAttack(new Attack(args[2]));
				}
				else if (args.Length == 7)
				{
					// Only the first character of the class argument is kept, upper-cased, so
					// "standard" and "s" both become 'S'; an empty one cancels the add.
					char? addClass = args[3].Length > 0 ? char.ToUpper(args[3][0]) : null;
					var addRange = ParseNumberOrAlertUser(args[4]);
					var addShots = ParseNumberOrAlertUser(args[5]);
					var addAccuracy = ParseNumberOrAlertUser(args[6]);
					// Only accuracy is range-checked here; range and shots need only parse. The
					// constructor takes shots before range, the reverse of the command's order, so
					// "attack add Bow S 24 2 4" gives range 24 and two shots.
					if (addClass != null && addRange != null && addShots != null && addAccuracy != null && EnsureValueInRange(addAccuracy.Value, MIN_DIE_VALUE, MAX_DIE_VALUE))
					{
						currentUnit.AddAttack(new Attack(args[2], addClass.Value, addShots.Value, addRange.Value, addAccuracy.Value));
					}
					else
					{
						Console.WriteLine("Operation canceled: One or more invalid arguments.");
					}
				}
				else
				{
					Console.WriteLine("Usage: attack add [name]. See 'help attack'");
				}
				break;
			case "remove":
				if (args.Length == 3)
				{
					// Only the name is given, so a fresh Attack built from that name alone is what
					// RemoveAttack receives.
					currentUnit.RemoveAttack(new Attack(args[2]));
				}
				else
				{
					Console.WriteLine("Usage: attack remove [name].");
				}
				break;
			case "set":
				// Any word count other than five prints nothing for "attack set".
				if (args.Length == 5)
				{
					var attackName = args[2];
					var targetVar = args[4];
					// GetAttack returns a nullable result; a null means no attack of that name,
					// which is reported below.
					var atk = currentUnit.GetAttack(attackName);
					if (atk != null)
					{
						// atk2 is edited locally, and each branch below hands it back to the unit
						// through SetAttack, or for a rename through RemoveAttack and AddAttack,
						// only after its value passes the checks.
						var atk2 = atk.Value;
						switch (args[3])
						{
						case "name":
							// The attack is removed while it still carries its old name, then
							// renamed and added back, so the unit ends up holding it under the new
							// name.
							currentUnit.RemoveAttack(atk2);
							atk2.Name = targetVar;
							currentUnit.AddAttack(atk2);
							break;
						case "class":
						case "cls":
							// Like "attack add", only the first character is kept, upper-cased, so
							// "melee" and "m" both give 'M'; an empty value leaves the class
							// unchanged.
							char? newClass = targetVar.Length > 0 ? char.ToUpper(targetVar[0]) : null;
							if (newClass != null)
							{
								atk2.WeaponClass = newClass.Value;
								currentUnit.SetAttack(atk2);
							}
							break;
						case "shots":
						case "sts":
							var shots = ParseNumberOrAlertUser(targetVar);
							if (shots != null)
							{
								atk2.Shots = shots.Value;
								currentUnit.SetAttack(atk2);
							}
							break;
						case "range":
						case "rng":
							var range = ParseNumberOrAlertUser(targetVar);
							if (range != null)
							{
								atk2.Range = range.Value;
								currentUnit.SetAttack(atk2);
							}
							break;
						case "stealth":
						case "accuracy":
						case "acc":
							var accuracy = ParseNumberOrAlertUser(targetVar);
							if (accuracy != null)
							{
								if (EnsureValueInRange(accuracy.Value, MIN_DIE_VALUE, MAX_DIE_VALUE))
								{
									atk2.Accuracy = accuracy.Value;
									currentUnit.SetAttack(atk2);
								}
								else
								{
									Console.WriteLine($"Supposed accuracy value {accuracy} is not within the range [{MIN_DIE_VALUE}..{MAX_DIE_VALUE}].");
								}
							}
							break;
						case "penetration":
						case "pen":
							var pen = ParseNumberOrAlertUser(targetVar);
							if (pen != null)
							{
								if (EnsureValueInRange(pen.Value, MIN_MOD_VALUE, MAX_MOD_VALUE))
								{
									atk2.Penetration = pen.Value;
									currentUnit.SetAttack(atk2);
								}
								else
								{
									Console.WriteLine($"Supposed penetration value {pen} is not within the range [{MIN_MOD_VALUE}..{MAX_MOD_VALUE}].");
								}
							}
							break;
						case "deadly":
						case "dmg":
							var dmg = ParseNumberOrAlertUser(targetVar);
							if (dmg != null)
							{
								if (EnsureValueInRange(dmg.Value, 1, 999))
								{
									atk2.Deadly = dmg.Value;
									currentUnit.SetAttack(atk2);
								}
								else
								{
									Console.WriteLine($"Supposed deadly value {dmg} is not within the range [{1}..{999}].");
								}
							}
							break;
						case "blast":
						case "bls":
							var bls = ParseNumberOrAlertUser(targetVar);
							if (bls != null)
							{
								if (EnsureValueInRange(bls.Value, 1, 999))
								{
									atk2.Blast = bls.Value;
									currentUnit.SetAttack(atk2);
								}
								else
								{
									Console.WriteLine($"Supposed blast value {bls} is not within the range [{1}..{999}].");
								}
							}
							break;
						case "sniper":
						case "snp":
						case "precision":
						case "prc":
							atk2.Sniper = targetVar != "0" && targetVar.ToLower() != "n";
							currentUnit.SetAttack(atk2);
							break;
						case "medkit":
						case "med":
						case "heal":
							atk2.Medkit = targetVar != "0" && targetVar.ToLower() != "n";
							currentUnit.SetAttack(atk2);
							break;
						default:
							Console.WriteLine("Usage: attack set [name] [field] [value]. See 'help attack set'");
							break;
						}
					}
					else
					{
						Console.WriteLine($"An attack by the name {attackName} could not be found.");
					}
				}
				break;
			default:
				Console.WriteLine("Usage: attack [add/remove/set] [name] [[field] [value]]. See 'help attack'");
				break;
			}
			break;
		case "simulate":
		case "battle":
			try
			{
				// Any word count other than four prints nothing. The count is passed on as typed,
				// without a range check.
				if (args.Length == 4)
				{
					// An unknown unit name throws KeyNotFoundException, and its message is printed.
					var attacker = library[args[1]];
					var target = library[args[2]];
					var times = ParseNumberOrAlertUser(args[3]);
					if (times != null)
					{
						// SimulateBulk runs the given number of battles between the two library
						// units and returns the tallies as a tuple of wins, draws and losses,
						// printed from the attacker's side.
						var (wins, draws, losses) = Battle.SimulateBulk(times.Value, attacker, target);
						Console.WriteLine($"{args[1]} vs {args[2]}: {wins} wins, {draws} draws, {losses} losses");
					}
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
			break;
		}
		return true;
	}
	/// <summary>
	/// Returns the parsed integer, or prints an alert and returns null. Text that is not a number,
	/// or one outside the int range such as "99999999999", fails TryParse and gives null.
	/// </summary>
	private static int? ParseNumberOrAlertUser(string input)
	{
		if (int.TryParse(input, out var v)) return v;
		Console.WriteLine($"Invalid Integer Input: {input}");
		return null;
	}
	/// <summary>
	/// Both bounds are inclusive: with 2..6, the values 2 and 6 pass while 1 and 7 fail. Nothing is
	/// printed on failure, so each caller writes its own message or none.
	/// </summary>
	private static bool EnsureValueInRange(int value, int min, int max)
	{
		if (value < min) return false;
		if (value > max) return false;
		return true;
	}
	/// <summary>
	/// Die-roll fields such as defense, morale and accuracy use 2..6, and new units start at 4.
	/// </summary>
	private const int MIN_DIE_VALUE = 2;
	private const int MAX_DIE_VALUE = 6;
	private const int DEFAULT_DIE_VALUE = 4;
	/// <summary>
	/// Modifier fields such as stealth, parry, fear and penetration use 0..4.
	/// </summary>
	private const int MIN_MOD_VALUE = 0;
	private const int MAX_MOD_VALUE = 4;
	static void Main(string[] args)
	{
		// The starting unit gets its Pistol attack here, before the first prompt, so that unit
		// begins with one attack.
		currentUnit.AddAttack(new Attack("Pistol"));
		Console.WriteLine(
			"Hello, World!\n" +
			"Warlite Unit Creator v1.5.0"
		);
		while (CommandProcess()) ;
	}
}
