/*
 * Dialog that edits a MeshLoader's file path with a text box and a browse button. OnOkClick checks
 * that the file exists and has one of four extensions, then pushes the path to the module. Paths
 * ending in .wrl get code 0 here and are refused, although the module itself accepts them.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Jaldefen.Bradenor.MeshLS {
	/// <summary>
	/// Setup dialog.
	/// </summary>
	public class MeshLoaderSetup : Jaldefen.Mve.Core.ModuleSetup
	{

		private System.Windows.Forms.Label label;

		private System.Windows.Forms.Button browse;

		private System.Windows.Forms.TextBox filePath;
		
		private System.Windows.Forms.OpenFileDialog openFileDialog;

		private MeshLoader meshLoader;
        
		private String oldFileName = null;

		/// <summary>
		/// The only one constructor.
		/// </summary>
		/// <param name="meshLoader">Module to be setup.</param>
		/// <param name="oldFileName">Previous file name.</param>
		public MeshLoaderSetup(MeshLoader meshLoader, string oldFileName) {
			// Initialize must run first, because it creates filePath.
			Initialize();
			this.meshLoader = meshLoader;
			this.oldFileName = oldFileName;
			filePath.Text = oldFileName;
		}

		#region Windows designer

		private void Initialize() {
			label = new System.Windows.Forms.Label();
			filePath = new System.Windows.Forms.TextBox();
			browse = new System.Windows.Forms.Button();

			label.Location = new System.Drawing.Point(8, 8);
			label.Size = new System.Drawing.Size(72, 16);
			label.Text = "Selected file:";

			filePath.Location = new System.Drawing.Point(8, 24);
			filePath.Size = new System.Drawing.Size(248, 20);
			filePath.TabIndex = 0;
			filePath.Text = "";

			browse.Location = new System.Drawing.Point(256, 22);
			browse.Size = new System.Drawing.Size(24, 24);
			browse.TabIndex = 1;
			browse.Text = "...";
			browse.Click += new System.EventHandler(browse_Click);

			this.ClientSize = new System.Drawing.Size(292, 53);
			this.Controls.Add(browse);
			this.Controls.Add(filePath);
			this.Controls.Add(label);
			this.Name = "FileDialog";
		}
		#endregion

		private void browse_Click(object sender, System.EventArgs e) {
			openFileDialog = new OpenFileDialog();
			// The filter offers the four extensions that tellFileType below accepts.
			openFileDialog.Filter = "All supported files|*.tri; *.stl; *.ply; *.cmx|"
									 + "TRI files|*.tri|"
									 + "STL files|*.stl|"
									 + "PLY files|*.ply|"
									 + "CMX files|*.cmx";
			openFileDialog.ShowDialog();
			// A cancelled dialog leaves FileName empty, so the text box keeps its value.
			if (openFileDialog.FileName != "")
                filePath.Text = (openFileDialog.FileName);
			openFileDialog.Dispose();
		}

		/// <summary>
		/// This list stops at code 4, so it matches the module's codes 1 to 4.
		/// </summary>
		private byte tellFileType(String path) {
			if (path.EndsWith(".tri")) return 1;
			else if (path.EndsWith(".stl")) return 2;
			else if (path.EndsWith(".ply")) return 3;
			else if (path.EndsWith(".cmx")) return 4;
			else return 0;
		}
		/// <summary>
		/// Method Ok_Click, calling when the ok button has been clicked.
		/// </summary>
		/// <returns>TRUE - ok, FALSE - cancel.</returns>
		public override bool OnOkClick() {
			// Returns false without changing the module when the file is missing or its type is
			// unknown.
			if (!System.IO.File.Exists(filePath.Text)) {
				MessageBox.Show(this, "Invalid file name!\n\nClick Cancel or choose existing file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			
			byte type = tellFileType(filePath.Text.ToLower());
			if (type == 0) {
				MessageBox.Show(this, "Unknown file format!\n\nSee help for list of supported file types.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			// The FileName setter repeats its checks and sets the type code and the reload flag.
			// The same code is then stored again from this dialog's lookup.
			meshLoader.FileName = filePath.Text;			
			meshLoader.typeOfFile = type;			

			if (oldFileName != filePath.Text) {
				meshLoader.newFileSelected = true;
			}
			return true;
		}
	}
}
