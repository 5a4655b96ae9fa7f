/*
 * Edit panel for a NumberSource: the constructor loads its mode and value into a Random check box
 * and a number field, OnOkClick writes them back, and checking Random disables the number field.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Jaldefen.Mve.Core;

namespace Examples
{
	/// <summary>
	/// Class NumberSourceSetup is dialog setup for module NumberSource. Provides user friendly 
	/// interface for changing the parameter of NumberSource module.
	/// </summary>
	/// <seealso cref="NumberSource"/>
	public class NumberSourceSetup : ModuleSetup
	{
		NumericUpDown numericUpDown;
		CheckBox checkBox;
		Label label;
		NumberSource numberSource;

		public NumberSourceSetup(NumberSource numberSource)
		{
			InitializeComponent();
			// Assigned before the check box is set, because setting Checked can raise
			// checkBox_CheckedChanged, which writes to numberSource.
			this.numberSource = numberSource;
			checkBox.Checked = (numberSource.random != null) ? true : false;
			numericUpDown.Value = (decimal) numberSource.val;
		}

		private void InitializeComponent()
		{
			this.numericUpDown = new System.Windows.Forms.NumericUpDown();
			this.label = new System.Windows.Forms.Label();
			this.checkBox = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// numericUpDown
			// 
			this.numericUpDown.Location = new System.Drawing.Point(4, 44);
			this.numericUpDown.Maximum = new System.Decimal(new int[] {
																		  -559939584,
																		  902409669,
																		  54,
																		  0});
			this.numericUpDown.Minimum = new System.Decimal(new int[] {
																		  -559939584,
																		  902409669,
																		  54,
																		  -2147483648});
			this.numericUpDown.Name = "numericUpDown";
			this.numericUpDown.Size = new System.Drawing.Size(112, 20);
			this.numericUpDown.TabIndex = 0;
			this.numericUpDown.Value = new System.Decimal(new int[] {
																		1,
																		0,
																		0,
																		0});
			// 
			// label
			// 
			this.label.Location = new System.Drawing.Point(4, 28);
			this.label.Name = "label";
			this.label.Size = new System.Drawing.Size(112, 16);
			this.label.TabIndex = 1;
			this.label.Text = "Value";
			// 
			// checkBox
			// 
			this.checkBox.Location = new System.Drawing.Point(4, 4);
			this.checkBox.Name = "checkBox";
			this.checkBox.Size = new System.Drawing.Size(112, 16);
			this.checkBox.TabIndex = 2;
			this.checkBox.Text = "Random";
			this.checkBox.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
			// 
			// NumberSourceSetup
			// 
			this.Controls.Add(this.checkBox);
			this.Controls.Add(this.label);
			this.Controls.Add(this.numericUpDown);
			this.Name = "NumberSourceSetup";
			this.Size = new System.Drawing.Size(120, 68);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown)).EndInit();
			this.ResumeLayout(false);

		}


		
		/// <summary>
		/// Copy values form dialog to module.
		/// </summary>
		public override bool OnOkClick()
		{
			if (checkBox.Checked)
				numberSource.random = new System.Random();
			else 
				numberSource.random = null;

			numberSource.val = (double) numericUpDown.Value;
			// Clearing dataSame makes the next fixed-value Execute report new data.
			numberSource.dataSame = false;
			return ( true );
		}

		private void checkBox_CheckedChanged(object sender, System.EventArgs evn)
		{
			numberSource.dataSame = false;
			numericUpDown.Enabled = !checkBox.Checked;
		}

	}
}
