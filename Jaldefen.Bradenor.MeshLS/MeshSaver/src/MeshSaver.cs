/*
 * Writes an incoming surface mesh to a file and then passes the same mesh on to the Output port.
 * The file type is a byte code taken from the path's extension: 1 sends the mesh to SaverTri, 2 to
 * SaverStl and 3 to SaverPly. The path, the type and a four-entry flags array live as internal
 * fields of MeshSaver. MeshSaverSetup edits these fields directly, and WriteConfig/ReadConfig keep
 * them in two XML elements. SaverPly writes an ASCII PLY file with vertices and faces. SaverTri
 * writes a sectioned text file whose triangle, normal and neighbour sections are switched on by
 * the same flags array.
 */
using System;
using System.IO;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Visualization;
using Jaldefen.Mve.Strings;
using System.Xml;

namespace Jaldefen.Bradenor.MeshLS
{
	/// <summary>
	/// MeshLS module for saving surface mesh to file.
	/// Supported file formats are: .tri (our own), .stl, .ply
	/// </summary>
	[ModuleInfo("Tomas Novak", "Module for saving of mesh to .tri, .stl and .ply file formats.",
		IconName="MeshLS.ico", Assemblied="2005-5-24", Category="File Saver")]
	[PortInfo("Input", "Jaldefen.Mve.Visualization.Mesh - must contains vertices, triangles or polygons (for ply format), ...")]
	public class MeshSaver : Module
	{
        /// <summary>
        /// Set by MeshSaverSetup.tellFileType from the setup path or from a linked FileName string,
        /// and persisted as the "type" attribute in WriteConfig.
        /// </summary>
        internal byte typeOfFile = 0;			// 0 = unknown, 1 = tri file, 2 = stl file, 3 = ply file
        internal string nameOfFile;				// path to file
        private Jaldefen.Mve.Visualization.Mesh mesh;		// saved surface mesh
        /// <summary>
        /// Index meaning, shared with the setup checkboxes, the XML attributes and SaverTri: 0
        /// triangles, 1 triangles' normals, 2 triangles' neighbours, 3 vertices' normals. SaverTri
        /// keeps this array's reference, so it reads whatever values the setup last stored here.
        /// </summary>
        internal bool[] flags = new bool[4]{true,true,true,true};	// describes which attributes will be saved (for tri format only)
		/// <summary>
		/// Constructor of MeshSaver module.
		/// </summary>
		public MeshSaver()
		{
            // The mesh arriving on Input is the one sent out unchanged on Output after the save.
            AddInPort("Input",typeof(Jaldefen.Mve.Visualization.Mesh));
            AddInPort("FileName",typeof(MveString),false);
            AddOutPort("Output",typeof(Jaldefen.Mve.Visualization.Mesh));
		}

        /// <summary>
        /// Overriden method of Execute, begins saving file and pass mesh to output.
        /// </summary>
		public override void Execute()
		{
            // The mesh field must be set before SaveFile, because each Save*File method reads the
            // field rather than taking a parameter.
            mesh = (Jaldefen.Mve.Visualization.Mesh)GetInput("Input");

			// An exception thrown by a saver leaves this method here, so Output is not set when
			// the save fails; an unknown type saves nothing yet still forwards the mesh.
			SaveFile();

            //passing mesh to output port
            SetOutput("Output", mesh);
		}

        /// <summary>
        /// Overriden method of InvokeSetup, prepare a MeshSaverSetup class to show.
        /// </summary>
        /// <returns></returns>
		public override ModuleSetup InvokeSetup()
		{
			return new MeshSaverSetup(this, nameOfFile);
		}

