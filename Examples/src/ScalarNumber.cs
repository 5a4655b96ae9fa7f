using System;
using System.Xml;
using Jaldefen.Mve.Core;

namespace Examples
{
	/// <summary>
	/// Class ScalarNumber is only wrapper for double with serialization ability.
	/// </summary>
	[DataObjectAttribute("One scalar number (double)")]
	public class ScalarNumber : Jaldefen.Mve.Core.DataObject
	{
		/// <summary>
		/// One scalar number.
		/// </summary>
		double val;


		/// <summary>
		/// Constructor, set val to 0.
		/// </summary>
		public ScalarNumber() : base()
		{
			val = 0;
		}


		public double Val
		{
			get { return ( val ); }
			set { val = value; }
		}

		public override void ReadData(XmlTextReader xmlTextReader)
		{
			// Parses with Globals.nfi, as WriteData and ToString format, whatever the current culture.
			Val = double.Parse( xmlTextReader.ReadString(), Jaldefen.Mve.Core.Globals.nfi );
		}


		/// <summary>
		/// Serialization - stored number
		/// </summary>
		public override void WriteData(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteString(Val.ToString(Jaldefen.Mve.Core.Globals.nfi));
		}

		public override IDataObject DeepCopy()
		{
			ScalarNumber res = new ScalarNumber();
			res.Val = Val;

			return ( res ) ;
		}

		public override string ToString()
		{
			return ( val.ToString(Jaldefen.Mve.Core.Globals.nfi) ) ;
		}

		/// <summary>
		/// Zero only produces a console warning; the data is always reported consistent.
		/// </summary>
		public override bool CheckConsistence()
		{
			if (val == 0)
				System.Console.WriteLine("Warning! Number equals zero.");
			return ( true );
		}
	}
}
