/*
 * Manages the army list: each press adds a summary row for a default Infantry unit and loads it
 * into the shared editor, and ImportUnit adds a row for a given unit and quantity. Every row is
 * kept in unitTypes, and its edit, delete, quantity, cost and left/right buttons are wired to the
 * editor, the auto battler and the army total. The total label is recomputed from all rows
 * whenever a row's quantity or cost changes, a row is deleted, or the editor's save button is
 * pressed.
 */
using Godot;
using System.Collections.Generic;

public partial class NewUnitButton : Button
{
	[Export]
	PackedScene unitSummaryTemplate;
	[Export]
	Control unitSummaryParent;
	[Export]
	UnitUI unitUI;
	[Export]
	Label armyCost;
	[Export]
	AutoBattler autoBattler;

	/// <summary>
	/// Holds one entry per live summary row; totals and GetAllUnits read only this list, so rows
	/// must be removed here when deleted.
	/// </summary>
	List<UnitSummaryUI> unitTypes = new List<UnitSummaryUI>();

	public override void _Ready()
	{
		unitUI.saveButton.Pressed += CalculateArmyCost;
	}

    public override void _Pressed()
    {
		Warlite.Unit newUnit = new Warlite.Unit("Infantry", 6, 1, 6, 4, 4, Warlite.MoveClass.Normal);
		UnitSummaryUI newSummary = unitSummaryTemplate.Instantiate<UnitSummaryUI>();
		unitTypes.Add(newSummary);

		newSummary.SetUnit(newUnit);
		unitSummaryParent.AddChild(newSummary);
		// Saves whatever the editor currently holds before switching it to the new row.
		unitUI.SaveUnit();
		unitUI.LoadUnit(newSummary);
		unitUI.ShowCost(newUnit);

		newSummary.editButton.Pressed += () => 
		{
			unitUI.LoadUnit(newSummary);
			unitUI.ShowCost(newSummary.savedUnit);
		};

		newSummary.deleteButton.Pressed += () =>
		{
			// The editor is only unlinked and hidden if it is showing the row being deleted.
			if (unitUI.currentLinkedSummary == newSummary)
			{
				unitUI.currentLinkedSummary = null;
				unitUI.Visible = false;
			}
			unitTypes.Remove(newSummary);
			// The total is recomputed after removal so the deleted row no longer counts.
			CalculateArmyCost();
			newSummary.QueueFree();
		};

		newSummary.quantityUI.ValueChanged += (x) => CalculateArmyCost();

		newSummary.costUI.TextChanged += (x) => CalculateArmyCost();

		newSummary.leftSet.Pressed += () => 
		{
            autoBattler.SetLeft(newSummary.savedUnit);
        };

		newSummary.rightSet.Pressed += () => 
		{
			autoBattler.SetRight(newSummary.savedUnit);
		};
    }

	internal void ImportUnit(Warlite.Unit unit, int quantity)
	{
		UnitSummaryUI newSummary = unitSummaryTemplate.Instantiate<UnitSummaryUI>();
		unitTypes.Add(newSummary);

		newSummary.SetUnit(unit);
		unitSummaryParent.AddChild(newSummary);

		newSummary.editButton.Pressed += () =>
		{
			unitUI.LoadUnit(newSummary);
			// Imported rows copy their cost text into the editor instead of calling ShowCost.
			unitUI.costUI.Text = newSummary.costUI.Text;
		};

		newSummary.deleteButton.Pressed += () =>
		{
			if (unitUI.currentLinkedSummary == newSummary)
			{
				unitUI.currentLinkedSummary = null;
				unitUI.Visible = false;
			}
			unitTypes.Remove(newSummary);
			CalculateArmyCost();
			newSummary.QueueFree();
		};

		newSummary.quantityUI.ValueChanged += (x) => CalculateArmyCost();
		newSummary.quantityUI.Value = quantity;

		newSummary.costUI.TextChanged += (x) => CalculateArmyCost();

		newSummary.leftSet.Pressed += () =>
		{
			autoBattler.SetLeft(newSummary.savedUnit);
		};

		newSummary.rightSet.Pressed += () =>
		{
			autoBattler.SetRight(newSummary.savedUnit);
		};
	}

	private void CalculateArmyCost()
    {
        armyCost.Text = ArmyCostString();
    }

	/// <summary>
	/// Sums unit counts and costs over all rows; for example, rows of 10 units at 60 pts and 5
	/// units at 40 pts give "15 units @ 100 pts", and an empty list gives "0 units @ 0 pts".
	/// </summary>
	internal string ArmyCostString()
	{
		int units = 0;
		int cost = 0;
		foreach (var unit in unitTypes)
		{
			units += unit.UnitCount();
			cost += unit.TotalCost();
		}
		return $"{units} units @ {cost} pts";
	}

	public List<ArmySlot> GetAllUnits()
	{
		List<ArmySlot> armySlots = new List<ArmySlot>();
		foreach (var unit in unitTypes)
		{
			// The quantity control's value is truncated to an int for the slot.
			ArmySlot slot = new ArmySlot(unit.savedUnit, (int)unit.quantityUI.Value);
			armySlots.Add(slot);
		}
		return armySlots;
	}
}
