/*
 * Sculpt operation kinds numbered explicitly from 0 to 11. Each carries a Description attribute
 * that repeats its name, so display text can be read through reflection.
 */
using System.ComponentModel;

namespace Clayoo.Kernel.Sculpt
{
	public enum OperationTypes
	{
		[Description("Brush")] Brush = 0,
		[Description("Crease")] Crease = 1,
		[Description("Flatten")] Flatten = 2,
		[Description("Inflate")] Inflate = 3,
		[Description("Pinch")] Pinch = 4,
		[Description("Smooth")] Smooth = 5,
		[Description("Twist")] Twist = 6,
		[Description("Drag")] Drag = 7,
		[Description("Translate")] Translate = 8,
		[Description("Rotate")] Rotate = 9,
		[Description("Scale")] Scale = 10,
		[Description("Extrude")] Extrude = 11
	}
}
