/*
 * Loads a mesh from a file whose format is chosen by its extension, and publishes it on the Output
 * port. The path comes from the FileName property or from a linked FileName input. Its setter
 * stores a type code and raises newFileSelected. Execute reads only when that flag is set and the
 * code is known. ReadFile passes the code to a format reader that returns a DataSet, whose mesh
 * becomes the output. WriteConfig and ReadConfig keep the path and code in one child element.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Xml;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Strings;
using Jaldefen.Mve.Visualization;

namespace Jaldefen.Bradenor.MeshLS {
	/// <summary>
	/// Module for loading .tri (primitives) , .stl, .ply and .cmx (cars) files.
	/// </summary>
	[ModuleInfo("Alex Carter",
		"Module for loading of mesh from .tri, .stl, .ply and .cmx file formats.",
		Assemblied="2005-5-24",
		Category="File Loader",
		IconName="MeshLS.ico")]
	[PortInfo("Output",
			  "Jaldefen.Mve.Visualization.Mesh - contains triangle mesh (tri, stl, cmx format) or polygons (ply format).")]
	public class MeshLoader : Module {
			
		/// <summary>
		/// The setter's checks only warn. The path, its type code and the reload flag are stored in
		/// any case, and a code of 0 keeps Execute from loading.
		/// </summary>
		[Editor(typeof(FileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string FileName {
			get { return this.nameOfFile; }
			set {
				if (!System.IO.File.Exists(value)) {
					MessageBox.Show("Invalid file name!\n\nClick Cancel or choose existing file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}

				byte type = tellFileType(value.ToLower());
				if (type == 0) {
					MessageBox.Show("Unknown file format!\n\nSee help for list of supported file types.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}

				this.nameOfFile = value;
				this.typeOfFile = type;
				this.newFileSelected = true;
			}
		}

		/// <summary>
		/// Format code from tellFileType: 1 tri, 2 stl, 3 ply, 4 cmx, 5 wrl, 0 unknown.
		/// </summary>
		internal byte typeOfFile = 0;
			
		internal string nameOfFile = null;
			
		/// <summary>
		/// Starts true, so a path restored by ReadConfig is loaded on the first Execute.
		/// </summary>
		internal bool newFileSelected = true;
		
        DataSet dataSet = null;
		Mesh mesh = null;

		/// <summary>
		/// Module constructor.
		/// </summary>
		public MeshLoader() {
			AddOutPort("Output", typeof(Mesh));
			AddInPort("FileName", typeof(MveString), false);
		}

		/// <summary>
		/// Method to perform calculation.
		/// </summary>
		public override void Execute() {
            if (GetInPort("FileName").Link != null)
            {
                // A linked input overrides the property, and its value passes through the FileName
                // setter.
                if (!IsAllDataSame()) FileName = ((MveString)GetInput("FileName")).Value; 
            }
			if (newFileSelected && typeOfFile != 0) {
				// The flag is cleared before reading and set again in each handler. A failed load
				// is therefore retried on the next Execute, while a successful one is not
				// repeated.
				newFileSelected = false;
				try {
					if (!System.IO.File.Exists(nameOfFile)) throw new FileNotFoundException("");
					int t1 = Environment.TickCount;
					ReadFile();
					int t2 = Environment.TickCount;
					Console.WriteLine("File loaded in {0} ms", t2 - t1);
				}
				catch (MveException ex) {
					newFileSelected = true;
					throw ex;
				}
				catch (FileNotFoundException) {
					newFileSelected = true;
					throw new MveException("Input file not found.");
				}
				catch (Exception) {
					newFileSelected = true;
					throw new MveException("Fatal error in meshLoader - uncaught System exception.");
				}
				// Reached only after a successful read, because every handler rethrows.
				mesh = dataSet.GetMesh();
				SetOutput("Output", mesh);
			}
		}

		/// <summary>
		/// Prepares a MeshLoaderSetup to show.
		/// </summary>
		public override ModuleSetup InvokeSetup() {
			return new MeshLoaderSetup(this, nameOfFile);
		}

		/// <summary>
		/// Method to save inner module state.
		/// </summary>
		/// <param name="config"></param>
		public override void WriteConfig(System.Xml.XmlElement config) {
			XmlElement xmlPath = config.OwnerDocument.CreateElement("Output_file");
			xmlPath.SetAttribute("path", this.nameOfFile);
			xmlPath.SetAttribute("type", this.typeOfFile.ToString());
            
			config.AppendChild(xmlPath);
		}

		/// <summary>
		/// Method to load inner module state.
		/// </summary>
		/// <param name="config"></param>
		public override void ReadConfig(System.Xml.XmlElement config)
		{
			XmlNodeList xmlList = config.ChildNodes;
			try {
				// Only the first child node is read. A missing node or attribute, or a type that
				// is not a byte, leaves no file selected.
				this.nameOfFile=xmlList[0].Attributes["path"].Value;
				if (this.nameOfFile == "") this.nameOfFile = null;
				this.typeOfFile = Byte.Parse(xmlList[0].Attributes["type"].Value);
			}
			catch {
				this.nameOfFile = null;
				this.typeOfFile = 0;
			}
		}

		// Gets path as parameter. Tell file real type
		private byte tellFileType(string path) {
			// Callers pass a lowercased path, so "Part.STL" gives 2.
			if (path.EndsWith(".tri")) return 1;
			else if (path.EndsWith(".stl")) return 2;
			else if (path.EndsWith(".ply")) return 3;
			else if (path.EndsWith(".cmx")) return 4;
			else if (path.EndsWith(".wrl")) return 5;
			else return 0;
		}

		private void ReadFile() {
			switch (typeOfFile) {
				case 1: {
					ReadTriFile();
					break;
				}
				case 2: {
					ReadStlFile();
					break;
				}
				case 3: {
					ReadPlyFile();
					break;
				}
				case 4: {
					ReadCmxFile();
					break;
				}
				case 5: {
					ReadWrlFile();
					break;
				}
			}
		}

		private void ReadTriFile() {
            ReaderTri readerTRI = new ReaderTri();
			dataSet = readerTRI.ReadFile(nameOfFile);
		}

		private void ReadWrlFile() {
            ReaderWrl readerWRL = new ReaderWrl();
			dataSet = readerWRL.ReadFile(nameOfFile);
		}

		private void ReadStlFile() {
			// The file is opened as text only to peek at its first line, and is closed before the
			// chosen reader reopens it by path.
			StreamReader file = new StreamReader(nameOfFile);
			// An ASCII STL starts with "solid"; anything else, an empty file too, goes to the binary reader.
			string buff = (file.ReadLine() ?? "").ToLower();
			file.Close();
			if (buff.StartsWith("solid")) {
				ReadAsciiStlFile();
			}
			else {
				ReadBinStlFile();
			}
		}

		private void ReadAsciiStlFile() {
			ReaderStl readerSTL = new ReaderStl();
			dataSet = readerSTL.ReadFile(nameOfFile);
		}

		private void ReadBinStlFile() {
			ReaderBinStl readerBinSTL = new ReaderBinStl();
			dataSet = readerBinSTL.ReadFile(nameOfFile);
		}

		private void ReadPlyFile() {
            ReaderPly readerPLY = new ReaderPly();
			dataSet = readerPLY.ReadFile(nameOfFile);
		}

		private void ReadCmxFile() {
            ReaderCmx readerCMX = new ReaderCmx();
			dataSet = readerCMX.ReadFile(nameOfFile);
		}
	}
}