        /// <summary>
        /// Overriden method of WriteConfig, write module config to XmlDocument.
        /// </summary>
        /// <param name="config"></param>
		public override void WriteConfig(XmlElement config)
		{
			// The element order matters: ReadConfig finds these two elements by position (child 0,
			// then child 1), not by name.
			XmlElement element = config.OwnerDocument.CreateElement("Output_file");
			element.SetAttribute("path",nameOfFile);
            element.SetAttribute("type", typeOfFile.ToString());

            config.AppendChild(element);

            element = config.OwnerDocument.CreateElement("TRI_attributes");
            // bool.ToString yields "True"/"False", which bool.Parse in ReadConfig accepts back.
            element.SetAttribute("Triangles", flags[0].ToString());
            element.SetAttribute("Triangles_normals", flags[1].ToString());
            element.SetAttribute("Triangles_neighbors", flags[2].ToString());
            element.SetAttribute("Vertices_normals", flags[3].ToString());

            config.AppendChild(element);
		}

        /// <summary>
        /// Overriden method of ReadConfig, read module config from XmlElement.
        /// </summary>
        /// <param name="config"></param>
		public override void ReadConfig(XmlElement config)
		{
            XmlNodeList nodeList = config.ChildNodes;
			try
			{
                // An empty saved path is turned into null, so a module saved with no file chosen
                // comes back with no path.
                if ((nameOfFile = nodeList[0].Attributes["path"].Value) == "")
                    nameOfFile = null;
                // A value that is not a byte, such as "300", makes byte.Parse throw and sends
                // control to the catch block below.
                typeOfFile = byte.Parse(nodeList[0].Attributes["type"].Value);

                flags[0] = bool.Parse(nodeList[1].Attributes["Triangles"].Value);
                flags[1] = bool.Parse(nodeList[1].Attributes["Triangles_normals"].Value);
                flags[2] = bool.Parse(nodeList[1].Attributes["Triangles_neighbors"].Value);
                flags[3] = bool.Parse(nodeList[1].Attributes["Vertices_normals"].Value);
			}
			catch
			{
                // Any failure (fewer than two child nodes, a missing attribute or an unparsable
                // value) resets everything to defaults: no path, unknown type and all four flags
                // true. This happens even if some fields were already read.
                nameOfFile = null;
				typeOfFile = 0;

                flags[0] = true;
                flags[1] = true;
                flags[2] = true;
                flags[3] = true;
			}
        }

        private void SaveFile()
        {
            // A linked FileName input overrides the path and type chosen in the setup dialog, and
            // the overriding values stay in the fields, so a later WriteConfig stores them.
            if (GetInPort("FileName").Link != null)
            {
                MveString mveString = (MveString)GetInput("FileName");
                // The type is derived before the name is stored. For example, "out/model.ply"
                // gives 3 and SavePlyFile runs; "model.obj" gives 0 and the switch returns without
                // writing.
                typeOfFile = MeshSaverSetup.tellFileType(mveString.Value);
                nameOfFile = mveString.Value;
            }

            switch (typeOfFile)
			{
			case 1: SaveTriFile(); break;
			case 2: SaveStlFile(); break;
			case 3: SavePlyFile(); break;
			default: return; // unknown file format
			}
		}
		/// <summary>
		/// Saving tri file.
		/// </summary>
		private void SaveTriFile()
		{
            // A fresh SaverTri per save means its attribute lists start empty each time, rather
            // than carrying over from earlier runs.
            SaverTri tri = new SaverTri(flags);
            tri.SaveFile(mesh, nameOfFile);
		}
		/// <summary>
		/// Saving stl file.
		/// </summary>
		private void SaveStlFile()
		{
            SaverStl stl = new SaverStl();
            stl.SaveFile(mesh, nameOfFile);
		}
        /// <summary>
        /// Saving ply file.
        /// </summary>
        private void SavePlyFile()
        {
            SaverPly ply = new SaverPly();
            ply.SaveFile(mesh, nameOfFile);
        }
    }

