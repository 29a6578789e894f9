/*
 * Shows an integer between min and max as a label plus a row of slots, with fills marking how far
 * the value is from min, or from max when inverted. The less and more buttons step it by one,
 * clamp it, and notify ValueChanged.
 */
using Godot;
using System;

public partial class PointDistributor : PanelContainer
{
	[Export]
	Button less;
	[Export]
	Button more;
	[Export]
	Label label;
	[Export]
	Control[] slots;
	[Export]
	ColorRect[] fills;
	[Export]
	int min;
	[Export]
	int max;
	[Export]
	int baseValue;
	[Export]
	bool inverted;
	[Export]
	string prefix;
	[Export]
	string suffix;

	internal Action<int> ValueChanged;

	int _value;
	/// <summary>
	/// Assigning Value refreshes the display but does not raise ValueChanged.
	/// </summary>
	internal int Value
	{
		get
		{
			return _value;
		}
		set
		{
			GD.Print($"Set value to {value}");
			_value = value;
			InjectUI();
		}
	}

	public override void _Ready()
	{
		// When inverted, less raises the value and more lowers it.
		if (!inverted)
		{
			less.Pressed += Decrement;
			more.Pressed += Increment;
		}
		else
		{
			less.Pressed += Increment;
			more.Pressed += Decrement;
		}

		Value = baseValue;
		InjectUI();
	}

	void InjectUI()
	{
		var difference = max - min;
		// With min 2, max 6 and Value 4, four slots show; two fills show either way. fills needs
		// at least as many entries as slots.
		var filled = inverted ? max - Value : Value - min;
		for (int i = 0; i < slots.Length; i++)
		{
			slots[i].Visible = i < difference;
			fills[i].Visible = i < filled;
		}
		label.Text = $"{prefix}{Value}{suffix}";
	}

	void Decrement()
	{
		Value--;
		if (Value < min)
		{
			Value = min;
		}
		InjectUI();
		ValueChanged?.Invoke(Value);
	}

	void Increment()
	{
		Value++;
		if (Value > max)
		{
			Value = max;
		}
		InjectUI();
		ValueChanged?.Invoke(Value);
	}
}
