using System;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Numerics;

namespace Examples
{
	/// <summary>
	/// Module Sumator is sample module, it provides two input number A and B as a ScalarNumber.
	/// Output is their sum.
	/// </summary>
	[ModuleInfo("Jane Doe", "Sample module. It sums two input numbers. Reaction to all events is implemented.", IconName="Sumator.ico",
	Category = "Example")]
	[PortInfo("A", "Input number a")]
	[PortInfo("B", "Input number b")]
	[PortInfo("Sum", "Sum of numbers a + b")]
	public class AllEventSumator : Module
	{
		/// <summary>
		/// Reused across runs rather than reallocated, because the unchanged-input path resends
		/// this same instance.
		/// </summary>
		ScalarNumber sum;

        /// <summary>
        /// Constructor which add two input ports (A an B) and one output port to the module.
        /// </summary>
		public AllEventSumator() : base()
		{
			AddInPort("A", typeof(ScalarNumber));
			AddInPort("B", typeof(ScalarNumber));
			AddOutPort("Sum", typeof(ScalarNumber));
			sum = new ScalarNumber();

			// Every module event is subscribed here only to log it, which makes this class a trace
			// of the order in which the framework raises events.
			base.OnSimulationStartEvent += new SimulationStartCallBack(this.SimStart);
			base.OnSimulationEndEvent += new SimulationEndCallBack(this.SimEnd);
			base.OnModuleCreateEvent += new ModuleCreateCallBack(this.Create);
			base.OnDataReadyEvent += new DataReadyCallBack(this.DataReady);
			base.OnConnectEvent += new ConnectCallBack(this.Connect);
			base.OnDisconnectEvent += new DisconnectCallBack(this.Disconnect);
			base.OnStateChangedEvent += new StateChangedCallBack(this.StateChanged);
			base.OnPortsChangedEvent += new PortsChangedCallBack(this.PortsChanged);
		}



        void StateChanged(object source, ModuleState newState)
		{
			System.Console.WriteLine("State of module " + Name +" changed to " + newState);
		}

		void PortsChanged(object source, Port port, PortChangeType change)
		{
			System.Console.WriteLine("Change of port " + port.Name +". Change type " + change);
		}


		/// <summary>
		/// Always allows the disconnect; setting allowed to false would make the framework refuse
		/// it.
		/// </summary>
		void Disconnect(object source, InPort portTo, out bool allowed )
		{
			System.Console.WriteLine("Someone is trying to disconnect port " + portTo.Name + " in module " + Name + ".");
			allowed = true;
		}

	

		/// <summary>
		/// Always allows the connection, whatever the source port's type.
		/// </summary>
		void Connect(object source, OutPort portFrom, InPort portTo, out bool allowed )
		{
			System.Console.WriteLine("Someone from module " + portFrom.Owner.Name + " is trying to connect on port "
				+ portTo.Name + " in module " + Name + ".");
			allowed = true;
		}

		void DataReady(object source, InPort port)
		{
			System.Console.WriteLine("DataReady at port: " + port.Name);
		}

		void Create(object source)
		{
			System.Console.WriteLine("Modul Sumator has been created and assigned to map.");
		}

		void SimStart(object source)
		{
			System.Console.WriteLine("Object : " + base.Name + " simulation started.");
		}

		void SimEnd(object source)
		{
			System.Console.WriteLine("Object : " + base.Name + " simulation ended.");
		}

		/// <summary>
		/// This method make run of module. If input data on port are same with data were on ports
		/// before execution call, output is same with last output. Output port have set attribute
		/// "SameData" to true in that situation.
		/// </summary>
		public override void Execute()
		{
			ScalarNumber a, b;
			a = (ScalarNumber) GetInput("A");
			b = (ScalarNumber) GetInput("B");
			
			// When both inputs are unchanged the previous sum object is resent with the same-data
			// flag, so downstream modules can skip work; sum must therefore keep its last value
			// between runs.
			if (IsDataSame("A") && IsDataSame("B"))
				SetOutput("Sum", sum, true);
			else
			{
				sum.Val = a.Val + b.Val;
				SetOutput("Sum", sum);
			}
		

		}
	}
}