    /// <summary>
    /// Class for saving mesh to ply-file format
    /// </summary>
    public class SaverPly
    {
        /// <summary>
        /// Counts polygons and triangles together, because both become faces in the PLY output.
        /// </summary>
        private int numberOfCells = 0;			// number of all polygons
        private int numberOfVertices = 0;		// number of all vertices
        private UniformDataArray verticesArray;			// array of vertices
        private UniformDataArray[] polygonsArrays;		// array of all polygons
        private UniformDataArray[] trianglesArrays;		// array of all triangles


        /// <summary>
        /// Main method for saving.
        /// Reading attributes from mesh and writing values into output file.
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="nameOfFile"></param>
        public void SaveFile(Jaldefen.Mve.Visualization.Mesh mesh, string nameOfFile)
        {
            // The mesh is cast to UnstrGrid for points and cells; a mesh of any other runtime type
            // throws InvalidCastException here, outside the try block.
            verticesArray = ((UnstrGrid)mesh).Points;
            numberOfVertices = ((UnstrGrid)mesh).Points.Count;

            polygonsArrays = ((UnstrGrid)mesh).GetCells(typeof(Polygon));
            trianglesArrays = ((UnstrGrid)mesh).GetCells(typeof(Triangle));

            // The face count is taken before writing because the PLY header must state it ahead of
            // the face lines.
            numberOfCells = SumNumberOfCells();

            // Validation happens before the file is opened, so a mesh with no faces or fewer than
            // 3 points throws without creating a file.
            if (numberOfCells < 1 || numberOfVertices < 3)
                throw new MveException("No polygons/triangles or not enough vertices to store.");

            try
            {
                WriteDataToFile(nameOfFile);
            }
            catch (Exception)
            {
                // Every write-time exception is replaced by one MveException with a fixed message,
                // so the original cause is not passed to the caller.
                throw new MveException("Error writing output file.");
            }
        }

        // return size of cells array
        private int SumNumberOfCells()
		{
			// Sums Count over every polygon array and then every triangle array. For example, two
			// polygon arrays of 5 and 2 plus one triangle array of 10 give 17, the value written
			// as "element face 17".
			int retnum = 0;
            for (int i = 0; i < polygonsArrays.Length; i++)
            {
                retnum += polygonsArrays[i].Count;
            }
            for (int i = 0; i < trianglesArrays.Length; i++)
            {
                retnum += trianglesArrays[i].Count;
            }
            
			return retnum;
		}

