using System;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Numerics;

namespace Examples
{
	/// <summary>
	/// Module Sumator is sample module, it provides two input number A and B as a ScalarNumber.
	/// Output is their sum.
	/// </summary>
	[ModuleInfo("Jane Doe", "Sample module. It sums two input numbers.", Category = "Example", IconName="Sumator.ico")]
	[PortInfo("Sum", "Sum of numbers A + B")]
	[PortInfo("A", "Input number A")]
	[PortInfo("B", "Input number B")]
	public class Sumator : Module
	{
		/// <summary>
		/// Kept between runs because the unchanged-input path resends this instance with its
		/// previous value.
		/// </summary>
		ScalarNumber sum;

        /// <summary>
        /// Constructor which add two input ports (A an B) and one output port to the module.
        /// </summary>
		public Sumator() : base()
		{
			AddInPort("A", typeof(ScalarNumber));
			AddInPort("B", typeof(ScalarNumber));
			AddOutPort("Sum", typeof(ScalarNumber));
			sum = new ScalarNumber();
		}

		/// <summary>
		/// This method make run of module. If input data on port are same with data were on ports
		/// before execution call, output is same with last output. Output port have set attribute
		/// "SameData" to true in that situation.
		/// </summary>
		public override void Execute()
		{
			ScalarNumber a, b;
			a = (ScalarNumber) GetInput("A");
			b = (ScalarNumber) GetInput("B");

			// Prints the trace flag on every run.
			System.Console.WriteLine("Globals.useTrace = " + Globals.useTrace);
			
			// When both inputs are unchanged the last sum is resent flagged as same data, so
			// downstream work can be skipped.
			if (IsDataSame("A") && IsDataSame("B"))
				SetOutput("Sum", sum, true);
			else
			{
				sum.Val = a.Val + b.Val;
				SetOutput("Sum", sum);
			}
		

		}
	}
}
