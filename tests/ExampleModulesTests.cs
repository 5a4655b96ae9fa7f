/*
 * xUnit tests that wire example modules by hand with Module.Connect, run them in order with Run,
 * and check the data and SameData flag left on output ports. They cover summing, a number source's
 * fixed and random modes and its setup panel, culture-independent numbers, mask convolution, a
 * graph that pulls a sine module, and a module whose output follows its input's type.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Examples;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Numerics;
using Jaldefen.Mve.Testing;
using Jaldefen.Mve.Visualization;
using Xunit;

namespace MveTests {
	public class SumatorTests {
		static NumberSource Number(string config) {
			NumberSource source = new NumberSource();
			source.ReadConfig(Host.Config(config));
			return source;
		}

		/// <summary>
		/// Asserting on Connect makes a refused or mistyped link fail the test here rather than at
		/// the run.
		/// </summary>
		static void Link(Module from, string output, Module to, string input) {
			Assert.True(Module.Connect(from.GetOutPort(output), to.GetInPort(input)));
		}

		[Theory]
		[InlineData(typeof(Sumator))]
		[InlineData(typeof(AllEventSumator))]
		public void SumsAndResendsSameSumWhenBothInputsAreSame(Type type) {
			NumberSource a = Number("2.5"), b = Number("4");
			Module sum = (Module)Activator.CreateInstance(type);
			Link(a, "Output", sum, "A");
			Link(b, "Output", sum, "B");
			// Two identical passes: the first must give fresh data, and the second, with both
			// fixed sources repeating, must resend the sum 6.5 (2.5 + 4) flagged as same data.
			foreach (bool same in new[] { false, true }) {
				// The sources run before the sum so that its inputs hold data when it runs.
				a.Run(); b.Run(); sum.Run();
				OutPort port = sum.GetOutPort("Sum");
				Assert.Equal(6.5, ((ScalarNumber)port.Data).Val);
				Assert.Equal(same, port.SameData);
			}
		}

		[Fact]
		public void AllEventSumatorLogsEveryEvent() {
			// Everything the lambda prints is returned as the log that the asserts below search.
			string log = Host.Console(() => {
				NumberSource a = Number("1"), b = Number("2");
				AllEventSumator sum = new AllEventSumator { Name = "sum" };
				a.Name = "a";
				sum.Create();
				Link(a, "Output", sum, "A");
				Link(b, "Output", sum, "B");
				sum.StartSimulation();
				a.Run(); b.Run(); sum.Run();
				sum.EndSimulation();
				// Disconnect must still be allowed, and the attempt must appear in the log.
				Assert.True(Module.Disconnect(sum.GetInPort("A")));
			});
			Assert.Contains("Modul Sumator has been created and assigned to map.", log);
			Assert.Contains("Someone from module a is trying to connect on port A in module sum.", log);
			Assert.Contains("DataReady at port: B", log);
			Assert.Contains("State of module sum changed to Running", log);
			Assert.Contains("State of module sum changed to Ready", log);
			Assert.Contains("Object : sum simulation started.", log);
			Assert.Contains("Object : sum simulation ended.", log);
			Assert.Contains("Someone is trying to disconnect port A in module sum.", log);
		}
	}

	public class NumberSourceTests {
		public static ScalarNumber Run(NumberSource source) {
			source.Run();
			return (ScalarNumber)source.GetOutPort("Output").Data;
		}

		[Fact]
		public void FixedValueIsNewDataOnceThenSame() {
			NumberSource source = new NumberSource();
			source.ReadConfig(Host.Config("3.5"));
			Assert.Equal(3.5, Run(source).Val);
			Assert.False(source.GetOutPort("Output").SameData);
			Assert.Equal(3.5, Run(source).Val);
			Assert.True(source.GetOutPort("Output").SameData);
		}

		[Fact]
		public void RandomModeSendsNewNumbers() {
			NumberSource source = new NumberSource();
			double first = Run(source).Val, second = Run(source).Val;
			Assert.NotEqual(first, second);
			Assert.InRange(second, 0, 1);
			Assert.False(source.GetOutPort("Output").SameData);
		}

		[Theory]
		[InlineData("random")]
		[InlineData("-7.25")]
		public void ConfigAndDeepCopyKeepModeAndValue(string config) {
			NumberSource source = new NumberSource();
			source.ReadConfig(Host.Config(config));
			Host.ConfigRoundTrip(source, new NumberSource());
			// The copy's written config must equal the text read in, "random" or "-7.25", so
			// DeepCopy keeps both mode and value.
			Assert.Equal(config, Host.Written(source.DeepCopy()).InnerText);
		}

		[Fact]
		public void SetupOkSwitchesModeAndResetsSameData() {
			NumberSource source = new NumberSource();
			source.ReadConfig(Host.Config("2"));
			Run(source);
			Run(source);
			ModuleSetup setup = source.InvokeSetup();
			// Clearing the single check box and setting the number box to 8 gives a fixed 8, and
			// the next run must count as new data although same data was sent before.
			setup.Controls.OfType<CheckBox>().Single().Checked = false;
			setup.Controls.OfType<NumericUpDown>().Single().Value = 8;
			Assert.True(setup.OnOkClick());
			Assert.Equal(8, Run(source).Val);
			Assert.False(source.GetOutPort("Output").SameData);
			setup = source.InvokeSetup();
			// Checking the box again switches back to random, which shows in the written config.
			setup.Controls.OfType<CheckBox>().Single().Checked = true;
			Assert.True(setup.OnOkClick());
			Assert.Equal("random", Host.Written(source).InnerText);
		}
	}

	public class ScalarNumberTests {
		static void InCulture(string name, Action action) {
			// The old culture is restored in finally, even when the action throws.
			CultureInfo old = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
			try { action(); }
			finally { Thread.CurrentThread.CurrentCulture = old; }
		}

		[Fact]
		public void WrittenNumberReadsBackUnderAnotherCulture() {
			StringWriter text = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(text);
			writer.WriteStartElement("n");
			// The number is written under cs-CZ, whose decimal separator is a comma, and read
			// under en-US, so -12.5 survives only if neither side uses the thread culture.
			InCulture("cs-CZ", () => new ScalarNumber { Val = -12.5 }.WriteData(writer));
			writer.WriteEndElement();
			XmlTextReader reader = new XmlTextReader(new StringReader(text.ToString()));
			reader.Read();
			ScalarNumber read = new ScalarNumber();
			InCulture("en-US", () => read.ReadData(reader));
			Assert.Equal(-12.5, read.Val);
			NumberSource source = new NumberSource();
			source.ReadConfig(Host.Config("2.5"));
			XmlElement config = null;
			InCulture("cs-CZ", () => config = Host.Written(source));
			InCulture("en-US", () => source.ReadConfig(config));
			Assert.Equal(2.5, NumberSourceTests.Run(source).Val);
		}

		[Fact]
		public void DeepCopyIsSeparate() {
			ScalarNumber number = new ScalarNumber { Val = 3 };
			ScalarNumber copy = (ScalarNumber)number.DeepCopy();
			copy.Val = 4;
			Assert.Equal(3, number.Val);
		}

		[Fact]
		public void ZeroOutputPrintsWarning() {
			NumberSource source = new NumberSource();
			source.ReadConfig(Host.Config("0"));
			Assert.Contains("Warning! Number equals zero.", Host.Console(source.Run));
		}
	}

	public class ConvolutionTests {
		/// <summary>
		/// Builds a 3x3 image whose red channel comes from the arguments row by row, with i % 3 as
		/// x and i / 3 as y; green is 0.5 and blue is 0.
		/// </summary>
		static RegGrid2D Image(params float[] red) {
			RegGrid2D image = new RegGrid2D(3, 3);
			UniformDataArray2D colours = new UniformDataArray2D(typeof(ColorRGBA), 3, 3);
			for (int i = 0; i < 9; i++)
				colours[i % 3, i / 3] = new ColorRGBA(red[i], 0.5f, 0);
			image.AddCellAttrs(typeof(ColorRGBA).Name, colours);
			return image;
		}

		/// <summary>
		/// The mask module is linked and run so that the Mask port holds data, the image is put on
		/// the Image port, and the red channel comes back in the same row order.
		/// </summary>
		static float[] Convolve(Module mask, RegGrid2D image) {
			Convolution convolution = new Convolution();
			Assert.True(Module.Connect(mask.GetOutPort("Mask"), convolution.GetInPort("Mask")));
			mask.Run();
			Source.Into(convolution, "Image", image);
			convolution.Run();
			UniformDataArray2D result = (UniformDataArray2D)((RegGrid2D)convolution.GetOutPort("Result").Data).GetCellAttrs("ColorRGBA");
			return Enumerable.Range(0, 9).Select(i => ((ColorRGBA)result[i % 3, i / 3]).RedF).ToArray();
		}

		[Fact]
		public void IdentityMaskLeavesImageUnchanged() {
			float[] red = { 1, 2, 3, 4, 5, 6, 7, 8, 9 };
			Assert.Equal(red, Convolve(new ConvSource(), Image(red)));
		}

		[Fact]
		public void EdgesSumFewerTerms() {
			ConvSource ones = new ConvSource();
			// An all-ones mask over an all-ones image gives the number of neighbours inside the
			// image: 4 at corners, 6 on edges and 9 in the centre, so pixels outside add nothing.
			ones.ReadConfig(Host.Attributes("pos00='1' pos01='1' pos02='1' pos10='1' pos11='1' pos12='1' pos20='1' pos21='1' pos22='1'"));
			Assert.Equal(new float[] { 4, 6, 4, 6, 9, 6, 4, 6, 4 }, Convolve(ones, Image(1, 1, 1, 1, 1, 1, 1, 1, 1)));
		}

		[Theory]
		[InlineData(3, 1)]
		[InlineData(2, 2)]
		public void RefusesMaskNotSquareWithOddSide(int width, int height) {
			UniformDataArray2D mask = new UniformDataArray2D(typeof(Scalar), width, height);
			Convolution convolution = new Convolution();
			Source.Into(convolution, "Mask", mask);
			Source.Into(convolution, "Image", Image(1, 1, 1, 1, 1, 1, 1, 1, 1));
			Assert.Equal("Incorrect mask format.", Assert.Throws<MveException>(() => convolution.Run()).Message);
		}
	}

	public class GraphAndPortsTests {
		[Fact]
		public void GenerateGraphPullsSinus() {
			GenerateGraph graph = new GenerateGraph();
			Sinus sinus = new Sinus();
			Assert.True(Module.Connect(graph.GetOutPort("x"), sinus.GetInPort("in")));
			Assert.True(Module.Connect(sinus.GetOutPort("out"), graph.GetInPort("y")));
			// Only graph is run, so the 100 values sin(0.1 i) can arrive only if graph pulls sinus
			// for each x.
			graph.Run();
			VectorND values = (VectorND)graph.GetOutPort("graph").Data;
			for (int i = 0; i < 100; i++)
				Assert.Equal(Math.Sin(0.1 * i), values[i], 12);
		}

		[Fact]
		public void PromennePortyMirrorsLinkedType() {
			// The output port exists only while the input is linked and takes the linked output's
			// type; a refused link, here from a mask, adds none.
			PromennePorty ports = new PromennePorty();
			InPort input = ports.GetInPort("input");
			Assert.True(Module.Connect(new NumberSource().GetOutPort("Output"), input));
			Assert.Equal(typeof(ScalarNumber), ports.GetOutPort("output").PortType);
			Assert.True(Module.Disconnect(input));
			Assert.Null(ports.GetOutPort("output"));
			Assert.True(Module.Connect(new GenerateGraph().GetOutPort("graph"), input));
			Assert.Equal(typeof(VectorND), ports.GetOutPort("output").PortType);
			Assert.True(Module.Disconnect(input));
			Assert.False(Module.Connect(new ConvSource().GetOutPort("Mask"), input));
			Assert.Null(ports.GetOutPort("output"));
		}
	}
}
