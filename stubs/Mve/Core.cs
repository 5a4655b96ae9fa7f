// Stand-in for the MVE host framework (Jaldefen.Mve.Core): the host program is not part of this
// project, so this holds only what the modules and the map runner in example/ call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;

namespace Jaldefen.Mve.Core {
	[AttributeUsage(AttributeTargets.Class)]
	public class ModuleInfoAttribute : Attribute {
		public ModuleInfoAttribute(string author, string description) {}
		public string Assemblied { get; set; }
		public string Category { get; set; }
		public string IconName { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class PortInfoAttribute : Attribute {
		public PortInfoAttribute(string port, string description) {}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class DataObjectAttribute : Attribute {
		public DataObjectAttribute(string description) {}
	}

	public interface IDataObject {
		void ReadData(XmlTextReader xmlTextReader);
		void WriteData(XmlTextWriter xmlTextWriter);
		IDataObject DeepCopy();
		bool CheckConsistence();
	}

	/// <summary>Base of every type that travels between ports.</summary>
	public class DataObject : IDataObject {
		public virtual void ReadData(XmlTextReader xmlTextReader) {}
		public virtual void WriteData(XmlTextWriter xmlTextWriter) {}
		public virtual IDataObject DeepCopy() { return (IDataObject)MemberwiseClone(); }
		public virtual bool CheckConsistence() { return true; }
	}

	public class MveException : Exception {
		public MveException(string message) : base(message) {}
		public MveException(object source, string message) : base(message) {}
	}

	public static class Globals {
		public static NumberFormatInfo nfi = NumberFormatInfo.InvariantInfo;
		public static bool useTrace = false;
	}

	public enum ModuleState { Ready, Running, Error }

	public enum PortChangeType { Added, Removed }

	public delegate void SimulationStartCallBack(object source);
	public delegate void SimulationEndCallBack(object source);
	public delegate void ModuleCreateCallBack(object source);
	public delegate void DataReadyCallBack(object source, InPort port);
	public delegate void ConnectCallBack(object source, OutPort portFrom, InPort portTo, out bool allowed);
	public delegate void DisconnectCallBack(object source, InPort portTo, out bool allowed);
	public delegate void StateChangedCallBack(object source, ModuleState newState);
	public delegate void PortsChangedCallBack(object source, Port port, PortChangeType change);

	public class Port {
		public string Name { get; internal set; }
		public Type PortType { get; internal set; }
		public Module Owner { get; internal set; }
	}

	public class InPort : Port {
		/// <summary>The OutPort linked to this port, null when none.</summary>
		public OutPort Link { get; internal set; }
		/// <summary>Must be linked before its module runs.</summary>
		public bool Required { get; internal set; }
		/// <summary>False for an input that its module pulls with UpdateInput instead of waiting for.</summary>
		public bool Triggers { get; internal set; }
	}

	public class OutPort : Port {
		public IDataObject Data { get; internal set; }
		public bool SameData { get; internal set; }
		public List<InPort> Links { get; } = new List<InPort>();
		/// <summary>False for an output whose linked modules are pulled with UpdateInput, not started by it.</summary>
		public bool Triggers { get; internal set; }
	}

	public abstract class Module {
		private readonly List<InPort> inPorts = new List<InPort>();
		private readonly List<OutPort> outPorts = new List<OutPort>();

		public string Name { get; set; }
		public IEnumerable<InPort> InPorts { get { return inPorts; } }
		public IEnumerable<OutPort> OutPorts { get { return outPorts; } }

		public event SimulationStartCallBack OnSimulationStartEvent;
		public event SimulationEndCallBack OnSimulationEndEvent;
		public event ModuleCreateCallBack OnModuleCreateEvent;
		public event DataReadyCallBack OnDataReadyEvent;
		public event ConnectCallBack OnConnectEvent;
		public event DisconnectCallBack OnDisconnectEvent;
		public event StateChangedCallBack OnStateChangedEvent;
		public event PortsChangedCallBack OnPortsChangedEvent;

		protected void AddInPort(string name, Type type) { AddInPort(name, type, true, true); }
		protected void AddInPort(string name, Type type, bool required) { AddInPort(name, type, required, true); }
		protected void AddInPort(string name, Type type, bool required, bool triggers) {
			InPort port = new InPort { Name = name, PortType = type, Owner = this, Required = required, Triggers = triggers };
			inPorts.Add(port);
			OnPortsChangedEvent?.Invoke(this, port, PortChangeType.Added);
		}

		protected void AddOutPort(string name, Type type) { AddOutPort(name, type, true); }
		protected void AddOutPort(string name, Type type, bool triggers) {
			OutPort port = new OutPort { Name = name, PortType = type, Owner = this, Triggers = triggers };
			outPorts.Add(port);
			OnPortsChangedEvent?.Invoke(this, port, PortChangeType.Added);
		}

		public InPort GetInPort(string name) { return inPorts.Find(p => p.Name == name); }
		public OutPort GetOutPort(string name) { return outPorts.Find(p => p.Name == name); }
		protected bool ContainsOutPort(string name) { return GetOutPort(name) != null; }

		protected void RemoveOutPort(string name) {
			OutPort port = GetOutPort(name);
			foreach (InPort linked in port.Links.ToArray())
				linked.Link = null;
			outPorts.Remove(port);
			OnPortsChangedEvent?.Invoke(this, port, PortChangeType.Removed);
		}

		/// <summary>The data on the OutPort linked to the input, null when unlinked.</summary>
		protected IDataObject GetInput(string name) {
			OutPort from = GetInPort(name).Link;
			return from == null ? null : from.Data;
		}

		protected void SetOutput(string name, IDataObject data) { SetOutput(name, data, false); }
		protected void SetOutput(string name, IDataObject data, bool sameData) {
			if (!data.CheckConsistence())
				throw new MveException(this, "Inconsistent data on port " + name + ".");
			OutPort port = GetOutPort(name);
			port.Data = data;
			port.SameData = sameData;
			foreach (InPort linked in port.Links)
				linked.Owner.OnDataReadyEvent?.Invoke(linked.Owner, linked);
		}

		protected bool IsDataSame(string name) {
			OutPort from = GetInPort(name).Link;
			return from != null && from.SameData;
		}

		protected bool IsAllDataSame() {
			return inPorts.TrueForAll(p => p.Link == null || p.Link.SameData);
		}

		/// <summary>Runs the module linked to the input, so it recomputes from its current inputs.</summary>
		protected void UpdateInput(string name) { GetInPort(name).Link.Owner.Run(); }

		public abstract void Execute();
		public virtual void WriteConfig(XmlElement config) {}
		public virtual void ReadConfig(XmlElement config) {}
		public virtual ModuleSetup InvokeSetup() { return null; }
		public virtual Module DeepCopy() { return (Module)Activator.CreateInstance(GetType()); }

		// What the host does: the map runner calls these, since only Module can raise its events.

		public void Create() { OnModuleCreateEvent?.Invoke(this); }
		public void StartSimulation() { OnSimulationStartEvent?.Invoke(this); }
		public void EndSimulation() { OnSimulationEndEvent?.Invoke(this); }

		public void Run() {
			OnStateChangedEvent?.Invoke(this, ModuleState.Running);
			try {
				Execute();
			}
			catch {
				OnStateChangedEvent?.Invoke(this, ModuleState.Error);
				throw;
			}
			OnStateChangedEvent?.Invoke(this, ModuleState.Ready);
		}

		/// <summary>Links the ports unless the input's type does not take the output's or its module refuses.</summary>
		public static bool Connect(OutPort from, InPort to) {
			if (!to.PortType.IsAssignableFrom(from.PortType))
				return false;
			Module owner = to.Owner;
			if (owner.OnConnectEvent != null) {
				foreach (ConnectCallBack handler in owner.OnConnectEvent.GetInvocationList()) {
					bool allowed;
					handler(owner, from, to, out allowed);
					if (!allowed) return false;
				}
			}
			to.Link = from;
			from.Links.Add(to);
			return true;
		}

		public static bool Disconnect(InPort to) {
			Module owner = to.Owner;
			if (owner.OnDisconnectEvent != null) {
				foreach (DisconnectCallBack handler in owner.OnDisconnectEvent.GetInvocationList()) {
					bool allowed;
					handler(owner, to, out allowed);
					if (!allowed) return false;
				}
			}
			to.Link.Links.Remove(to);
			to.Link = null;
			return true;
		}
	}

	public class ModuleSetup : UserControl {
		public virtual bool OnOkClick() { return true; }
		public virtual bool OnStornoClick() { return true; }
	}

	/// <summary>The host's dialog: holds a ModuleSetup with OK and Storno buttons.</summary>
	public class ModuleSetupDlg : Form {
		public ModuleSetupDlg(ModuleSetup setup) {
			Button ok = new Button { Text = "OK", Top = setup.Height + 8, Left = 8 };
			Button storno = new Button { Text = "Storno", Top = ok.Top, Left = ok.Right + 8 };
			ok.Click += delegate { if (setup.OnOkClick()) { DialogResult = DialogResult.OK; } };
			storno.Click += delegate { if (setup.OnStornoClick()) { DialogResult = DialogResult.Cancel; } };
			Controls.Add(setup);
			Controls.Add(ok);
			Controls.Add(storno);
			AcceptButton = ok;
			ClientSize = new System.Drawing.Size(Math.Max(setup.Width, storno.Right) + 8, ok.Bottom + 8);
			Text = "Setup";
		}
	}
}
