// Stand-in for the MVE host framework (Jaldefen.Mve.Numerics): the host program is not part of
// this project, so this holds only what the modules call.
using System;
using Jaldefen.Mve.Core;

namespace Jaldefen.Mve.Numerics {
	public class Scalar : DataObject {
		public double Value;

		public Scalar() {}
		public Scalar(double value) { Value = value; }

		public static explicit operator double(Scalar s) { return s.Value; }
		public static explicit operator Scalar(double d) { return new Scalar(d); }

		public override string ToString() { return Value.ToString(Globals.nfi); }
	}

	public class VectorND : DataObject {
		private readonly double[] values;

		public VectorND(double[] values) { this.values = values; }

		public double this[int i] {
			get { return values[i]; }
			set { values[i] = value; }
		}

		public override string ToString() {
			return "[" + string.Join(", ", Array.ConvertAll(values, v => v.ToString(Globals.nfi))) + "]";
		}
	}

	public class MveInt {
		private readonly int value;

		public MveInt(int value) { this.value = value; }

		public override string ToString() { return value.ToString(); }
	}
}
