// Stand-in for the MVE host framework (Jaldefen.Mve.Visualization): the host program is not part
// of this project, so this holds only what the modules call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Jaldefen.Mve.Core;

namespace Jaldefen.Mve.Visualization {
	public struct Point3D {
		public double X, Y, Z;

		public Point3D(double x, double y, double z) { X = x; Y = y; Z = z; }

		public double this[int i] { get { return i == 0 ? X : i == 1 ? Y : Z; } }

		public override bool Equals(object obj) {
			return obj is Point3D && ((Point3D)obj).X == X && ((Point3D)obj).Y == Y && ((Point3D)obj).Z == Z;
		}

		public override int GetHashCode() { return X.GetHashCode() ^ (Y.GetHashCode() * 31) ^ (Z.GetHashCode() * 961); }

		public override string ToString() {
			return string.Format(Globals.nfi, "({0} {1} {2})", X, Y, Z);
		}
	}

	public struct Normal3D {
		public double Nx, Ny, Nz;

		public Normal3D(double nx, double ny, double nz) { Nx = nx; Ny = ny; Nz = nz; }

		public double this[int i] { get { return i == 0 ? Nx : i == 1 ? Ny : Nz; } }

		public override string ToString() {
			return string.Format(Globals.nfi, "({0} {1} {2})", Nx, Ny, Nz);
		}
	}

	public struct Triangle {
		public int V1, V2, V3;

		public Triangle(int v1, int v2, int v3) { V1 = v1; V2 = v2; V3 = v3; }

		public override string ToString() { return "(" + V1 + " " + V2 + " " + V3 + ")"; }
	}

	public class Polygon {
		private readonly int[] points;

		public Polygon(int[] points) { this.points = points; }

		public int PointCount { get { return points.Length; } }

		public int GetPoint(int i) { return points[i]; }

		public override string ToString() { return "(" + string.Join(" ", points) + ")"; }
	}

	public class TriangleNeighbor {
		public int[] Neighbours;

		public TriangleNeighbor(int a, int b, int c) { Neighbours = new int[] { a, b, c }; }

		public override string ToString() { return "(" + string.Join(" ", Neighbours) + ")"; }
	}

	public struct ColorRGBA {
		public float RedF, GreenF, BlueF;

		public ColorRGBA(float r, float g, float b) { RedF = r; GreenF = g; BlueF = b; }

		public override string ToString() {
			return string.Format(Globals.nfi, "({0} {1} {2})", RedF, GreenF, BlueF);
		}
	}

	public class UniformDataArray : DataObject {
		private readonly object[] items;

		public UniformDataArray(Type elemType, int count) {
			ElemType = elemType;
			items = new object[count];
		}

		public Type ElemType { get; private set; }
		public int Count { get { return items.Length; } }

		public object this[int i] {
			get { return items[i]; }
			set { items[i] = value; }
		}

		public override string ToString() { return "[" + string.Join(", ", items) + "]"; }
	}

	public class UniformDataArray2D : DataObject {
		private readonly object[,] items;

		public UniformDataArray2D(Type elemType, int width, int height) { items = new object[width, height]; }

		public int Width { get { return items.GetLength(0); } }
		public int Height { get { return items.GetLength(1); } }

		public object this[int x, int y] {
			get { return items[x, y]; }
			set { items[x, y] = value; }
		}

		public override string ToString() {
			StringBuilder s = new StringBuilder("[");
			for (int y = 0; y < Height; y++) {
				s.Append(y == 0 ? "[" : ", [");
				for (int x = 0; x < Width; x++)
					s.Append(x == 0 ? "" : ", ").Append(items[x, y]);
				s.Append("]");
			}
			return s.Append("]").ToString();
		}
	}

	public class BoundingBox {
		public Point3D MinPoint, MaxPoint;
	}

	public class UnstrGrid : DataObject {
		protected Dictionary<string, UniformDataArray> cells = new Dictionary<string, UniformDataArray>();
		protected Dictionary<string, UniformDataArray> pointAttrs = new Dictionary<string, UniformDataArray>();
		protected Dictionary<string, Dictionary<string, UniformDataArray>> cellAttrs = new Dictionary<string, Dictionary<string, UniformDataArray>>();

