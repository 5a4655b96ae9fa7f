using Jaldefen.Bradenor.MeshLS;
using Jaldefen.Mve.Visualization;
using Xunit;

namespace MveTests {
	public class MeshLoaderTests {
		static Mesh Load(string path) {
			MeshLoader loader = new MeshLoader();
			loader.ReadConfig(Host.Config("<Output_file path='" + path + "' type='" + TypeOf(path) + "'/>"));
			loader.Run();
			return (Mesh)loader.GetOutPort("Output").Data;
		}

		static int TypeOf(string path) {
			return System.Array.IndexOf(new[] { "", ".tri", ".stl", ".ply", ".cmx", ".wrl" }, System.IO.Path.GetExtension(path));
		}

		[Fact]
		public void LoadsTriWithAllSections() {
			string path = Host.File("a.tri", "# Number of triangles : 2\n# Number of vertices : 4\n\n[Vertices]\n0 0 0\n1 0 0\n0 1 0\n0 0 1.5\n"
				+ "[Triangles]\n0 1 2\n0 2 3\n[Triangles' Normals]\n0 0 1\n1 0 0\n[Vertices' Normals]\n0 0 1\n0 0 1\n0 0 1\n1 0 0\n"
				+ "[Triangles' Neighbours]\n1 -1 -1\n0 -1 -1\n");
			Mesh mesh = Load(path);
			Assert.Equal(new Point3D(0, 0, 1.5), mesh.Points[3]);
			Assert.Equal(new Triangle(0, 2, 3), mesh.GetCells(typeof(Triangle))[0][1]);
			Assert.Equal(new Normal3D(1, 0, 0), mesh.GetCellAttrs("Triangle", "Normal3D")[1]);
			Assert.Equal(new Normal3D(1, 0, 0), mesh.GetPointAttrs("Normal3D")[3]);
			Assert.Equal(new[] { 0, -1, -1 }, ((TriangleNeighbor)mesh.GetCellAttrs("Triangle", "TriangleNeighbor")[1]).Neighbours);
		}
	}
}
