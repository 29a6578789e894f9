/*
 * Lowers the other spinner whenever this value times the other's value would exceed product.
 */
using Godot;

public partial class MutualSpinner : SpinBox
{
	[Export]
	private int product;
	[Export]
	private SpinBox other;

	public override void _Ready()
	{
		ValueChanged += SetOtherMaximum;
	}

	private void SetOtherMaximum(double value)
	{
		if (value * other.Value > product)
		{
			other.Value = (int)(product / value);
		}
	}
}
