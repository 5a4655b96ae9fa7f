using System;
using System.Xml;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Numerics;

namespace Examples
{
	/// <summary>
	/// Module NumberSource is sample module. User can indicate two modes of working. 
	/// Give selected value or generate new
	/// random value on node to output port.
	/// </summary>
	[ModuleInfo("Jane Doe", "Sample module. Source of one random scalar number.", IconName="numbersource.ico",
	Assemblied="2004-06-13", Category = "Example")]
	[PortInfo("Output", "Random or user defined scalar number.")]
	public class NumberSource : Module
	{
		internal double val;
		internal System.Random random = new System.Random();
		internal ScalarNumber num = new ScalarNumber();
		internal bool dataSame = false;

        /// <summary>
        /// Constructor that adds output port to module.
        /// </summary>
		public NumberSource() : base()
		{
			AddOutPort("Output", typeof(ScalarNumber));
		}

		
		/// <summary>
		/// Method that makes module work. If the attribute random is set then a new random scalar number
		/// is generated, else output is setted to val.
		/// </summary>
		public override void Execute()
		{
			// A non-null random means random mode; null means a fixed value from val.
			if (random != null)
			{
				// Random mode always reports new data, so downstream modules recompute each run.
				num.Val = random.NextDouble();
				SetOutput("Output", num);
			}
			else
			{
				num.Val = val;
				// In fixed mode the first run after setup sends fresh data, later runs flag it as
				// unchanged until the setup dialog resets dataSame.
				SetOutput("Output", num, dataSame);
				dataSame = true;
			}
		}


		
		/// <summary>
		/// Implemetation of virtual method from Module. For example used in XML serialization for 
		/// storing module configuration.
		/// </summary>
		/// <seealso cref="Jaldefen.Mve.Core.Module.WriteConfig"/>
		public override void WriteConfig(XmlElement config)
		{
			// Stores the word "random" or the number, the two forms ReadConfig accepts.
			if (random != null)
				config.InnerText = "random";
			else
				config.InnerText = val.ToString(Globals.nfi);
		}

		
		/// <summary>
		/// Implemetation of virtual method from Module.  Complement to WriteConfig. 
		/// </summary>
		/// <seealso cref="Jaldefen.Mve.Core.Module.ReadConfig"/>
		public override void ReadConfig(XmlElement config)
		{
			// Case-insensitive match, so "Random" also selects random mode; any other text must
			// parse as a double or an exception is thrown.
			if (String.Compare(config.InnerText, "random", true) == 0)
				random = new System.Random();
			else
			{
				random = null;
				val = double.Parse(config.InnerText.Trim(), Globals.nfi);
			}
		}

		
		/// <summary>
		/// Implementation of virtual method Module.InvokeSetup. Used for setup of module.
		/// Dialog setup is next used in ModuleSetupDlg.
		/// </summary>
		/// <seealso cref="NumberSourceSetup"/>
		/// <seealso cref="ModuleSetupDlg"/>
		public override ModuleSetup InvokeSetup()
		{
			return( new NumberSourceSetup(this) );
		}
		
		/// <summary>
		/// Implementation of virtual method DeepCopy - deep copy.
		/// </summary>
		public override Module DeepCopy()
		{
			NumberSource ns = (NumberSource) base.DeepCopy();
			ns.val = val;
			// A fresh generator is created instead of sharing one, so the copy keeps the mode but
			// not the sequence.
			if (random != null)
				ns.random = new Random();
			else
				ns.random = null;

			return ( ns ) ;
		}
	
	}



}