        /// <summary>
        /// Write output file from stored arrays.
        /// </summary>
        /// <param name="nameOfFile"></param>
        private void WriteDataToFile(string nameOfFile)
        {
            // temporary cell for triangle and vertices - cause of unboxing
            Point3D p1;
            Triangle t;
            Polygon poly;

            // A new StreamWriter creates the file or overwrites an existing one at that path.
            StreamWriter outS = new StreamWriter(nameOfFile);
            // A freshly constructed NumberFormatInfo uses the invariant conventions, so
            // coordinates are written with "." as the decimal point whatever the machine's
            // culture.
            System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
            nfi.CurrencyDecimalSeparator = ".";

            // The header declares three coordinate properties per vertex and one list property per
            // face. Readers rely on the vertex and face counts matching the lines that follow.
            outS.WriteLine("ply");
            outS.WriteLine("format ascii 1.0");
            outS.WriteLine("element vertex {0}", numberOfVertices);
            outS.WriteLine("property float32 x");
            outS.WriteLine("property float32 y");
            outS.WriteLine("property float32 z");
            outS.WriteLine("element face {0}", numberOfCells);
            outS.WriteLine("property list uint8 int32 vertex_indices");
            outS.WriteLine("end_header");


            //write vertices
            for (int i = 0; i < numberOfVertices; ++i)
            {
                // Vertex lines must come first and in index order, because face lines refer to
                // vertices by their zero-based position in this list.
                p1 = (Point3D)verticesArray[i];
                outS.WriteLine("{0} {1} {2}", p1[0].ToString("0.######0.0", nfi),
                    p1[1].ToString("0.######0.0", nfi),
                    p1[2].ToString("0.######0.0", nfi));
            }


            if (polygonsArrays != null && polygonsArrays.Length != 0)
            {
                //write polygons
                for (int i = 0; i < polygonsArrays.Length; ++i)
                {
                    for (int j = 0; j < polygonsArrays[i].Count; j++)
                    {

                        poly = (Polygon)polygonsArrays[i][j];
                        // Each face line is the point count followed by the vertex indices. A quad
                        // with points 0, 1, 2, 3 becomes "4 0 1 2 3".
                        outS.Write("{0}", poly.PointCount);
                        for (int k = 0; k < poly.PointCount; k++)
                        {
                            outS.Write(" {0}", poly.GetPoint(k));
                        }
                        outS.WriteLine();
                    }
                }
            }

            // Triangles follow all polygons, so face order in the file is every polygon array
            // first and then every triangle array, matching the count taken in SumNumberOfCells.
            if (trianglesArrays != null && trianglesArrays.Length != 0)
            {
                //write triangles
                for (int i = 0; i < trianglesArrays.Length; ++i)
                {
                    for (int j = 0; j < trianglesArrays[i].Count; j++)
                    {
                        t = (Triangle)trianglesArrays[i][j];
                        // Triangles use the same list layout with a fixed count of 3, so they read
                        // the same way as polygon faces.
                        outS.WriteLine("3 {0} {1} {2}", t.V1, t.V2, t.V3);
                    }
                }
            }
            outS.Close();
        }
    }
    /// <summary>
    /// MVE setup class for MeshSaver class.
    /// </summary>
    public class MeshSaverSetup : Jaldefen.Mve.Core.ModuleSetup
    {
        private System.Windows.Forms.TextBox tBoxFilename;
        private System.Windows.Forms.Button butBrowse;
        private System.Windows.Forms.Label label1;

        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private System.Windows.Forms.CheckBox chbVerticesNormals;
        private System.Windows.Forms.CheckBox chbTriangleNeighbors;
        private System.Windows.Forms.CheckBox chbTriangleNormals;
        private System.Windows.Forms.CheckBox chbTriangles;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;

        private System.ComponentModel.Container components;
        private MeshSaver meshSaver;

        /// <summary>
        /// Constructor for new MeshSaverSetup.
        /// </summary>
        /// <param name="meshSaver"></param>
        /// <param name="oldFileName"></param>
        public MeshSaverSetup(MeshSaver meshSaver, string oldFileName)
        {
            // The designer controls must exist before the fields below are copied into them.
            InitializeComponent();

            this.meshSaver = meshSaver;
            tBoxFilename.Text = oldFileName;

            // Checkbox states are loaded from the module's current flags, which overrides the
            // all-checked defaults set in InitializeComponent.
            chbTriangles.Checked = this.meshSaver.flags[0];
            chbTriangleNormals.Checked = this.meshSaver.flags[1];
            chbTriangleNeighbors.Checked = this.meshSaver.flags[2];
            chbVerticesNormals.Checked = this.meshSaver.flags[3];
        }