		public UniformDataArray Points { get; set; }

		public void AddCells(string name, UniformDataArray array) { cells[name] = array; }
		public ICollection GetCellIds() { return cells.Keys; }

		/// <summary>Every cell array registered under the type's name; empty when none.</summary>
		public UniformDataArray[] GetCells(Type type) {
			UniformDataArray array;
			return cells.TryGetValue(type.Name, out array) ? new UniformDataArray[] { array } : new UniformDataArray[0];
		}

		public void AddPointAttrs(string name, UniformDataArray array) { pointAttrs[name] = array; }
		public ICollection GetPointAttrsIds() { return pointAttrs.Keys; }
		public UniformDataArray GetPointAttrs(string id) { return pointAttrs[id]; }

		public void AddCellAttrs(string cell, string name, UniformDataArray array) {
			if (!cellAttrs.ContainsKey(cell))
				cellAttrs[cell] = new Dictionary<string, UniformDataArray>();
			cellAttrs[cell][name] = array;
		}

		public ICollection GetCellAttrsIds(string cell) {
			return cellAttrs.ContainsKey(cell) ? (ICollection)cellAttrs[cell].Keys : new string[0];
		}

		public UniformDataArray GetCellAttrs(string cell, string name) { return cellAttrs[cell][name]; }

		public BoundingBox BoundingBox {
			get {
				double[] min = { double.MaxValue, double.MaxValue, double.MaxValue };
				double[] max = { double.MinValue, double.MinValue, double.MinValue };
				for (int i = 0; i < Points.Count; i++) {
					Point3D p = (Point3D)Points[i];
					for (int a = 0; a < 3; a++) {
						min[a] = Math.Min(min[a], p[a]);
						max[a] = Math.Max(max[a], p[a]);
					}
				}
				return new BoundingBox { MinPoint = new Point3D(min[0], min[1], min[2]), MaxPoint = new Point3D(max[0], max[1], max[2]) };
			}
		}

		public override string ToString() {
			StringBuilder s = new StringBuilder("Points: " + Points);
			foreach (KeyValuePair<string, UniformDataArray> c in cells)
				s.Append("; ").Append(c.Key).Append(": ").Append(c.Value);
			foreach (KeyValuePair<string, UniformDataArray> a in pointAttrs)
				s.Append("; point ").Append(a.Key).Append(": ").Append(a.Value);
			foreach (KeyValuePair<string, Dictionary<string, UniformDataArray>> c in cellAttrs)
				foreach (KeyValuePair<string, UniformDataArray> a in c.Value)
					s.Append("; ").Append(c.Key).Append(' ').Append(a.Key).Append(": ").Append(a.Value);
			return s.ToString();
		}
	}

	public class Mesh : UnstrGrid {
		/// <summary>A new Mesh sharing the arrays, with dictionaries of its own.</summary>
		public Mesh ShallowCopy() {
			Mesh copy = new Mesh();
			copy.Points = Points;
			copy.cells = new Dictionary<string, UniformDataArray>(cells);
			copy.pointAttrs = new Dictionary<string, UniformDataArray>(pointAttrs);
			foreach (KeyValuePair<string, Dictionary<string, UniformDataArray>> c in cellAttrs)
				copy.cellAttrs[c.Key] = new Dictionary<string, UniformDataArray>(c.Value);
			return copy;
		}
	}

	public class RegGrid2D : DataObject {
		private readonly Dictionary<string, UniformDataArray2D> cellAttrs = new Dictionary<string, UniformDataArray2D>();

		public RegGrid2D(int width, int height) { Width = width; Height = height; }

		public int Width { get; private set; }
		public int Height { get; private set; }

		public void AddCellAttrs(string name, UniformDataArray2D array) { cellAttrs[name] = array; }
		public DataObject GetCellAttrs(string name) { return cellAttrs[name]; }

		public override string ToString() {
			StringBuilder s = new StringBuilder(Width + "x" + Height);
			foreach (KeyValuePair<string, UniformDataArray2D> a in cellAttrs)
				s.Append("; ").Append(a.Key).Append(": ").Append(a.Value);
			return s.ToString();
		}
	}
}
