/*
 * Tests two modules: ElevationFilter, which adds a Scalar point attribute scaled from one
 * coordinate axis, and ConvSource, which outputs a 3 by 3 mask of Scalars. Each module is fed
 * through Source or config XML, run, and its output read back; the setup tests fill the dialog
 * controls and press OK.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Numerics;
using Jaldefen.Mve.Testing;
using Jaldefen.Mve.Visualization;
using Xunit;

namespace MveTests {
	public class ElevationFilterTests {
		static Mesh Heights(int axis) {
			Mesh mesh = new Mesh();
			mesh.Points = new UniformDataArray(typeof(Point3D), 3);
			double[] heights = { 2, 6, 3 };
			for (int i = 0; i < 3; i++)
				mesh.Points[i] = axis == 0 ? new Point3D(heights[i], 7, 1) : new Point3D(7, heights[i], 1);
			return mesh;
		}

		static double[] Elevation(ElevationFilter filter, Mesh input) {
			Source.Into(filter, "Mesh", input);
			filter.Run();
			UniformDataArray scalars = ((Mesh)filter.GetOutPort("Mesh").Data).GetPointAttrs("Scalar");
			return Enumerable.Range(0, 3).Select(i => ((Scalar)scalars[i]).Value).ToArray();
		}

		[Fact]
		public void ScalesHeightsToZeroOneAndLeavesInputAlone() {
			Mesh input = Heights(0);
			// With a minimum of 2 and a maximum of 6, the heights scale as (h - 2) / 4, giving 0,
			// 1 and 0.25; a new filter uses the X axis.
			Assert.Equal(new[] { 0, 1, 0.25 }, Elevation(new ElevationFilter(), input));
			// The input must gain no point attributes; the scalars appear only on the output mesh.
			Assert.Empty(input.GetPointAttrsIds());
		}

		[Fact]
		public void SetupOkChangesAxis() {
			ElevationFilter filter = new ElevationFilter();
			ModuleSetup setup = filter.InvokeSetup();
			setup.Controls.OfType<RadioButton>().Single(r => r.Text == "Y").Checked = true;
			Assert.True(setup.OnOkClick());
			Assert.Equal(new[] { 0, 1, 0.25 }, Elevation(filter, Heights(1)));
		}

		[Fact]
		public void RefusesPointsThatAreNotPoint3D() {
			Mesh mesh = new Mesh();
			mesh.Points = new UniformDataArray(typeof(Normal3D), 0);
			ElevationFilter filter = new ElevationFilter();
			Source.Into(filter, "Mesh", mesh);
			Assert.Equal("Only Point3D are allowed in ElevationFilter.", Assert.Throws<MveException>(() => filter.Run()).Message);
		}
	}

	public class ConvSourceTests {
		static double[] Mask(ConvSource source) {
			source.Run();
			UniformDataArray2D mask = (UniformDataArray2D)source.GetOutPort("Mask").Data;
			// The index i % 3 varies fastest, so the flat array lists mask[0,0], mask[1,0],
			// mask[2,0], then the next column.
			return Enumerable.Range(0, 9).Select(i => ((Scalar)mask[i % 3, i / 3]).Value).ToArray();
		}

		[Fact]
		public void OutputsIdentityMask() {
			Assert.Equal(new double[] { 0, 0, 0, 0, 1, 0, 0, 0, 0 }, Mask(new ConvSource()));
		}

		[Fact]
		public void ConfigKeepsMaskAndIgnoresIncompleteConfig() {
			ConvSource source = new ConvSource();
			// pos10='4' ends up at mask[1,0], the second entry of the flat array read by Mask.
			source.ReadConfig(Host.Attributes("pos00='1' pos01='2' pos02='3' pos10='4' pos11='5' pos12='6' pos20='7' pos21='8' pos22='9.5'"));
			ConvSource copy = new ConvSource();
			copy.ReadConfig(Host.Written(source));
			Assert.Equal(new[] { 1, 4, 7, 2, 5, 8, 3, 6, 9.5 }, Mask(copy));
			// A config that names only two of the nine positions is ignored, and the mask stays as
			// it was.
			copy.ReadConfig(Host.Attributes("pos00='0' pos01='0'"));
			Assert.Equal(new[] { 1, 4, 7, 2, 5, 8, 3, 6, 9.5 }, Mask(copy));
		}

		static double[] SetupOk(string entry, string centre) {
			ConvSource source = new ConvSource();
			ModuleSetup setup = source.InvokeSetup();
			foreach (TextBox box in setup.Controls.OfType<TextBox>())
				box.Text = entry;
			// The centre box is set after every box got the common entry.
			setup.Controls.OfType<TextBox>().Single(b => b.Name == "textBox11").Text = centre;
			Assert.True(setup.OnOkClick());
			return Mask(source);
		}

		[Fact]
		public void SetupOkScalesEntriesToSumOne() {
			// Nine ones sum to 9, so each entry is scaled to 1/9.
			Assert.All(SetupOk("1", "1"), v => Assert.Equal(1.0 / 9, v, 12));
		}

		[Fact]
		public void SetupOkKeepsMaskSummingToZero() {
			// Here the entries sum to zero and come back unchanged.
			Assert.Equal(new double[] { 1, 1, 1, 1, -8, 1, 1, 1, 1 }, SetupOk("1", "-8"));
		}
	}
}
