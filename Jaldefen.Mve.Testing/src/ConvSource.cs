/*
 * Supplies a 3x3 scalar convolution mask to downstream modules and lets the user edit it.
 * ConvSource owns the mask, emits it on the Mask port in Execute, and saves and restores it as
 * nine XML attributes through WriteConfig and ReadConfig. ConvSourceSetup shows the same mask in a
 * grid of text boxes. On OK it parses the boxes, normalizes the values and swaps in a new array,
 * which reaches the port the next time Execute runs.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Numerics;
using Jaldefen.Mve.Visualization;

namespace Jaldefen.Mve.Testing {
	[ModuleInfo("Jan Example", "Zdroj konvoluční masky")]
	[PortInfo("Mask", "Konvoluční maska.")]
	public class ConvSource : Module {
		/// <summary>
		/// Indexed [x, y], column first: the setup grid shows mask[0, 1] in the first column of the
		/// second row. It starts as the identity kernel, with 1 only at the center. It is internal
		/// so ConvSourceSetup can read it and replace it wholesale.
		/// </summary>
		internal UniformDataArray2D mask = new UniformDataArray2D(typeof(Scalar), 3, 3);

		public ConvSource() {
			AddOutPort("Mask", typeof(UniformDataArray2D));
			mask[0, 0] = new Scalar(0);
			mask[0, 1] = new Scalar(0);
			mask[0, 2] = new Scalar(0);
			mask[1, 0] = new Scalar(0);
			mask[1, 1] = new Scalar(1);
			mask[1, 2] = new Scalar(0);
			mask[2, 0] = new Scalar(0);
			mask[2, 1] = new Scalar(0);
			mask[2, 2] = new Scalar(0);
		}

		public override void Execute() {
			// Passes the current array reference, so a mask replaced by the setup reaches the port
			// only when Execute runs again.
			SetOutput("Mask", mask);
		}

		public override ModuleSetup InvokeSetup() {
			return new ConvSourceSetup(this);
		}

		public override void WriteConfig(XmlElement config) {
			// Attribute posXY holds mask[X, Y], written with the same Globals.nfi format that
			// ReadConfig parses with.
			config.SetAttribute("pos00", ((double)(Scalar)mask[0, 0]).ToString(Globals.nfi));
			config.SetAttribute("pos01", ((double)(Scalar)mask[0, 1]).ToString(Globals.nfi));
			config.SetAttribute("pos02", ((double)(Scalar)mask[0, 2]).ToString(Globals.nfi));
			config.SetAttribute("pos10", ((double)(Scalar)mask[1, 0]).ToString(Globals.nfi));
			config.SetAttribute("pos11", ((double)(Scalar)mask[1, 1]).ToString(Globals.nfi));
			config.SetAttribute("pos12", ((double)(Scalar)mask[1, 2]).ToString(Globals.nfi));
			config.SetAttribute("pos20", ((double)(Scalar)mask[2, 0]).ToString(Globals.nfi));
			config.SetAttribute("pos21", ((double)(Scalar)mask[2, 1]).ToString(Globals.nfi));
			config.SetAttribute("pos22", ((double)(Scalar)mask[2, 2]).ToString(Globals.nfi));
		}

		public override void ReadConfig(XmlElement config) {
			string attr;
			// Values go into a fresh array that replaces mask only after all nine attributes are
			// read. If any attribute is empty, the method returns and the current mask stays as it
			// was. A malformed number makes double.Parse throw, which also leaves mask unchanged.
			UniformDataArray2D newMask = new UniformDataArray2D(typeof(Scalar), 3, 3);
			if ((attr = config.GetAttribute("pos00")).Length == 0) return;
			newMask[0, 0] = (Scalar)double.Parse(attr, Globals.nfi);
			if ((attr = config.GetAttribute("pos01")).Length == 0) return;
			newMask[0, 1] = (Scalar)double.Parse(attr, Globals.nfi);
			if ((attr = config.GetAttribute("pos02")).Length == 0) return;
			newMask[0, 2] = (Scalar)double.Parse(attr, Globals.nfi);
			if ((attr = config.GetAttribute("pos10")).Length == 0) return;
			newMask[1, 0] = (Scalar)double.Parse(attr, Globals.nfi);
			if ((attr = config.GetAttribute("pos11")).Length == 0) return;
			newMask[1, 1] = (Scalar)double.Parse(attr, Globals.nfi);
			if ((attr = config.GetAttribute("pos12")).Length == 0) return;
			newMask[1, 2] = (Scalar)double.Parse(attr, Globals.nfi);
			if ((attr = config.GetAttribute("pos20")).Length == 0) return;
			newMask[2, 0] = (Scalar)double.Parse(attr, Globals.nfi);
			if ((attr = config.GetAttribute("pos21")).Length == 0) return;
			newMask[2, 1] = (Scalar)double.Parse(attr, Globals.nfi);
			if ((attr = config.GetAttribute("pos22")).Length == 0) return;
			newMask[2, 2] = (Scalar)double.Parse(attr, Globals.nfi);
			mask = newMask;
		}
	}

	public class ConvSourceSetup : ModuleSetup {
		/// <summary>
		/// Box names give row then column (textBox10 sits in the second row, first column), the
		/// reverse of the mask's [x, y] order.
		/// </summary>
		private TextBox textBox00;
		private TextBox textBox01;
		private TextBox textBox02;
		private TextBox textBox12;
		private TextBox textBox11;
		private TextBox textBox10;
		private TextBox textBox22;
		private TextBox textBox21;
		private TextBox textBox20;

		private ConvSource convSrc;

		private System.ComponentModel.IContainer components = null;

		public ConvSourceSetup(ConvSource convSrc) {
			InitializeComponent();
			this.convSrc = convSrc;
			// The grid has exactly nine boxes, so any other mask size is rejected.
			if (convSrc.mask.Width != 3 || convSrc.mask.Height != 3 )
				throw new MveException("Mask in ConvSource is not 3x3");
			// Shown values are rounded to two decimals, so confirming without edits stores the
			// rounded numbers; for example, 1/9 appears as 0.11.
			textBox00.Text = ((Scalar)convSrc.mask[0, 0]).Value.ToString("0.00", Globals.nfi);
			textBox10.Text = ((Scalar)convSrc.mask[0, 1]).Value.ToString("0.00", Globals.nfi);
			textBox20.Text = ((Scalar)convSrc.mask[0, 2]).Value.ToString("0.00", Globals.nfi);
			textBox01.Text = ((Scalar)convSrc.mask[1, 0]).Value.ToString("0.00", Globals.nfi);
			textBox11.Text = ((Scalar)convSrc.mask[1, 1]).Value.ToString("0.00", Globals.nfi);
			textBox21.Text = ((Scalar)convSrc.mask[1, 2]).Value.ToString("0.00", Globals.nfi);
			textBox02.Text = ((Scalar)convSrc.mask[2, 0]).Value.ToString("0.00", Globals.nfi);
			textBox12.Text = ((Scalar)convSrc.mask[2, 1]).Value.ToString("0.00", Globals.nfi);
			textBox22.Text = ((Scalar)convSrc.mask[2, 2]).Value.ToString("0.00", Globals.nfi);
		}

		protected override void Dispose(bool disposing) {
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Lays the boxes out as a 3x3 grid, 64 pixels apart across and 24 down, with tab order
		/// running row by row. The constructor overwrites the placeholder texts.
		/// </summary>
		private void InitializeComponent() {
			this.textBox00 = new TextBox();
			this.textBox01 = new TextBox();
			this.textBox02 = new TextBox();
			this.textBox12 = new TextBox();
			this.textBox11 = new TextBox();
			this.textBox10 = new TextBox();
			this.textBox22 = new TextBox();
			this.textBox21 = new TextBox();
			this.textBox20 = new TextBox();
			this.SuspendLayout();
			// 
			// textBox00
			// 
			this.textBox00.Location = new System.Drawing.Point(8, 8);
			this.textBox00.Name = "textBox00";
			this.textBox00.Size = new System.Drawing.Size(56, 20);
			this.textBox00.TabIndex = 0;
			this.textBox00.Text = "textBox1";
			// 
			// textBox01
			// 
			this.textBox01.Location = new System.Drawing.Point(72, 8);
			this.textBox01.Name = "textBox01";
			this.textBox01.Size = new System.Drawing.Size(56, 20);
			this.textBox01.TabIndex = 1;
			this.textBox01.Text = "textBox2";
			// 
			// textBox02
			// 
			this.textBox02.Location = new System.Drawing.Point(136, 8);
			this.textBox02.Name = "textBox02";
			this.textBox02.Size = new System.Drawing.Size(56, 20);
			this.textBox02.TabIndex = 2;
			this.textBox02.Text = "textBox3";
			// 
			// textBox12
			// 
			this.textBox12.Location = new System.Drawing.Point(136, 32);
			this.textBox12.Name = "textBox12";
			this.textBox12.Size = new System.Drawing.Size(56, 20);
			this.textBox12.TabIndex = 5;
			this.textBox12.Text = "textBox4";
			// 
			// textBox11
			// 
			this.textBox11.Location = new System.Drawing.Point(72, 32);
			this.textBox11.Name = "textBox11";
			this.textBox11.Size = new System.Drawing.Size(56, 20);
			this.textBox11.TabIndex = 4;
			this.textBox11.Text = "textBox5";
			// 
			// textBox10
			// 
			this.textBox10.Location = new System.Drawing.Point(8, 32);
			this.textBox10.Name = "textBox10";
			this.textBox10.Size = new System.Drawing.Size(56, 20);
			this.textBox10.TabIndex = 3;
			this.textBox10.Text = "textBox6";
			// 
			// textBox22
			// 
			this.textBox22.Location = new System.Drawing.Point(136, 56);
			this.textBox22.Name = "textBox22";
			this.textBox22.Size = new System.Drawing.Size(56, 20);
			this.textBox22.TabIndex = 8;
			this.textBox22.Text = "textBox7";
			// 
			// textBox21
			// 
			this.textBox21.Location = new System.Drawing.Point(72, 56);
			this.textBox21.Name = "textBox21";
			this.textBox21.Size = new System.Drawing.Size(56, 20);
			this.textBox21.TabIndex = 7;
			this.textBox21.Text = "textBox8";
			// 
			// textBox20
			// 
			this.textBox20.Location = new System.Drawing.Point(8, 56);
			this.textBox20.Name = "textBox20";
			this.textBox20.Size = new System.Drawing.Size(56, 20);
			this.textBox20.TabIndex = 6;
			this.textBox20.Text = "textBox9";
			// 
			// ConvSourceSetup
			// 
			this.Controls.Add(this.textBox22);
			this.Controls.Add(this.textBox21);
			this.Controls.Add(this.textBox20);
			this.Controls.Add(this.textBox12);
			this.Controls.Add(this.textBox11);
			this.Controls.Add(this.textBox10);
			this.Controls.Add(this.textBox02);
			this.Controls.Add(this.textBox01);
			this.Controls.Add(this.textBox00);
			this.Name = "ConvSourceSetup";
			this.Size = new System.Drawing.Size(200, 80);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Parses each box into the cell its position maps to and keeps a running sum. double.Parse
		/// throws on empty or non-numeric text before convSrc.mask is assigned, so the module keeps
		/// its old mask.
		/// </summary>
		public override bool OnOkClick() {
			UniformDataArray2D newMask = new UniformDataArray2D(typeof(Scalar), 3, 3);
			double val;
			double sum = 0;
			newMask[0, 0] = (Scalar)(val = double.Parse(textBox00.Text.Trim(), Globals.nfi));
			sum += val;
			newMask[0, 1] = (Scalar)(val = double.Parse(textBox10.Text.Trim(), Globals.nfi));
			sum += val;
			newMask[0, 2] = (Scalar)(val = double.Parse(textBox20.Text.Trim(), Globals.nfi));
			sum += val;
			newMask[1, 0] = (Scalar)(val = double.Parse(textBox01.Text.Trim(), Globals.nfi));
			sum += val;
			newMask[1, 1] = (Scalar)(val = double.Parse(textBox11.Text.Trim(), Globals.nfi));
			sum += val;
			newMask[1, 2] = (Scalar)(val = double.Parse(textBox21.Text.Trim(), Globals.nfi));
			sum += val;
			newMask[2, 0] = (Scalar)(val = double.Parse(textBox02.Text.Trim(), Globals.nfi));
			sum += val;
			newMask[2, 1] = (Scalar)(val = double.Parse(textBox12.Text.Trim(), Globals.nfi));
			sum += val;
			newMask[2, 2] = (Scalar)(val = double.Parse(textBox22.Text.Trim(), Globals.nfi));
			sum += val;
			// A nonzero sum is divided out so the weights add up to 1: nine boxes of 1 sum to 9,
			// and each becomes 1/9. Masks that sum to 0, such as edge detectors, are kept as
			// entered, which avoids a division by zero.
			if (sum != 0) {
				for (int y = 0; y < 3; y++)
					for (int x = 0; x < 3; x++)
						newMask[x, y] = new Scalar(((Scalar)newMask[x, y]).Value / sum);
			}
			// Replaces the array rather than editing it in place, so the object last passed to
			// SetOutput is not modified.
			convSrc.mask = newMask;
			return true;
		}

		/// <summary>
		/// Cancel leaves the mask as it was; only OnOkClick writes to it.
		/// </summary>
		public override bool OnStornoClick() {
			return base.OnStornoClick();
		}
	}
}
