using System;
using System.Collections.Generic;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Visualization;

namespace Jaldefen.Bradenor.MeshLS {
	/// <summary>
	/// Represents custom property for any point.
	/// </summary>
	public struct PropertyInfo {
		/// <summary>
		/// Property's name.
		/// </summary>
		public String name;
		/// <summary>
		/// Property's type. For example typeof(Double).
		/// </summary>
		public Type type;

		/// <summary>
		/// PropertyInfo constructor.
		/// </summary>
		/// <param name="name">Properties name.</param>
		/// <param name="type">Type.</param>
		public PropertyInfo(String name, Type type) {
			this.name = name;
			this.type = type;
		}
	}

	/// <summary>
	/// This dataset serves communication between module and loader itself.
	/// Container for calculated Mesh and Rawdata.
	/// </summary>
	public class DataSet
	{

		/// <summary>
		/// Counts are fixed here; all arrays get these sizes and later Add calls must stay within
		/// them.
		/// </summary>
		private Int32 numberOfCells = 0;
		private Int32 numberOfVertices = 0;

		private Mesh mesh = null;

		private UniformDataArray verticesArray = null;
		private UniformDataArray cellArray = null;
		private UniformDataArray verticesNormalsArray = null;
		private UniformDataArray cellNormalsArray = null;
		private UniformDataArray cellNeighboursArray = null;
		public UniformDataArray[] vertexAttrs;
		public List<PropertyInfo> vertexPropertyInfoList;

		private Boolean containsPolygons = false;
		private Boolean containsVerticesNormals = false;
		private Boolean containsCellsNormals = false;
		private Boolean containsCellsNeighbours = false;

		/// <summary>
		/// Contructor helps to avoid unsafe indexing because all dataStructures have correct size.
		/// </summary>
		/// <param name="numberOfVertices">Number of vertices.</param>
		/// <param name="numberOfCells">Number of cells.</param>
		/// <param name="typeOfCell">Type of cells (0 - triangles, 1 - polygons).</param>
		public DataSet(Int32 numberOfVertices, Int32 numberOfCells, Int32 typeOfCell) {
			this.numberOfVertices = numberOfVertices;
			this.numberOfCells = numberOfCells;
			// Any typeOfCell other than 0 or 1 leaves cellArray null.
			if (typeOfCell == 0) {
				cellArray = new UniformDataArray(typeof(Triangle), numberOfCells);
			}
			else if (typeOfCell == 1) {
				cellArray = new UniformDataArray(typeof(Polygon), numberOfCells);	
			}
			
			verticesArray = new UniformDataArray(typeof(Point3D), numberOfVertices);			
			// Normal and neighbour arrays are always allocated, but reach the mesh only if the
			// matching flag is set.
			verticesNormalsArray = new UniformDataArray(typeof(Normal3D), numberOfVertices);
			cellNormalsArray = new UniformDataArray(typeof(Normal3D), numberOfCells);
			cellNeighboursArray = new UniformDataArray(typeof(TriangleNeighbor), numberOfCells);
		}

		/// <summary>
		/// Calculates and returns mesh from dataset.
		/// </summary>
		/// <returns>Mesh.</returns>
		public Mesh GetMesh() {
			// The mesh is built once; Add calls after the first GetMesh do not change what it
			// returns.
			if (mesh == null) {
				mesh = new Mesh();
				mesh.Points = verticesArray;
				if (!containsPolygons) {
					mesh.AddCells(typeof(Triangle).Name, cellArray);
				}
				else {
					mesh.AddCells(typeof(Polygon).Name, cellArray);
				}
				if (containsVerticesNormals) {
					mesh.AddPointAttrs(typeof(Normal3D).Name, verticesNormalsArray);
				}
				if (containsCellsNormals) {
					// Cell attributes are registered under the same cell name as the cells.
					mesh.AddCellAttrs(containsPolygons ? typeof(Polygon).Name : typeof(Triangle).Name, typeof(Normal3D).Name, cellNormalsArray);
				}
				if (containsCellsNeighbours) {
					mesh.AddCellAttrs(containsPolygons ? typeof(Polygon).Name : typeof(Triangle).Name, typeof(TriangleNeighbor).Name, cellNeighboursArray);
				}
			}
			return mesh;
		}
		/// <summary>
		/// Adds vertex to vertices array.
		/// </summary>
		/// <param name="index">Index to array.</param>
		/// <param name="vertex">Vertex.</param>
		public void AddVertex(Int32 index, Point3D vertex) {
			verticesArray[index] = vertex;
		}
		/// <summary>
		/// Adds triangle to cells array.
		/// </summary>
		/// <param name="index">Index to array.</param>
		/// <param name="triangle">Triangle.</param>
		public void AddTriangle(Int32 index, Triangle triangle) {
			cellArray[index] = triangle;
		}
		/// <summary>
		/// Adds polygon to cells array.
		/// </summary>
		/// <param name="index">Index to array.</param>
		/// <param name="polygon">Polygon.</param>
		public void AddPolygon(Int32 index, Polygon polygon) {
			// One polygon switches the whole cell array to the Polygon name in GetMesh.
			containsPolygons = true;
			cellArray[index] = polygon;
		}
		/// <summary>
		/// Adds cell normal to cell normals array.
		/// </summary>
		/// <param name="index">Index to array.</param>
		/// <param name="normal">Normal.</param>
		public void AddCellNormal(Int32 index, Normal3D normal) {
			containsCellsNormals = true;
			cellNormalsArray[index] = normal;
		}
		/// <summary>
		/// Adds vertex normal to vertex normals array.
		/// </summary>
		/// <param name="index">Index to array.</param>
		/// <param name="normal">Normal.</param>
		public void AddVertexNormal(Int32 index, Normal3D normal) {
			containsVerticesNormals = true;
			verticesNormalsArray[index] = normal;
		}

		/// <summary>
		/// Adds triangles neighbours to neighbours array. Used for storing neighbour
		/// triangles for each terminal triangle.
		/// </summary>
		/// <param name="index">Index to array.</param>
		/// <param name="neighbor">Triangle neighbours.</param>
		public void AddTriangleNeighbours(Int32 index, TriangleNeighbor neighbor) {
			containsCellsNeighbours = true;
			cellNeighboursArray[index] = neighbor;
		}
	}
}
