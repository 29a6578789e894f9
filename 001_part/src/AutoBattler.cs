/*
 * Runs many simulated battles between two units and shows the win, draw and loss percentages on a
 * label. Both sides start as Unit.Default(). SetLeft and SetRight replace a side and show its
 * name. Simulate runs the matchup twice, once with each unit passed first to Battle.SimulateBulk.
 */
using System;
using Godot;
using Warlite;

public partial class AutoBattler : Node
{
	[Export]
	private Label leftLabel;
	[Export]
	private Label rightLabel;
	[Export]
	private Label outputLabel;
	private Unit left = Unit.Default();
	private Unit right = Unit.Default();

	internal void SetLeft(Unit unit)
	{
		left = unit;
		leftLabel.Text = unit.Name;
	}

	internal void SetRight(Unit unit)
	{
		right = unit;
		rightLabel.Text = unit.Name;
	}

	internal void Simulate()
	{
		int iterations = 10000;
		(int leftWins, int draws, int leftLosses) = Battle.SimulateBulk(iterations, left, right);
		(int rightWins, int rightDraws, int rightLosses) = Battle.SimulateBulk(iterations, right, left);

		// Each count is cast to double before dividing, so integer division cannot truncate it.
		// For example, 4537 wins out of 10000 gives 45.37, which rounds to 45%.
		outputLabel.Text = $"<= (W {Math.Round(leftWins * 100 / (double)iterations)}%, D {Math.Round(draws * 100 / (double)iterations)}%, L {Math.Round(leftLosses * 100 / (double)iterations)}%) | (W {Math.Round(rightWins * 100 / (double)iterations)}%, D {Math.Round(rightDraws * 100 / (double)iterations)}%, L {Math.Round(rightLosses * 100 / (double)iterations)}%) =>";
	}
}
