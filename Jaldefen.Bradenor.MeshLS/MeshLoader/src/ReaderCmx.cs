/*
 * Reads a binary car model into one triangle DataSet. Two header checks come first: a six-byte
 * signature, and a value of 1 at byte 9. Axis, material and object counts are then read to find
 * the object records. One pass over the objects totals their vertices and triangles, because a
 * DataSet must be sized when it is made. After rewinding, a second pass copies each object's
 * vertices, vertex normals and triangles into it.
 */
using System;
using System.IO;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Visualization;

namespace Jaldefen.Bradenor.MeshLS{
	/// <summary>
	/// Reader for cmx (cars) format.
	/// </summary>
	public class ReaderCmx {

		private DataSet dataSet;

		private int numberOfCells = 0;
		
		private int numberOfVertices = 0;

		private int indexOfVertex = 0;

		private int indexOfTriangle = 0;

        /// <summary>
        /// Empty constructor.
        /// </summary>
		public ReaderCmx() {}

		/// <summary>
		/// Reads CMX file and return DataSet.
		/// </summary>
		/// <param name="fileName">Path to file.</param>
		/// <returns></returns>
		public DataSet ReadFile(string fileName) {
			
			FileStream fileStream =  new FileStream(fileName, FileMode.Open, FileAccess.Read);
			BinaryReader binReader = new BinaryReader(fileStream);
			byte[] buff = new byte[6];
			int numOfAxis = 0;
			int numOfMat = 0;
			int numOfObj = 0;
			int objStartPos;
			binReader.Read(buff, 0, 6);
			// The signature is read as text that ends at the first zero byte.
			if (parseString(buff,0,6)!="LFSCMX") {
				fileStream.Close();
				throw new MveException("Input file isn't original Live for Speed .cmx file.");
			}
			// Test if file is of type CAR_3D
			binReader.BaseStream.Position=9;
			if (binReader.BaseStream.ReadByte()!=1) {
				fileStream.Close();
				throw new MveException("Input file isn't car model.");
			}
			
			try {
				binReader.BaseStream.Position=68;
				numOfAxis = binReader.ReadInt32();
				binReader.BaseStream.Position=76;
				numOfMat = binReader.ReadInt32();
				binReader.BaseStream.Position=80;
				numOfObj = binReader.ReadInt32();
				// After the Int32 at 80 the position is 84. Skipping 72 bytes per axis and 20 per
				// material reaches the first object record.
				binReader.BaseStream.Position=binReader.BaseStream.Position+numOfAxis*72+numOfMat*20;
				objStartPos = (int)binReader.BaseStream.Position;
				// Both passes must step through records the same way, or the rewind to objStartPos
				// would not line up with the sizes used for the DataSet.
				ReadNumberOfVerticesAndCells(binReader, numOfObj);
				binReader.BaseStream.Position = objStartPos;
				dataSet = new DataSet(numberOfVertices,numberOfCells, 0);
				for (int i = 0; i < numOfObj; i++) {
					AddObjectToDataSet(binReader);
				}
			} catch (Exception) {
				long filePosition = binReader.BaseStream.Position;
				fileStream.Close();
				throw new MveException("Error in input file on byte " + filePosition + ".");
			}
			
			fileStream.Close();
			return dataSet;
		}

		/// <summary>
		/// Each byte becomes one char, and the scan stops at a zero byte or after maxLength bytes.
		/// </summary>
		private string parseString(byte[] buff, int start, int maxLength) {
			string str="";
			for (int i=start; i<start+maxLength;i++){
				if (buff[i]==0) break;
				str+=(char)buff[i];
			}
			return str;
		}

		private void ReadNumberOfVerticesAndCells(BinaryReader binReader, int numberOfObjects) {
			int numOfAnim;
			int numOfVert;
			int numOfTri;
			for (int i = 0; i < numberOfObjects; i++) {
				binReader.BaseStream.Position += 20;
				numOfAnim = binReader.ReadInt16();
				numOfVert = binReader.ReadInt16();
				numOfTri = binReader.ReadInt16();
				// Each vertex takes 36 bytes (three Int32 coordinates, three floats of normal, 12
				// skipped bytes), each triangle takes 8, and each animation entry takes 8. For 2
				// animations, 10 vertices and 4 triangles, this skips 2 + 16 + 360 + 32 = 410
				// bytes.
				binReader.BaseStream.Position += 2 + numOfAnim*8 + numOfVert * 36 + numOfTri * 8;
				numberOfVertices += numOfVert;
				numberOfCells += numOfTri;
			}
		}

		private void AddObjectToDataSet(BinaryReader binReader) {
			int numOfAnim;
			int numOfVert;
			int numOfTri;
			Point3D vertex = new Point3D(0.0, 0.0, 0.0);
			Normal3D normal = new Normal3D(0.0, 0.0, 0.0);
			Triangle tri= new Triangle(0, 0, 0);
			int firstIndex = 0;
			binReader.BaseStream.Position += 20;
			numOfAnim = binReader.ReadInt16();
			numOfVert = binReader.ReadInt16();
			numOfTri  = binReader.ReadInt16();
			binReader.BaseStream.Position += 2;
			binReader.BaseStream.Position += numOfAnim*8;
			// Vertex and triangle counters persist across objects, so each object's data follows
			// the previous one's.
			firstIndex = indexOfVertex;
			for (int i=0; i<numOfVert; i++){
				vertex.X = binReader.ReadInt32();
				vertex.Y = binReader.ReadInt32();
				vertex.Z = binReader.ReadInt32();
				dataSet.AddVertex(indexOfVertex, vertex);
				normal.Nx = binReader.ReadSingle();
				normal.Ny = binReader.ReadSingle();
				normal.Nz = binReader.ReadSingle();
				dataSet.AddVertexNormal(indexOfVertex, normal);
				binReader.BaseStream.Position += 12;
				indexOfVertex++;
			}
			for (int i=0; i<numOfTri; i++){
				// Triangle indices are local to the object. If an earlier object had 10 vertices,
				// local index 0 becomes 10.
				tri.V1 = firstIndex + binReader.ReadInt16();
				tri.V2 = firstIndex + binReader.ReadInt16();
				tri.V3 = firstIndex + binReader.ReadInt16();
				dataSet.AddTriangle(indexOfTriangle, tri);
				binReader.BaseStream.Position += 2;
				indexOfTriangle++;
			}
		}

	}
}
