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
			// Parses with the current culture, while ToString uses Globals.nfi; the text written
			// by WriteData must match what this parse expects.
			Val = double.Parse( xmlTextReader.ReadString() );
		}


		/// <summary>
		/// Serialization - stored number
		/// </summary>
		public override void WriteData(XmlTextWriter xmlTextWriter)
		{
			// Concatenation formats Val with the current culture.
			xmlTextWriter.WriteString("" + Val);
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
