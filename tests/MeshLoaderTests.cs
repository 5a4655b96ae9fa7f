/*
 * Exercises MeshLoader on small files in each supported format, written as text or built byte by
 * byte, then reads the output Mesh's points, cells and attributes back. Loader maps a file's
 * extension to the configured type number, and Load runs the loader and takes its Output port's
 * data, so every format test goes through the same path. Further tests cover error messages, an
 * upstream file-name link, config round-tripping and the setup dialog.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Jaldefen.Bradenor.MeshLS;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Strings;
using Jaldefen.Mve.Visualization;
using Xunit;

namespace MveTests {
	public class MeshLoaderTests {
		/// <summary>
		/// Two triangles over four points, with one normal per triangle and per vertex, and a
		/// neighbour list whose -1 entries the tests read back unchanged.
		/// </summary>
		public const string Tri = "# Number of triangles : 2\n# Number of vertices : 4\n\n[Vertices]\n0 0 0\n1 0 0\n0 1 0\n0 0 1.5\n"
			+ "[Triangles]\n0 1 2\n0 2 3\n[Triangles' Normals]\n0 0 1\n1 0 0\n[Vertices' Normals]\n0 0 1\n0 0 1\n0 0 1\n1 0 0\n"
			+ "[Triangles' Neighbours]\n1 -1 -1\n0 -1 -1\n";

		public static MeshLoader Loader(string path) {
			MeshLoader loader = new MeshLoader();
			// IndexOf returns -1 for an unknown extension, so type becomes 0; ".ply" sits at index
			// 2 and gives type 3.
			int type = Array.IndexOf(new[] { ".tri", ".stl", ".ply", ".cmx", ".wrl" }, Path.GetExtension(path)) + 1;
			loader.ReadConfig(Host.Config("<Output_file path='" + path + "' type='" + type + "'/>"));
			return loader;
		}

		public static Mesh Load(string path) {
			MeshLoader loader = Loader(path);
			loader.Run();
			return (Mesh)loader.GetOutPort("Output").Data;
		}

		static Triangle[] Triangles(Mesh mesh) {
			// Reads from the first Triangle cell array only.
			return Enumerable.Range(0, mesh.GetCells(typeof(Triangle))[0].Count).Select(i => (Triangle)mesh.GetCells(typeof(Triangle))[0][i]).ToArray();
		}

		static Point3D[] Points(Mesh mesh) {
			return Enumerable.Range(0, mesh.Points.Count).Select(i => (Point3D)mesh.Points[i]).ToArray();
		}

		[Fact]
		public void LoadsTriWithAllSections() {
			Mesh mesh = Load(Host.File("a.tri", Tri));
			Assert.Equal(new Point3D(0, 0, 1.5), mesh.Points[3]);
			Assert.Equal(new[] { new Triangle(0, 1, 2), new Triangle(0, 2, 3) }, Triangles(mesh));
			Assert.Equal(new Normal3D(1, 0, 0), mesh.GetCellAttrs("Triangle", "Normal3D")[1]);
			Assert.Equal(new Normal3D(1, 0, 0), mesh.GetPointAttrs("Normal3D")[3]);
			Assert.Equal(new[] { 0, -1, -1 }, ((TriangleNeighbor)mesh.GetCellAttrs("Triangle", "TriangleNeighbor")[1]).Neighbours);
			// Dropping "# " leaves the header lines without their hash, and the file must still
			// load all four points.
			Assert.Equal(4, Load(Host.File("bare.tri", Tri.Replace("# ", ""))).Points.Count);
		}

		static readonly Point3D[] Square = { new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(0, 1, 0), new Point3D(1, 1, 0) };

		[Fact]
		public void LoadsAsciiStlMergingEqualCorners() {
			// Each facet is a format string whose three vertex lines are filled in by
			// string.Format.
			string facet = " facet normal 0 0 1\n  outer loop\n   vertex {0}\n   vertex {1}\n   vertex {2}\n  endloop\n endfacet\n";
			Mesh mesh = Load(Host.File("a.stl", "solid t\n" + string.Format(facet, "0 0 0", "1 0 0", "0 1 0")
				+ string.Format(facet, "1 0 0", "1 1 0", "0 1 0") + "endsolid t\n"));
			Assert.Equal(Square, Points(mesh));
			// Corners merge by equal coordinates in order of first use: the first facet makes
			// points 0 to 2, and the second reuses (1,0,0) as 1, adds (1,1,0) as 3 and reuses
			// (0,1,0) as 2, giving (1,3,2).
			Assert.Equal(new[] { new Triangle(0, 1, 2), new Triangle(1, 3, 2) }, Triangles(mesh));
			Assert.Equal(new Normal3D(0, 0, 1), mesh.GetCellAttrs("Triangle", "Normal3D")[1]);
		}

		static byte[] BinaryStl(params float[][] triangles) {
			MemoryStream bytes = new MemoryStream();
			BinaryWriter w = new BinaryWriter(bytes);
			// Binary STL layout: an 80-byte header, a uint triangle count, then for each triangle
			// a normal, nine corner floats and a two-byte attribute count.
			w.Write(new byte[80]);
			w.Write((uint)triangles.Length);
			foreach (float[] corners in triangles) {
				foreach (float f in new float[] { 0, 0, 1 }.Concat(corners)) w.Write(f);
				w.Write((short)0);
			}
			return bytes.ToArray();
		}

		[Fact]
		public void LoadsBinaryStlMergingEqualCorners() {
			Mesh mesh = Load(Host.File("b.stl", BinaryStl(new float[] { 0, 0, 0, 1, 0, 0, 0, 1, 0 }, new float[] { 1, 0, 0, 1, 1, 0, 0, 1, 0 })));
			Assert.Equal(Square, Points(mesh));
			Assert.Equal(new[] { new Triangle(0, 1, 2), new Triangle(1, 3, 2) }, Triangles(mesh));
			Assert.Equal(new Normal3D(0, 0, 1), mesh.GetCellAttrs("Triangle", "Normal3D")[0]);
			mesh = Load(Host.File("degenerate.stl", BinaryStl(new float[] { 0, 0, 0, 0, 0, 0, 1, 0, 0 }, new float[] { 1, 0, 0, 1, 1, 0, 0, 1, 0 })));
			// The first triangle repeats (0,0,0), so it becomes (0,0,1); the second triangle's
			// (1,0,0) is already point 1, and its other two corners become 2 and 3.
			Assert.Equal(new[] { new Triangle(0, 0, 1), new Triangle(1, 2, 3) }, Triangles(mesh));
		}

		[Fact]
		public void LoadsAsciiPlyWithAFaceOfFourPoints() {
			Mesh mesh = Load(Host.File("a.ply", "ply\nformat ascii 1.0\nelement vertex 4\nproperty float x\nproperty float y\nproperty float z\n"
				+ "element face 2\nproperty list uchar int vertex_indices\nend_header\n0 0 0\n1 0 0\n0 1 0\n1 1 0\n4 0 1 3 2\n3 0 1 2\n"));
			Assert.Equal(Square, Points(mesh));
			UniformDataArray cells = mesh.GetCells(typeof(Polygon))[0];
			Polygon quad = (Polygon)cells[0];
			// The four-index face "4 0 1 3 2" stays one Polygon of four points in file order.
			Assert.Equal(new[] { 0, 1, 3, 2 }, Enumerable.Range(0, quad.PointCount).Select(quad.GetPoint));
			Assert.Equal(3, ((Polygon)cells[1]).PointCount);
			// Here a uchar red value follows the index list on the face line, and the face must
			// still read as three points.
			mesh = Load(Host.File("red.ply", "ply\nformat ascii 1.0\nelement vertex 3\nproperty float x\nproperty float y\nproperty float z\n"
				+ "element face 1\nproperty list uchar int vertex_indices\nproperty uchar red\nend_header\n0 0 0\n1 0 0\n0 1 0\n3 0 1 2 255\n"));
			Assert.Equal(3, ((Polygon)mesh.GetCells(typeof(Polygon))[0][0]).PointCount);
		}

		[Theory]
		[InlineData(false, "property float nx\nproperty float ny\nproperty float nz\nproperty uchar red\n", "\n", "uchar")]
		[InlineData(true, "", "\n", "uchar")]
		[InlineData(false, "", "\r\n", "int")]
		[InlineData(true, "", "\n", "int")]
		public void LoadsBinaryPly(bool bigEndian, string extraProperties, string newLine, string countType) {
			MemoryStream bytes = new MemoryStream();
			// The header is built with "\n" and then every newline is swapped, so in the "\r\n"
			// case every header line ends that way.
			string header = ("ply\nformat binary_" + (bigEndian ? "big" : "little") + "_endian 1.0\nelement vertex 3\nproperty float x\nproperty float y\nproperty float z\n"
				+ extraProperties + "element face 1\nproperty list " + countType + " int vertex_indices\nend_header\n").Replace("\n", newLine);
			// Passing header.Length as the byte count holds because ASCII gives one byte per
			// character.
			bytes.Write(Encoding.ASCII.GetBytes(header), 0, header.Length);
			// Each value's bytes are reversed before they go into the stream when the header
			// declares big-endian.
			Action<byte[]> write = b => { if (bigEndian) Array.Reverse(b); bytes.Write(b, 0, b.Length); };
			foreach (Point3D p in Square.Take(3)) {
				foreach (float f in new[] { (float)p.X, (float)p.Y, (float)p.Z }.Concat(extraProperties == "" ? new float[0] : new float[] { 0, 0, 1 }))
					write(BitConverter.GetBytes(f));
				// With extra properties, each vertex also gets nx, ny, nz of 0 0 1 and a red byte
				// of 200 plus X, so the three vertices carry 200, 201 and 200.
				if (extraProperties != "") bytes.WriteByte((byte)(200 + p.X));
			}
			// A uchar list count is one byte; an int count is four bytes and goes through the
			// endian handling.
			if (countType == "uchar") bytes.WriteByte(3);
			else write(BitConverter.GetBytes(3));
			foreach (int i in new[] { 2, 1, 0 }) write(BitConverter.GetBytes(i));
			string path = Host.File(bigEndian ? "be.ply" : "le.ply", bytes.ToArray());
			Mesh mesh = Load(path);
			Assert.Equal(Square.Take(3), Points(mesh));
			Assert.Equal(new[] { new Triangle(2, 1, 0) }, Triangles(mesh));
			// The second vertex's red byte, 200 + 1, must come back as 201 when read through
			// ReaderPly directly.
			if (extraProperties != "") Assert.Equal("201", new ReaderPly().ReadFile(path).vertexAttrs[3][1].ToString());
		}

		[Fact]
		public void CellNormalsOfPolygonsStayWithThePolygons() {
			DataSet dataSet = new DataSet(3, 1, 0);
			dataSet.AddPolygon(0, new Polygon(new[] { 0, 1, 2 }));
			dataSet.AddCellNormal(0, new Normal3D(0, 0, 1));
			// A normal added for cell 0 must be found under the Polygon cell attributes of the
			// built mesh.
			Assert.Equal(new Normal3D(0, 0, 1), dataSet.GetMesh().GetCellAttrs("Polygon", "Normal3D")[0]);
		}

		/// <summary>
		/// Builds a CMX file in memory: a fixed header ending in the object count, then one object
		/// with three vertices and one triangle for each group of three vertices. The object count
		/// is written as given, so Cmx(1, 0) claims an object but writes no object data.
		/// </summary>
		public static byte[] Cmx(int objects, int vertices) {
			MemoryStream bytes = new MemoryStream();
			BinaryWriter w = new BinaryWriter(bytes);
			w.Write(Encoding.ASCII.GetBytes("LFSCMX"));
			w.Write(new byte[] { 0, 0, 0, 1 });
			w.Write(new byte[58]);
			w.Write(0); w.Write(0); w.Write(0); w.Write(objects);
			for (int o = 0; o < vertices / 3; o++) {
				w.Write(new byte[20]);
				w.Write((short)0); w.Write((short)3); w.Write((short)1); w.Write((short)0);
				for (int v = 0; v < 3; v++) {
					// The three ints are the object number, the vertex number within it and 10,
					// which the test reads back as point (1, 2, 10) for the last vertex; the
					// floats 0 1 0 come back as its normal.
					w.Write(o); w.Write(v); w.Write(10);
					w.Write(0f); w.Write(1f); w.Write(0f);
					w.Write(new byte[12]);
				}
				// The triangle indices 0 2 1 are local to each object; the second object's come
				// out shifted by three as (3, 5, 4).
				w.Write((short)0); w.Write((short)2); w.Write((short)1); w.Write((short)0);
			}
			return bytes.ToArray();
		}

		[Fact]
		public void LoadsCmxWithObjectLocalIndices() {
			Mesh mesh = Load(Host.File("a.cmx", Cmx(2, 6)));
			Assert.Equal(new Point3D(1, 2, 10), mesh.Points[5]);
			Assert.Equal(new[] { new Triangle(0, 2, 1), new Triangle(3, 5, 4) }, Triangles(mesh));
			Assert.Equal(new Normal3D(0, 1, 0), mesh.GetPointAttrs("Normal3D")[4]);
		}

		[Fact]
		public void LoadsWrl() {
			Mesh mesh = Load(Host.File("a.wrl", "#VRML V2.0 utf8\nShape { geometry IndexedFaceSet {\ncoord Coordinate { point [\n0 0 0\n1 0 0\n0 1 0\n1 1 0\n] }\n"
				+ "coordIndex [\n0 1 2 -1\n1 3 2 -1\n]\n} }\n"));
			Assert.Equal(Square, Points(mesh));
			Assert.Equal(new[] { new Triangle(0, 1, 2), new Triangle(1, 3, 2) }, Triangles(mesh));
		}

		[Fact]
		public void ReportsMissingFileAndBadContentAndSkipsUnknownExtension() {
			Exception missing = Assert.Throws<MveException>(() => Load(Path.Combine(Path.GetTempPath(), "mvetests-none.tri")));
			Assert.Equal("Input file not found.", missing.Message);
			// The fourth line, "0 0 x", holds a non-number, and the message counts lines from 1.
			Exception badLine = Assert.Throws<MveException>(() => Load(Host.File("bad.tri", "# Number of triangles : 1\n# Number of vertices : 3\n[Vertices]\n0 0 x\n")));
			Assert.Equal("Error in input file on line 4.", badLine.Message);
			// The header promises one object, but the data ends right after it, and the loader
			// reports a byte offset.
			Exception badByte = Assert.Throws<MveException>(() => Load(Host.File("bad.cmx", Cmx(1, 0))));
			Assert.Equal("Error in input file on byte 104.", badByte.Message);
			// ".obj" is not in Loader's list, so the type is 0 and the run leaves Output null
			// instead of throwing.
			Assert.Null(Load(Host.File("a.obj", Tri)));
		}

		[Fact]
		public void FileNamePortLoadsLinkedNameUntilUpstreamIsSame() {
			string first = Host.File("first.tri", Tri), second = Host.File("second.stl", "solid\nendsolid\n");
			MeshLoader loader = new MeshLoader();
			Source source = Source.Into(loader, "FileName", new MveString(first));
			loader.Run();
			Mesh mesh = (Mesh)loader.GetOutPort("Output").Data;
			Assert.Equal(4, mesh.Points.Count);
			// The second file is an empty STL; with Same set, the loader must keep the earlier
			// mesh object.
			source.Data = new MveString(second);
			source.Same = true;
			source.Run();
			loader.Run();
			Assert.Same(mesh, loader.GetOutPort("Output").Data);
		}

		[Fact]
		public void ConfigKeepsPathAndType() {
			// The loader never runs here, so the file can be empty.
			Host.ConfigRoundTrip(Loader(Host.File("a.stl", "")), new MeshLoader());
		}

		[Fact]
		public void SetupOkWithKnownFileUpdatesLoader() {
			MeshLoader loader = Loader(Host.File("a.tri", Tri));
			loader.Run();
			ModuleSetup setup = loader.InvokeSetup();
			// Only the dialog's single text box changes, yet the next run must load the .cmx
			// file's three points.
			setup.Controls.OfType<TextBox>().Single().Text = Host.File("setup.cmx", Cmx(1, 3));
			Assert.True(setup.OnOkClick());
			loader.Run();
			Assert.Equal(3, ((Mesh)loader.GetOutPort("Output").Data).Points.Count);
		}
	}
}
