using System.IO;
using System.Collections;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Visualization;

namespace Jaldefen.Bradenor.MeshLS{
	/// <summary>
	/// Reader for binary STL files. STL format doesn't have normal and vertices indexed.
	/// Each triangle has normal and three vertices stored. This reader searches for 
	/// and uses real vertices count.
	/// </summary>
	public class ReaderBinStl {

		/// <summary>
		/// All fields accumulate over one ReadFile call, so each file needs a new reader.
		/// </summary>
		private DataSet dataSet;
		
		private int numberOfCells = 0;
		
		private int numberOfVertices = 0;
		
		private ArrayList cellNormalsArray = new ArrayList();

		private ArrayList cellArray = new ArrayList();
		
		private Hashtable verticesHash = new Hashtable();

        /// <summary>
        /// Empty constructor.
        /// </summary>
		public ReaderBinStl() {}
		
		/// <summary>
		/// Reads Binary STL file and return DataSet.
		/// </summary>
		/// <param name="fileName">Path to file.</param>
		/// <returns></returns>
		public DataSet ReadFile(string fileName) {
			
			FileStream fileStream =  new FileStream(fileName, FileMode.Open, FileAccess.Read);
			BinaryReader binReader = new BinaryReader(fileStream);

			try {
				// file starts with 80 byte header then follows number of cells
				binReader.BaseStream.Position = 80;
				// Each record is 50 bytes: a 12-byte normal, three 12-byte vertices and a 2-byte
				// attribute, which is skipped.
				numberOfCells = (int)binReader.ReadUInt32();
				for(int i=0; i<numberOfCells; i++) {
					ReadTriangleNormal(binReader);
					ReadTriangleVertex(binReader);
					binReader.BaseStream.Position += 2;
				}
			} catch {
				long filePosition = binReader.BaseStream.Position;
				fileStream.Close();
				throw new MveException("Error in input file on byte " + filePosition + ".");
			}

			fileStream.Close();
			// Created only after all records are read, because the count of distinct vertices is
			// unknown until then.
			dataSet = new DataSet(numberOfVertices, numberOfCells, 0);

			try {
				writeDataToDataSet();
			}
			catch {
				binReader.Close();
				throw new MveException("Unexpected error in input file. Check input file structure.");
			}
			return dataSet;
		}

		/// <summary>
		/// Loads triangles' normal and stores it.
		/// </summary>
		/// <param name="binReader"></param>
		private void ReadTriangleNormal(BinaryReader binReader) {
			Normal3D normal= new Normal3D(binReader.ReadSingle(), binReader.ReadSingle(), binReader.ReadSingle());
			cellNormalsArray.Add(normal);
		}

		/// <summary>
		/// Loads triangles' vertices coordinates.
		/// </summary>
		/// <param name="binReader"></param>
		private void ReadTriangleVertex(BinaryReader binReader) {
			Point3D vertex1 = new Point3D(binReader.ReadSingle(), binReader.ReadSingle(), binReader.ReadSingle());
			Point3D vertex2 = new Point3D(binReader.ReadSingle(), binReader.ReadSingle(), binReader.ReadSingle());
			Point3D vertex3 = new Point3D(binReader.ReadSingle(), binReader.ReadSingle(), binReader.ReadSingle());
			
			Triangle newTriangle = StoreVertexAndGetTriangle(vertex1, vertex2, vertex3);
			cellArray.Add(newTriangle);
		}
		
		/// <summary>
		/// Stores real indexed vertices and return triangle. 
		/// </summary>
		/// <param name="vertex1"></param>
		/// <param name="vertex2"></param>
		/// <param name="vertex3"></param>
		/// <returns></returns>
		private Triangle StoreVertexAndGetTriangle(Point3D vertex1, Point3D vertex2, Point3D vertex3) {
			// Vertices equal as Point3D keys share one index, so two triangles with a common
			// corner reuse it; 3 triangles with 9 corners but 4 distinct points give 4 vertices.
			Triangle newTriangle = new Triangle(0, 0, 0);
			// The first triangle's corners get 0, 1, 2 without lookup when all three differ; a
			// degenerate first triangle takes the lookups below.
			if (numberOfVertices == 0 && !vertex1.Equals(vertex2) && !vertex1.Equals(vertex3) && !vertex2.Equals(vertex3)) {
				verticesHash.Add(vertex1, 0);
				verticesHash.Add(vertex2, 1);
				verticesHash.Add(vertex3, 2);
				numberOfVertices = 3;
				newTriangle.V1 = 0;
				newTriangle.V2 = 1;
				newTriangle.V3 = 2;
				return newTriangle;
			}
			if (verticesHash.ContainsKey(vertex1)) newTriangle.V1 = (int)verticesHash[vertex1];
			else {
				verticesHash.Add(vertex1, numberOfVertices);
				newTriangle.V1 = numberOfVertices;
				numberOfVertices++;
			}
			if (verticesHash.ContainsKey(vertex2)) newTriangle.V2 = (int)verticesHash[vertex2];
			else {
				verticesHash.Add(vertex2, numberOfVertices);
				newTriangle.V2 = numberOfVertices;
				numberOfVertices++;
			}
			if (verticesHash.ContainsKey(vertex3)) newTriangle.V3 = (int)verticesHash[vertex3];
			else {
				verticesHash.Add(vertex3, numberOfVertices);
				newTriangle.V3 = numberOfVertices;
				numberOfVertices++;
			}
			return newTriangle;
		}
		
		/// <summary>
		/// Copies data from internal list objects to dataset.
		/// </summary>
		private void writeDataToDataSet() {
			int i = 0;
			// Hashtable order is arbitrary, so each vertex is written at its stored index, not at
			// a running counter.
			foreach (Point3D vertex in verticesHash.Keys) {
				dataSet.AddVertex((int)verticesHash[vertex], vertex);
			}

			i = 0;
			// Normals and triangles were appended in file order, so list position equals cell
			// index.
			foreach (Normal3D normal in cellNormalsArray) {
				dataSet.AddCellNormal(i, normal);
				i++;
			}

			i = 0;
			foreach (Triangle tri in cellArray) {
				dataSet.AddTriangle(i, tri);
				i++;
			}
		}
	}
}
