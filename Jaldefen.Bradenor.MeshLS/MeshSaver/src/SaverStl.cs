using System;
using System.IO;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Visualization;


namespace Jaldefen.Bradenor.MeshLS
{
    /// <summary>
    /// Saves triangle mesh to ASCII STL file
    /// </summary>
    public class SaverStl
    {
        /// <summary>
        /// These fields carry data from SaveFile into the helper methods. Each call to SaveFile
        /// overwrites them.
        /// </summary>
        int numberOfCells;      // number of cells
        int numberOfVertices;   // total number of vertices
        UniformDataArray verticesArray; // uniform data array for the vertices
        UniformDataArray[] cellsArrays; // array of all included cells
        UniformDataArray cellNormalsArray; // uniform data array for the normals

        /// <summary>
        /// Save STL mesh to file
        /// </summary>
        /// <param name="mesh">Mesh to save</param>
        /// <param name="nameOfFile">Target file path</param>
        public void SaveFile(Mesh mesh, string nameOfFile)
        {            
            // getting vertices
            this.verticesArray = ((UnstrGrid)mesh).Points;
            this.numberOfVertices = ((UnstrGrid)mesh).Points.Count;
            // getting cells
            this.cellsArrays = ((UnstrGrid)mesh).GetCells(typeof(Triangle));
            // sum number of cells in all cell arrays
            this.numberOfCells = SumNumberOfCells();
            // no triangles or no vertices? Return error.
            if (numberOfCells < 1 || numberOfVertices < 3)
            {
                // This check runs before the normals are read, so an empty mesh reports this
                // message rather than the missing-normals one.
                throw new MveException("No triangles or not enough vertices to store.");
            }
            // get normals for the triangles
            this.ReadCellsNormals(mesh);
            // store mesh data to file 
            try
            {
                this.WriteDataToFile(nameOfFile);
            }
            catch (Exception) 
            {
                // Any exception from writing is replaced by this one, and the original exception
                // is not passed on.
                throw new MveException("Error writing output file.");
            }
         }

        /// <summary>
        /// Sum all numbers of cells in all cell arrays
        /// </summary>
        /// <returns>Total number of cells in cell arrays</returns>
        private int SumNumberOfCells()
        {
            int i = 0;            
            for (int n = 0; n < cellsArrays.Length; n++)
            {
                // Counts from every triangle array are added together, e.g. arrays of 4 and 6
                // triangles give 10.
                i += cellsArrays[n].Count;
            }
            return i;
        }

        /// <summary>
        /// Reads normals for cells, not for cells attrs
        /// throws MveException if there are more or fewer normals than cells or no normals at all
        /// </summary>
        /// <param name="mesh">Mesh to read cells normals from</param>
        void ReadCellsNormals(Mesh mesh)
        {
            string[] cellsKeys, attrKeys;
            int indexCell = 0;

            // initialize arrays            
            cellsKeys = new string[((UnstrGrid)mesh).GetCellIds().Count];
            ((UnstrGrid)mesh).GetCellIds().CopyTo(cellsKeys, 0);
            // Sized to the total triangle count from SumNumberOfCells, so it must run after
            // numberOfCells is set.
            this.cellNormalsArray = new UniformDataArray(typeof(Normal3D),numberOfCells);
                       
            // read all cells normals
            for (int i = 0; i < cellsKeys.Length; i++)
            {
                attrKeys = new string[((UnstrGrid)mesh).GetCellAttrsIds(cellsKeys[i]).Count];
                ((UnstrGrid)mesh).GetCellAttrsIds(cellsKeys[i]).CopyTo(attrKeys,0);
                for (int j = 0; j < attrKeys.Length; j++)
                {
                    // Only attributes whose element type is Normal3D are copied. Every other
                    // attribute of the cell is skipped.
                    if (((UnstrGrid)mesh).GetCellAttrs(cellsKeys[i], attrKeys[j]).ElemType == typeof(Normal3D))
                    {
                        // copy all normals
                        for (int k = 0; k < ((UnstrGrid)mesh).GetCellAttrs(cellsKeys[i], attrKeys[j]).Count; k++)
                        {
                            // Normals are packed in the order of cell ids, then attribute ids.
                            // WriteDataToFile pairs them with triangles purely by this position.
                            this.cellNormalsArray[indexCell] = ((UnstrGrid)mesh).GetCellAttrs(cellsKeys[i], attrKeys[j])[k];                            
                            indexCell++;
                        }
                    }
                }                
            }

            // A surplus or a shortage of normals is rejected here; none at all gets its own
            // message below.
            if (indexCell != 0 && indexCell != numberOfCells)
            {
                throw new MveException("Number of triangle normals and number of triangles is not same.");
            }
            if (indexCell == 0)
            {
                throw new MveException("Stl format needs triangle normals.");
            }
        }

        /// <summary>
        /// File writing
        /// </summary>
        /// <param name="nameOfFile">File path</param>
        private void WriteDataToFile(string nameOfFile)
        {
            Point3D pointPom;
            Triangle trianglePom;
            Normal3D normalPom;
            int indexNormal = 0;

            // create new stream 
            StreamWriter writer = new StreamWriter(nameOfFile);
            // numbers with decimal point
            System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
            // A fresh NumberFormatInfo is used, so the output does not depend on the current
            // thread culture.
            nfi.CurrencyDecimalSeparator = ".";

            // write header
            writer.WriteLine("solid generated by MVE2 module MeshSaver");
            

            // for each cell...
            for (int i = 0; i < cellsArrays.Length; i++)
            {
                for (int j = 0; j < cellsArrays[i].Count; j++)
                {
                    trianglePom = (Triangle)cellsArrays[i][j];
                    // indexNormal runs across all cell arrays without resetting, so the n-th
                    // triangle overall gets the n-th normal collected in ReadCellsNormals.
                    normalPom = (Normal3D)cellNormalsArray[indexNormal];
                    indexNormal++;
                    writer.WriteLine("  facet normal {0} {1} {2}", normalPom.Nx.ToString("0.######0.0", nfi), normalPom.Ny.ToString("0.######0.0", nfi), normalPom.Nz.ToString("0.######0.0", nfi));
                    writer.WriteLine("    outer loop");
                    // print vertices
                    pointPom = (Point3D)verticesArray[trianglePom.V1];
                    writer.WriteLine("      vertex {0} {1} {2}", pointPom.X.ToString("0.######0.0", nfi), pointPom.Y.ToString("0.######0.0", nfi), pointPom.Z.ToString("0.######0.0", nfi));

                    pointPom = (Point3D)verticesArray[trianglePom.V2];
                    writer.WriteLine("      vertex {0} {1} {2}", pointPom.X.ToString("0.######0.0", nfi), pointPom.Y.ToString("0.######0.0", nfi), pointPom.Z.ToString("0.######0.0", nfi));

                    pointPom = (Point3D)verticesArray[trianglePom.V3];
                    writer.WriteLine("      vertex {0} {1} {2}", pointPom.X.ToString("0.######0.0", nfi), pointPom.Y.ToString("0.######0.0", nfi), pointPom.Z.ToString("0.######0.0", nfi));
                    writer.WriteLine("    endloop");
                    writer.WriteLine("  endfacet");
                }
            }

            // write footer
            writer.WriteLine("endsolid generated by MVE2 module MeshSaver");
            // disable stream
            writer.Close();
        }
    }
}
