/*
 * Samples a function supplied by a connected module: for x = 0, 0.1, ..., 9.9 it publishes x,
 * reads y back and stores it in a 100-element VectorND sent out as graph.
 */
using Jaldefen.Mve.Numerics;
using Jaldefen.Mve.Core;

namespace Examples
{
	/// <summary>
	/// GenerateGraph
	/// </summary>
	[ModuleInfo("Jane Doe", "Module creates 100 samples of connected function in <0, 10> interval.",
		Category="Examples")]
	[PortInfo("x", "Output indepenedent variable.")]
	[PortInfo("y", "Input dependent variable.")]
	[PortInfo("graph", "Output generated graph.")]
	public class GenerateGraph : Module
	{
		public GenerateGraph() : base()
		{
			AddOutPort("graph", typeof(VectorND));
			AddOutPort("x", typeof(Scalar), false);
			AddInPort("y", typeof(Scalar), true, false);
		}

		public override void Execute()
		{
			VectorND res = new VectorND(new double[100]);
			Scalar s;
			s = new Scalar();

			for (int i = 0; i < 100 ; i++)
			{
				s.Value = i * 0.1;
				SetOutput("x", s);
				// Called after x is set and before y is read, so each stored sample pairs with the
				// current x.
				UpdateInput("y");
				Scalar y = (Scalar) GetInput("y");
				res[i] = y.Value;
			}


			SetOutput("graph", res);

		}
	}
}
