/*
 * Tests MeshSaver by linking it behind a MeshLoader that reads the sample .tri mesh, saving to
 * temporary paths, and reading the result back as text or through MeshLoaderTests.Load. The type
 * numbers 1, 2 and 3 stand for .tri, .stl and .ply, the same order the loader uses, and the
 * TRI_attributes flags choose which .tri sections are written. Other tests cover error messages, a
 * linked file name, config round-tripping and the setup dialog.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Jaldefen.Bradenor.MeshLS;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Strings;
using Jaldefen.Mve.Visualization;
using Xunit;

namespace MveTests {
	public class MeshSaverTests {
		/// <summary>
		/// Turns on every .tri section flag; tests switch single flags off by string replacement.
		/// </summary>
		static readonly string AllFlags = "<TRI_attributes Triangles='True' Triangles_normals='True' Triangles_neighbors='True' Vertices_normals='True'/>";

		/// <summary>Loads the text as a .tri mesh and saves it through a linked MeshSaver.</summary>
		static MeshSaver Save(string tri, string path, int type, string flags) {
			MeshLoader loader = MeshLoaderTests.Loader(Host.File("in.tri", tri));
			MeshSaver saver = new MeshSaver();
			saver.ReadConfig(Host.Config("<Output_file path='" + path + "' type='" + type + "'/>" + flags));
			Module.Connect(loader.GetOutPort("Output"), saver.GetInPort("Input"));
			loader.Run();
			// Deletes any file left by an earlier run, so the checks see only this save.
			if (File.Exists(path)) File.Delete(path);
			saver.Run();
			return saver;
		}

		/// <summary>
		/// A separate "mvetests-out-" prefix keeps outputs apart from the input files that
		/// Host.File writes.
		/// </summary>
		static string OutPath(string name) { return Path.Combine(Path.GetTempPath(), "mvetests-out-" + name); }

		[Fact]
		public void WritesTriLeavingOutSectionsWhoseFlagIsOff() {
			string path = OutPath("a.tri");
			MeshSaver saver = Save(MeshLoaderTests.Tri, path, 1, AllFlags.Replace("Triangles_normals='True'", "Triangles_normals='False'"));
			string text = File.ReadAllText(path);
			Assert.Contains("[Triangles]", text);
			Assert.Contains("[Vertices' Normals]", text);
			Assert.DoesNotContain("[Triangles' Normals]", text);
			Mesh saved = MeshLoaderTests.Load(path);
			Assert.Equal(new Point3D(0, 0, 1.5), saved.Points[3]);
			Assert.Equal(new[] { 0, -1, -1 }, ((TriangleNeighbor)saved.GetCellAttrs("Triangle", "TriangleNeighbor")[1]).Neighbours);
			// The saver also passes its data on through its own Output port.
			Assert.NotNull(saver.GetOutPort("Output").Data);
		}

		[Fact]
		public void WritesStlAndRefusesMeshWithoutTriangleNormals() {
			string path = OutPath("a.stl");
			Save(MeshLoaderTests.Tri, path, 2, AllFlags);
			Mesh saved = MeshLoaderTests.Load(path);
			Assert.Equal(4, saved.Points.Count);
			Assert.Equal(new Normal3D(1, 0, 0), saved.GetCellAttrs("Triangle", "Normal3D")[1]);
			// Cutting the text before "[Triangles' Normals]" drops that section and every section
			// after it.
			string noNormals = MeshLoaderTests.Tri.Substring(0, MeshLoaderTests.Tri.IndexOf("[Triangles' Normals]"));
			Exception refused = Assert.Throws<MveException>(() => Save(noNormals, path, 2, AllFlags));
			Assert.Equal("Stl format needs triangle normals.", refused.Message);
			Mesh fewNormals = MeshLoaderTests.Load(Host.File("few.tri", MeshLoaderTests.Tri));
			// The mesh has two triangles, but a Normal3D array of one entry is added for them,
			// which produces the count mismatch below.
			fewNormals.AddCellAttrs("Triangle", "Normal3D", new UniformDataArray(typeof(Normal3D), 1));
			MeshSaver saver = new MeshSaver();
			saver.ReadConfig(Host.Config("<Output_file path='" + path + "' type='2'/>" + AllFlags));
			Source.Into(saver, "Input", fewNormals);
			refused = Assert.Throws<MveException>(() => saver.Run());
			Assert.Equal("Number of triangle normals and number of triangles is not same.", refused.Message);
		}

		[Fact]
		public void WritesPlyAndPassesMeshOn() {
			string path = OutPath("a.ply");
			MeshSaver saver = Save(MeshLoaderTests.Tri, path, 3, AllFlags);
			string[] lines = File.ReadAllLines(path);
			Assert.Equal("ply", lines[0]);
			Assert.Contains("element vertex 4", lines);
			Assert.Contains("element face 2", lines);
			// The last two lines are the faces, each starting with its point count, 3.
			Assert.Equal(new[] { "3 0 1 2", "3 0 2 3" }, lines.Skip(lines.Length - 2));
			Assert.Equal(4, ((Mesh)saver.GetOutPort("Output").Data).Points.Count);
		}

		[Fact]
		public void FileNamePortOverridesConfiguredPath() {
			string configured = OutPath("configured.tri"), linked = OutPath("linked.ply");
			MeshSaver saver = new MeshSaver();
			saver.ReadConfig(Host.Config("<Output_file path='" + configured + "' type='1'/>" + AllFlags));
			Source.Into(saver, "FileName", new MveString(linked));
			// The linked file is deleted first, so finding it later proves this run wrote it.
			File.Delete(linked);
			MeshLoader loader = MeshLoaderTests.Loader(Host.File("in.tri", MeshLoaderTests.Tri));
			Module.Connect(loader.GetOutPort("Output"), saver.GetInPort("Input"));
			loader.Run();
			saver.Run();
			Assert.True(File.Exists(linked));
			// The linked name wins, and the configured path stays unwritten.
			Assert.False(File.Exists(configured));
		}

		[Fact]
		public void ConfigKeepsPathTypeAndFlags() {
			MeshSaver saver = new MeshSaver();
			saver.ReadConfig(Host.Config("<Output_file path='" + OutPath("a.stl") + "' type='2'/>" + AllFlags.Replace("Triangles='True'", "Triangles='False'")));
			Host.ConfigRoundTrip(saver, new MeshSaver());
			Assert.Contains("Triangles=\"False\"", Host.Written(saver).OuterXml);
		}

		[Fact]
		public void SetupOkStoresNameTypeAndFlags() {
			MeshSaver saver = new MeshSaver();
			ModuleSetup setup = saver.InvokeSetup();
			setup.Controls.OfType<TextBox>().Single().Text = OutPath("setup.ply");
			setup.Controls.OfType<CheckBox>().Single(c => c.Name == "chbVerticesNormals").Checked = false;
			Assert.True(setup.OnOkClick());
			string xml = Host.Written(saver).OuterXml;
			// Only the name was entered, yet type 3, the .ply number, must be stored with it.
			Assert.Contains("setup.ply\" type=\"3\"", xml);
			Assert.Contains("Vertices_normals=\"False\"", xml);
		}
	}
}
