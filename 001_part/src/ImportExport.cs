/*
 * Saves the army held by newButton to files and loads it back. The save and load buttons open file
 * dialogs, and each dialog's FileSelected event calls Save or Load. Save writes the slot list as
 * indented JSON and also writes a readable text summary. Load passes each decoded slot to
 * newButton.ImportUnit. ArmySlot pairs a unit with a quantity under the JSON names unit_type and
 * quantity.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using Godot;
using Warlite;

public struct ArmySlot
{
	[System.Text.Json.Serialization.JsonPropertyName("unit_type")]
	public Unit UnitType { get; set; }
	[System.Text.Json.Serialization.JsonPropertyName("quantity")]
	public int Quantity { get; set; }

	public ArmySlot(Unit unitType, int quantity)
	{
		UnitType = unitType;
		Quantity = quantity;
	}
}

public partial class ImportExport : Node
{
	[Export]
	private NewUnitButton newButton;
	[Export]
	private Button saveButton;
	[Export]
	private Button loadButton;
	[Export]
	private FileDialog saveMenu;
	[Export]
	private FileDialog loadMenu;


	public override void _Ready()
	{
		saveButton.Pressed += StartSave;
		loadButton.Pressed += StartLoad;
		saveMenu.FileSelected += Save;
		loadMenu.FileSelected += Load;
	}

	private void StartSave()
	{
		saveMenu.Show();
	}

	private void StartLoad()
	{
		loadMenu.Show();
	}

	private void Save(string path)
	{
		GD.Print("Saving: " + path);
		// Removes the chosen extension so both output files share one base name. For example,
		// "/a/army.json" becomes "/a/army", which then gives "/a/army.json" and "/a/army.txt".
		path = Path.GetDirectoryName(path) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(path);
		GD.Print("Saving: " + path);

		List<ArmySlot> units = newButton.GetAllUnits();

		JsonSerializerOptions options = new JsonSerializerOptions { WriteIndented = true };
		string data = JsonSerializer.Serialize(units, options);

		File.WriteAllText(path + ".json", data);

		StringBuilder stringBuilder = new();
		// The summary starts with the file name and the army cost, then a blank line, then one "Nx
		// Unit" line for each slot.
		stringBuilder.Append(Path.GetFileNameWithoutExtension(path) + " (" + newButton.ArmyCostString() + ")\n\n");
		foreach (ArmySlot unit in units)
		{
			stringBuilder.Append(unit.Quantity + "x " + unit.UnitType.ToString() + "\n");
		}
		File.WriteAllText(path + ".txt", stringBuilder.ToString());
	}

	private void Load(string path)
	{
		string data = File.ReadAllText(path);
		// Any failure with the slot-list format falls through to the older dictionary format, and
		// if that also fails, nothing more is imported and the error is printed.
		try
		{
			List<ArmySlot>? armySlots = JsonSerializer.Deserialize<List<ArmySlot>>(data);

			if (armySlots is not null)
			{
				foreach (ArmySlot armySlot in armySlots)
				{
					GD.Print(armySlot.ToString());
					newButton.ImportUnit(armySlot.UnitType, armySlot.Quantity);
				}
			}
		}
		catch
		{
			// Try old import style
			try
			{
				// In the older format the dictionary keys are ignored, and each stored unit is
				// imported with quantity 1.
				Dictionary<string, Unit>? imported = JsonSerializer.Deserialize<Dictionary<string, Unit>>(data);

				if (imported is not null)
				{
					foreach (Unit unit in imported.Values)
					{
						newButton.ImportUnit(unit, 1);
					}
				}
			}
			catch (System.Exception e)
			{
				GD.Print("Could not load " + path + ": " + e.Message);
			}
		}
	}
}
