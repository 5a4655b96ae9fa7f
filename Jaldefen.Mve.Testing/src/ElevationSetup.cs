/*
 * Settings panel for an ElevationFilter: three radio buttons show its axis index when opened, and
 * OK writes the checked one back to the filter.
 */
using System;
using System.Windows.Forms;
using Jaldefen.Mve.Core;

namespace Jaldefen.Mve.Testing {
	/// <summary>
	/// Setup of ElevationFilter: which coordinate of the points is the height.
	/// </summary>
	public class ElevationSetup : ModuleSetup {
		private RadioButton radioX;
		private RadioButton radioY;
		private RadioButton radioZ;

		private ElevationFilter filter;

		public ElevationSetup(ElevationFilter filter) {
			InitializeComponent();
			this.filter = filter;
			// The buttons follow the axis index: X is 0, Y is 1, Z is 2.
			radioX.Checked = filter.axis == 0;
			radioY.Checked = filter.axis == 1;
			radioZ.Checked = filter.axis == 2;
		}

		private void InitializeComponent() {
			this.radioX = new RadioButton();
			this.radioY = new RadioButton();
			this.radioZ = new RadioButton();
			this.SuspendLayout();
			// 
			// radioX
			// 
			this.radioX.Location = new System.Drawing.Point(8, 8);
			this.radioX.Name = "radioX";
			this.radioX.Size = new System.Drawing.Size(56, 20);
			this.radioX.TabIndex = 0;
			this.radioX.Text = "X";
			// 
			// radioY
			// 
			this.radioY.Location = new System.Drawing.Point(72, 8);
			this.radioY.Name = "radioY";
			this.radioY.Size = new System.Drawing.Size(56, 20);
			this.radioY.TabIndex = 1;
			this.radioY.Text = "Y";
			// 
			// radioZ
			// 
			this.radioZ.Location = new System.Drawing.Point(136, 8);
			this.radioZ.Name = "radioZ";
			this.radioZ.Size = new System.Drawing.Size(56, 20);
			this.radioZ.TabIndex = 2;
			this.radioZ.Text = "Z";
			// 
			// ElevationSetup
			// 
			this.Controls.Add(this.radioZ);
			this.Controls.Add(this.radioY);
			this.Controls.Add(this.radioX);
			this.Name = "ElevationSetup";
			this.Size = new System.Drawing.Size(200, 36);
			this.ResumeLayout(false);
		}

		public override bool OnOkClick() {
			// An axis outside 0 to 2 leaves no button checked, and OK then falls through to 2,
			// which is Z.
			filter.axis = radioX.Checked ? 0 : radioY.Checked ? 1 : 2;
			return true;
		}
	}
}
