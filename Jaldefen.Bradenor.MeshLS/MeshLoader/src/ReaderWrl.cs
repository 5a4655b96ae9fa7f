/*
 * Reads vertex lines from a "point [" block and index lines from a "coordIndex [" block into a
 * triangle DataSet. A first pass counts the lines inside each block to size the DataSet, and a
 * second pass parses them using the same rules. Data starts on the line after the opener and stops
 * at the first line containing "]".
 */
using System;
using System.IO;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Visualization;

namespace Jaldefen.Bradenor.MeshLS{
	class ReaderWrl{

		public DataSet ReadFile(string fileName) {
			StreamReader reader = new StreamReader(fileName);
            int numberOfVertices = 0;
			int numberOfCells = 0;
            string line;
			
			while (!reader.EndOfStream) {
				line = reader.ReadLine();
				if (line.Contains("point [")) {
					line = reader.ReadLine();
					while (!line.Contains("]")) {
						numberOfVertices++;
						line = reader.ReadLine();
					}
				}
				// After a point block ends, the line that closed it is still tested for a
				// coordIndex opener.
				if (line.Contains("coordIndex [")) {
					line = reader.ReadLine();
					while (!line.Contains("]")) {
						numberOfCells++;
						line = reader.ReadLine();
					}
				}
			}

			DataSet dataSet = new DataSet(numberOfVertices, numberOfCells, 0);
			reader.Close();

			reader = new StreamReader(fileName);
			int v = 0;
			int c = 0;
			
			while (!reader.EndOfStream) {
				line = reader.ReadLine();
				if (line.Contains("point [")) {
					line = reader.ReadLine();
					while (!line.Contains("]")) {
                        // Coordinates are split on spaces. Only the first three are parsed, and
                        // extra tokens are ignored.
                        string[] vert = line.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
						// expected lines: #.# #.# #.# x|[x| -- vertex definition
						if (vert.Length < 3) {
                            throw new MveException(this, "WRL line contains less that three coordinates.");
						}
						double[] vertCoor = new double[3];
						for (int i = 0; i < 3; i++) {
							vertCoor[i] = Double.Parse(vert[i], Globals.nfi);
						}
						dataSet.AddVertex(v, new Point3D(vertCoor[0], vertCoor[1], vertCoor[2]));
						v++;
						line = reader.ReadLine();
					}
				}
				if (line.Contains("coordIndex [")) {
					line = reader.ReadLine();
					while (!line.Contains("]")) {
                        string[] tri = line.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
						if (tri.Length < 3) {
                            throw new MveException(this, "WRL line contains less that three indices.");
						}
						int[] triCoor = new int[3];
						for (int i = 0; i < 3; i++) {
							// A line such as "0 1 2 -1" yields Triangle(0, 1, 2), and everything
							// after the third index is ignored.
							triCoor[i] = Int32.Parse(tri[i], Globals.nfi);
						}
						dataSet.AddTriangle(c, new Triangle(triCoor[0], triCoor[1], triCoor[2]));
						c++;
						line = reader.ReadLine();
					}
				}
			}
			reader.Close();
			return dataSet;
		}
	}
}
