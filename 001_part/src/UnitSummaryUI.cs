using Godot;
using System;
using Warlite;

public partial class UnitSummaryUI : PanelContainer
{

	[Export] public SpinBox quantityUI;
	[Export] public LineEdit defenseUI;
	[Export] public LineEdit speedUI;
	[Export] public LineEdit attackUI;
	[Export] public LineEdit targetUI;
	[Export] public LineEdit perModelUI;
	[Export] public LineEdit costUI;
	[Export] private Label nameUI;

	[Export] public Button editButton;
	[Export] public Button deleteButton;
	[Export] public Button leftSet;
	[Export] public Button rightSet;

	public Unit savedUnit;

	/// <summary>
	/// Keeps the unit and then fills the fields from it.
	/// </summary>
	public void SetUnit(Unit unit)
	{
		savedUnit = unit;
		InjectUI(unit);
	}

	public void InjectUI(Unit unit)
	{
		Visible = true;
		defenseUI.Text = Math.Round(unit.VirtualHealth(), 2).ToString();
		speedUI.Text = Math.Round(unit.MovementScore(), 2).ToString();
		attackUI.Text = Math.Round(unit.PowerRating(), 2).ToString();
		targetUI.Text = Math.Round(unit.RangeRating(), 2).ToString();
		// The cost is truncated, not rounded, before display. TotalCost parses this text, so it
		// must stay a plain integer string.
		int cost = (int)unit.Evaluate();
		// Per-model cost is the truncated cost over Models, e.g. 25 / 4 = 6.25.
		perModelUI.Text = Math.Round((double)cost / unit.Models, 2).ToString();
		costUI.Text = cost.ToString();
		nameUI.Text = unit.Name;
	}
	public int UnitCount()
	{
		return (int)quantityUI.Value;
	}
	public int TotalCost()
	{
		// Reads the cost back from the text InjectUI wrote, so it needs SetUnit or InjectUI to run
		// first; text that is not a number counts as 0. The SpinBox value is cut toward zero, and
		// the product can overflow int.
		int.TryParse(costUI.Text, out int cost);
		return (int)quantityUI.Value * cost;
	}

}