        #region Component Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // The standard dispose pattern: managed components are released only on an explicit
            // Dispose, not when called from a finalizer.
            if( disposing )
            {
                if (components != null) 
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Layout code only. The four checkboxes map to flags indices 0–3 in the order Triangles,
        /// Triangles' Normals, Triangles' Neighbors, Vertices' Normals, as read in the constructor
        /// and written in OnOkClick.
        /// </summary>
        private void InitializeComponent()
        {
            this.tBoxFilename = new System.Windows.Forms.TextBox();
            this.butBrowse = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.chbVerticesNormals = new System.Windows.Forms.CheckBox();
            this.chbTriangleNeighbors = new System.Windows.Forms.CheckBox();
            this.chbTriangleNormals = new System.Windows.Forms.CheckBox();
            this.chbTriangles = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // tBoxFilename
            // 
            this.tBoxFilename.Location = new System.Drawing.Point(24, 24);
            this.tBoxFilename.Name = "tBoxFilename";
            this.tBoxFilename.Size = new System.Drawing.Size(232, 20);
            this.tBoxFilename.TabIndex = 0;
            this.tBoxFilename.Text = "";
            // 
            // butBrowse
            // 
            this.butBrowse.Location = new System.Drawing.Point(256, 24);
            this.butBrowse.Name = "butBrowse";
            this.butBrowse.Size = new System.Drawing.Size(24, 20);
            this.butBrowse.TabIndex = 1;
            this.butBrowse.Text = "...";
            this.butBrowse.Click += new System.EventHandler(this.butBrowse_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 16);
            this.label1.TabIndex = 2;
            this.label1.Text = "Selected file";
            // 
            // chbVerticesNormals
            // 
            this.chbVerticesNormals.Checked = true;
            this.chbVerticesNormals.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbVerticesNormals.Location = new System.Drawing.Point(24, 160);
            this.chbVerticesNormals.Name = "chbVerticesNormals";
            this.chbVerticesNormals.Size = new System.Drawing.Size(128, 24);
            this.chbVerticesNormals.TabIndex = 9;
            this.chbVerticesNormals.Text = "Vertices\' Normals";
            // 
            // chbTriangleNeighbors
            // 
            this.chbTriangleNeighbors.Checked = true;
            this.chbTriangleNeighbors.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbTriangleNeighbors.Location = new System.Drawing.Point(24, 136);
            this.chbTriangleNeighbors.Name = "chbTriangleNeighbors";
            this.chbTriangleNeighbors.Size = new System.Drawing.Size(128, 24);
            this.chbTriangleNeighbors.TabIndex = 8;
            this.chbTriangleNeighbors.Text = "Triangles\' Neighbors";
            // 
            // chbTriangleNormals
            // 
            this.chbTriangleNormals.Checked = true;
            this.chbTriangleNormals.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbTriangleNormals.Location = new System.Drawing.Point(24, 112);
            this.chbTriangleNormals.Name = "chbTriangleNormals";
            this.chbTriangleNormals.Size = new System.Drawing.Size(128, 24);
            this.chbTriangleNormals.TabIndex = 7;
            this.chbTriangleNormals.Text = "Triangles\' Normals";
            // 
            // chbTriangles
            // 
            this.chbTriangles.Checked = true;
            this.chbTriangles.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbTriangles.Location = new System.Drawing.Point(24, 88);
            this.chbTriangles.Name = "chbTriangles";
            this.chbTriangles.TabIndex = 6;
            this.chbTriangles.Text = "Triangles";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(24, 192);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(256, 23);
            this.label2.TabIndex = 5;
            this.label2.Text = "Checked attributes will be saved (if exist in mesh).";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(8, 72);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(232, 16);
            this.label3.TabIndex = 10;
            this.label3.Text = "Select attributes to save (only for TRI format)";
            // 
            // MeshSaverSetup
            // 
            this.Controls.Add(this.label3);
            this.Controls.Add(this.chbVerticesNormals);
            this.Controls.Add(this.chbTriangleNeighbors);
            this.Controls.Add(this.chbTriangleNormals);
            this.Controls.Add(this.chbTriangles);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.butBrowse);
            this.Controls.Add(this.tBoxFilename);
            this.Name = "MeshSaverSetup";
            this.Size = new System.Drawing.Size(288, 216);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Method for getting file type using path to file.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static byte tellFileType(String path)
        {
            // Matching uses String.EndsWith, which is case-sensitive and culture-sensitive.
            // "mesh.tri" gives 1, "mesh.TRI" gives 0, and a path with no known extension gives 0.
            if (path.EndsWith(".tri")) return 1;
            if (path.EndsWith(".stl")) return 2;
            if (path.EndsWith(".ply")) return 3;
            return 0;
        }
        
        private void butBrowse_Click(object sender, System.EventArgs e)
        {
            // A new dialog is created and disposed on each click, so the saveFileDialog created in
            // InitializeComponent is replaced here.
            saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.Filter = "TRI files|*.tri|STL files|*.stl|PLY files|*.ply";
            saveFileDialog.ShowDialog();
            // The ShowDialog result is ignored. A cancelled dialog leaves FileName empty, which
            // keeps the text box unchanged.
            if (saveFileDialog.FileName != "")
                tBoxFilename.Text = saveFileDialog.FileName;
            saveFileDialog.Dispose();
        }

        /// <summary>
        /// This method will be called when pressed "OK" button.
        /// </summary>
        public override bool OnOkClick()
        {
            // The name and flags are stored before the type check. Even when this returns false,
            // the module already holds the new path and flags, and typeOfFile is set to 0.
            meshSaver.nameOfFile = tBoxFilename.Text;
            meshSaver.flags[0] = chbTriangles.Checked;
            meshSaver.flags[1] = chbTriangleNormals.Checked;
            meshSaver.flags[2] = chbTriangleNeighbors.Checked;
            meshSaver.flags[3] = chbVerticesNormals.Checked;
            // The assignment and the test share one expression: typeOfFile gets the derived code,
            // and a code of 0 triggers the error message.
            if ((meshSaver.typeOfFile = tellFileType(tBoxFilename.Text)) == 0)
            {
                System.Windows.Forms.MessageBox.Show(this, "Unknown file format!\n\nSee help for list of supported file types.",
                    "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return false;
            }

            return true;
        }
    }
    /// <summary>
    /// Class for saving mesh to tri-file format
    /// </summary>
    public class SaverTri
    {
        /// <summary>
        /// Every count and array here is refilled by SaveFile before WriteDataToFile reads it.
        /// </summary>
        private int numberOfCells = 0;			// number of all triangles
        private int numberOfVertices = 0;		// number of all vertices
        private UniformDataArray verticesArray;			// array of vertices
        private UniformDataArray[] cellsArrays;			// array of cells (always Triangle in this format)

        // temporary - containes arrays of normals and neighbours
        private System.Collections.ArrayList verticesNormalsArrayList = new System.Collections.ArrayList();
        private System.Collections.ArrayList cellNormalsArrayList = new System.Collections.ArrayList();
        private System.Collections.ArrayList cellNeighborsArrayList = new System.Collections.ArrayList();

		private bool[] flags = new bool[4];

        /// <summary>
        /// Constructor with flags which attributes will be store.
        /// </summary>
        /// <param name="_flags"></param>
		public SaverTri(bool[] _flags)
		{
            // The array reference is kept, not copied, so it aliases MeshSaver.flags.
            flags = _flags;
		}
        /// <summary>
        /// Main method for saving.
        /// Reading attributes from mesh and writing values into output file.
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="nameOfFile"></param>
		public void SaveFile(Jaldefen.Mve.Visualization.Mesh mesh, string nameOfFile)
        {
            verticesArray = ((UnstrGrid)mesh).Points;
            numberOfVertices = ((UnstrGrid)mesh).Points.Count;
            // Only an empty point set is rejected. A mesh with vertices but no triangles still
            // produces a file with only the vertex section.
            if (numberOfVertices == 0)
            {
                throw new MveException("Mesh must contain one vertex at least.");
            }

            cellsArrays = ((UnstrGrid)mesh).GetCells(typeof(Triangle));

            numberOfCells = SumNumberOfCells();

            // Attribute collection runs before the file is opened. Its MveException, for too many
            // vertex normals, is thrown outside the try and reaches the caller with its own
            // message.
            ReadAttributsVertices(mesh);
            ReadAttributsCells(mesh);
            try
            {
				WriteDataToFile(nameOfFile);
            }
            catch (Exception)
            {
                throw new MveException("Error writing output file. Please check consistency of mesh or write rights to output file.");
            }
        }

        // return size of cells array
        private int SumNumberOfCells()
		{
			// Adds Count across all triangle arrays. This total goes into the header comment even
			// when flags[0] turns off the triangle section.
			int retnum = 0;
            for (int i = 0; i < cellsArrays.Length; i++)
            {
                retnum += cellsArrays[i].Count;
            }
			return retnum;
		}

        // extracts all vertex normals from mesh
        private void ReadAttributsVertices(Jaldefen.Mve.Visualization.Mesh mesh)
        {
            string[] idList = new string[((UnstrGrid)mesh).GetPointAttrsIds().Count];
            ((UnstrGrid)mesh).GetPointAttrsIds().CopyTo(idList, 0);
            for (int j = 0; j < idList.Length; j++)
            {
                // Only point attributes whose element type is Normal3D are kept, and only when
                // vertex normals are requested. Several such attributes are all collected.
                if ((flags[3]) && (((UnstrGrid)mesh).GetPointAttrs(idList[j]).ElemType == typeof(Normal3D)))
                {
                    verticesNormalsArrayList.Add(((UnstrGrid)mesh).GetPointAttrs(idList[j]));
                    // An attribute with more entries than vertices is rejected; one with fewer is
                    // accepted and written as is.
                    if (((UnstrGrid)mesh).GetPointAttrs(idList[j]).Count > numberOfVertices)
                    {
                        throw new MveException("Number of vertex normals and number of vertices is not same.");
                    }
                }
            }
        }

        // extracts all normals and neighbours from mesh
        private void ReadAttributsCells(Jaldefen.Mve.Visualization.Mesh mesh)
		{
			// Walks every cell array id and then every attribute id within it, so normals and
			// neighbours can come from any cell array the mesh reports.
			string[] arrayIds = new string[((UnstrGrid)mesh).GetCellIds().Count];
            ((UnstrGrid)mesh).GetCellIds().CopyTo(arrayIds, 0);

            for (int i = 0; i < arrayIds.Length; i++)
			{
				string[] attrArrayIds = new string[((UnstrGrid)mesh).GetCellAttrsIds(arrayIds[i]).Count];
                ((UnstrGrid)mesh).GetCellAttrsIds(arrayIds[i]).CopyTo(attrArrayIds, 0);
				for (int j = 0; j < attrArrayIds.Length; j++)
				{
                    // Because of else-if, one attribute lands in at most one list. With flags[1]
                    // off, a Normal3D attribute falls to the neighbour test, which it does not
                    // match.
                    if ((flags[1]) && (((UnstrGrid)mesh).GetCellAttrs(arrayIds[i], attrArrayIds[j]).ElemType == typeof(Normal3D)))
                    {
                        cellNormalsArrayList.Add(((UnstrGrid)mesh).GetCellAttrs(arrayIds[i], attrArrayIds[j]));
                    }
                    else if ((flags[2]) && (((UnstrGrid)mesh).GetCellAttrs(arrayIds[i], attrArrayIds[j]).ElemType == typeof(TriangleNeighbor)))
					{
                        cellNeighborsArrayList.Add(((UnstrGrid)mesh).GetCellAttrs(arrayIds[i], attrArrayIds[j]));
					}
				}
            }
            
        }

        // stores all vertices, cells and attributes in output file
        private void WriteDataToFile(string nameOfFile)
        {
            // temporary cells for triangles and vertices - cause of unboxing
            Point3D p1;
            Triangle t;
            TriangleNeighbor neigh;
            Normal3D norm;

            // Output is a header comment block followed by bracketed sections in this order:
            // Vertices, Triangles, Triangles' Normals, Triangles' Neighbours, Vertices' Normals.
            StreamWriter outS = new StreamWriter(nameOfFile);
            System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
            nfi.CurrencyDecimalSeparator = ".";

            outS.WriteLine("# File generated by MVE2 module MeshSaver");
            outS.WriteLine("# Number of triangles : " + numberOfCells);
            outS.WriteLine("# Number of vertices : " + numberOfVertices);
            outS.WriteLine();

            //write vertices
            outS.WriteLine("\n[Vertices]\n");
            // The vertex section is always written, whatever the flags, since SaveFile has already
            // ensured at least one vertex.
            for (int i = 0; i < numberOfVertices; ++i)
            {
                p1 = (Point3D)verticesArray[i];
                outS.WriteLine("  {0} {1} {2}", p1[0].ToString("0.######0.0", nfi),
                    p1[1].ToString("0.######0.0", nfi),
                    p1[2].ToString("0.######0.0", nfi));
            }

            // The section is written only if the flag is set and triangles exist, so an absent
            // section means either one.
            if (cellsArrays != null && cellsArrays.Length != 0 && flags[0])
            {
                //write triangles
                outS.WriteLine("\n[Triangles]\n");
                for (int i = 0; i < cellsArrays.Length; ++i)
                {
                    for (int j = 0; j < cellsArrays[i].Count; j++)
					{
                        t = (Triangle)cellsArrays[i][j];
						outS.WriteLine("  {0} {1} {2}", t.V1, t.V2, t.V3);
					}
                }
            }
            if (cellNormalsArrayList.Count != 0 && flags[1])
            {
                //write cell normals
                outS.WriteLine("\n[Triangles' Normals]\n");
                // Several normal attributes are written back to back under one heading, with no
                // separator between them.
                for (int i = 0; i < cellNormalsArrayList.Count; ++i)
                {
                    UniformDataArray arrayTr = (UniformDataArray)cellNormalsArrayList[i];
                    for (int j = 0; j < arrayTr.Count; j++)
					{
                        norm = (Normal3D)arrayTr[j];
                        outS.WriteLine("  {0} {1} {2}", norm[0].ToString("0.######0.0", nfi),
                            norm[1].ToString("0.######0.0", nfi),
                            norm[2].ToString("0.######0.0", nfi));
					}
                }
            }
            if (cellNeighborsArrayList.Count != 0 && flags[2])
            {
                //write cell neighbors
                outS.WriteLine("\n[Triangles' Neighbours]\n");
                for (int i = 0; i < cellNeighborsArrayList.Count; ++i)
                {
                    UniformDataArray arrayTr = (UniformDataArray)cellNeighborsArrayList[i];
                    for (int j = 0; j < arrayTr.Count; j++)
					{
                        neigh = (TriangleNeighbor)arrayTr[j];
						// Each line holds the three neighbour entries of one triangle, in the
						// order stored in the attribute.
						outS.WriteLine("  {0} {1} {2}", neigh.Neighbours[0], neigh.Neighbours[1],
							neigh.Neighbours[2]);
					}
                }
            }
            // The flag is tested again here, but the list is filled only when flags[3] was set
            // during reading, so both conditions agree unless the shared array changes between the
            // two steps.
            if (verticesNormalsArrayList.Count != 0 && flags[3])
            {
                //write vertices normals
                outS.WriteLine("\n[Vertices' Normals]\n");
                for (int i = 0; i < verticesNormalsArrayList.Count; ++i)
                {
                    UniformDataArray arrayNr = (UniformDataArray)verticesNormalsArrayList[i];
                    for (int j = 0; j < arrayNr.Count; j++)
					{
                        norm = (Normal3D)arrayNr[j];
                        outS.WriteLine("  {0} {1} {2}", norm[0].ToString("0.######0.0", nfi),
                            norm[1].ToString("0.######0.0", nfi),
                            norm[2].ToString("0.######0.0", nfi));
					}
                }
            }

            outS.Close();
        }
    }
}
