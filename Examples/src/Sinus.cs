/*
 * Computes Math.Sin of the Scalar on port in, in radians, and publishes it on port out.
 */
using System;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Numerics; 

namespace Examples
{
	/// <summary>
	/// Sinus
	/// </summary>
	[ModuleInfo("Jane Doe", "Module calculates sinus of given number.", IconName="Sinus.ico", Category="Example")]
	[PortInfo("in", "Independent variable")]
	[PortInfo("out", "Dependent variable")]
	public class Sinus : Module
	{
		/// <summary>
		/// One Scalar is reused on every Execute; each run overwrites its Value before sending it.
		/// </summary>
		private Scalar y = new Scalar();

		public Sinus() : base()
		{
			AddInPort("in", typeof(Scalar));
			AddOutPort("out", typeof(Scalar));
		}

		public override void Execute()
		{
			Scalar x = (Scalar) GetInput("in");
			y.Value = Math.Sin(x.Value);
			SetOutput("out", y);
		}
	}
}
