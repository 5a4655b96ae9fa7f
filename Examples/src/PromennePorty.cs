/*
 * Shows an output port whose type follows the source connected to the DataObject input: a
 * ScalarNumber or VectorND source creates a matching output, any other is refused, and
 * disconnecting removes it.
 */
using System;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Numerics;

namespace Examples
{
	/// <summary>
	/// Sample module. Test of behaviour of varying ports.
	/// </summary>
	[ModuleInfo("Jane Doe", "Sample module. Example of varying ports.", Category = "Example")]
	[PortInfo("input", "Only ScalarNumber and VectorND can be connected.")]
	public class PromennePorty : Module
	{
		public PromennePorty() : base()
		{
			AddInPort("input", typeof(DataObject));
			OnConnectEvent += new ConnectCallBack(OnConnect);
			OnDisconnectEvent += new DisconnectCallBack(OnDisconnect);
		}

		void OnConnect(object source, OutPort portFrom, InPort portTo, 
				out bool allowed)
		{
			allowed = true;

			
			// Matches on the short type name only, so the namespace is not checked.
			switch( portFrom.PortType.Name )
			{
				case "ScalarNumber":
					// An existing output is removed first, so a reconnection can change its type,
					// e.g. from ScalarNumber to VectorND.
					if (ContainsOutPort("output"))
						RemoveOutPort("output");
					AddOutPort("output", typeof(ScalarNumber));
                    break;

				case "VectorND":
                    if (ContainsOutPort("output"))
						RemoveOutPort("output");
					AddOutPort("output", typeof(Jaldefen.Mve.Numerics.VectorND));
					break;

				default:
					allowed = false;
					break;
			}
		}

		void OnDisconnect(object source, InPort portTo, out bool allowed)
		{
			allowed = true;
			if (GetOutPort("output") != null)
				RemoveOutPort("output");
		}

		public override void Execute()
		{
			System.Console.WriteLine("Module " + Name + " do nothing.");
			// nothing to do
		}
	}
}
