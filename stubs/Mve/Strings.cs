// Stand-in for the MVE host framework (Jaldefen.Mve.Strings): the host program is not part of
// this project, so this holds only what the modules call.
using Jaldefen.Mve.Core;

namespace Jaldefen.Mve.Strings {
	public class MveString : DataObject {
		public string Value;

		public MveString(string value) { Value = value; }

		public override string ToString() { return Value; }
	}
}
