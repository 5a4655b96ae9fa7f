// The map runner: does the host program's part for the plug-in modules. It creates the modules of
// a map, links their ports, opens a module's setup dialog and runs the map, printing the outputs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Jaldefen.Mve.Core;
using Module = Jaldefen.Mve.Core.Module;

static class RunMap {
	[STAThread]
	static int Main(string[] args) {
		// Exit codes: 2 for bad usage or an unknown module type, 1 for an MveException, 0
		// otherwise.
		if (args.Length < 1) {
			Console.WriteLine("usage: RunMap MAP.xml [MODULE]");
			return 2;
		}
		List<Assembly> assemblies = new List<Assembly>();
		foreach (string dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
			assemblies.Add(Assembly.LoadFrom(dll));

		XmlDocument map = new XmlDocument();
		map.Load(args[0]);
		List<Module> modules = new List<Module>();
		Dictionary<string, Module> byName = new Dictionary<string, Module>();
		foreach (XmlElement element in map.DocumentElement.SelectNodes("module")) {
			Type type = null;
			// The first assembly that knows the type name wins.
			foreach (Assembly assembly in assemblies)
				type = type ?? assembly.GetType(element.GetAttribute("type"));
			if (type == null) {
				Console.WriteLine("unknown module type " + element.GetAttribute("type"));
				return 2;
			}
			Module module = (Module)Activator.CreateInstance(type);
			module.Name = element.GetAttribute("name");
			// Create raises the module's create event, and ReadConfig follows only when a config
			// child exists.
			module.Create();
			if (element["config"] != null)
				module.ReadConfig(element["config"]);
			modules.Add(module);
			// A repeated name replaces the earlier module in byName, but both stay in modules and
			// both run.
			byName[module.Name] = module;
		}

		foreach (XmlElement link in map.DocumentElement.SelectNodes("link")) {
			// Ends are written module.port, so from="a.Output" gives
			// byName["a"].GetOutPort("Output"); an unknown module name throws
			// KeyNotFoundException.
			string[] from = link.GetAttribute("from").Split('.');
			string[] to = link.GetAttribute("to").Split('.');
			// A link refused by type or by the target's handler is reported and skipped, and the
			// map still runs.
			if (!Module.Connect(byName[from[0]].GetOutPort(from[1]), byName[to[0]].GetInPort(to[1])))
				Console.WriteLine("link refused: " + link.GetAttribute("from") + " -> " + link.GetAttribute("to"));
		}

		if (args.Length > 1) {
			ModuleSetup setup = byName[args[1]].InvokeSetup();
			if (setup == null)
				Console.WriteLine(args[1] + " has no setup dialog");
			else if (new ModuleSetupDlg(setup).ShowDialog() == DialogResult.OK) {
				// Once OK is accepted, every module's config is rewritten, not only the edited
				// one, and the map file is overwritten.
				foreach (XmlElement element in map.DocumentElement.SelectNodes("module")) {
					if (element["config"] != null)
						element.RemoveChild(element["config"]);
					XmlElement config = map.CreateElement("config");
					byName[element.GetAttribute("name")].WriteConfig(config);
					element.AppendChild(config);
				}
				map.Save(args[0]);
				Console.WriteLine("setup of " + args[1] + " written to " + args[0]);
			}
		}

		int steps = map.DocumentElement.HasAttribute("steps") ? int.Parse(map.DocumentElement.GetAttribute("steps")) : 1;
		Module running = null;
		try {
			foreach (Module module in modules)
				module.StartSimulation();
			for (int step = 0; step < steps; step++) {
				// Modules run in the order of the file on each step, not in link order.
				foreach (Module module in modules) {
					// running names the module for the error message; it is cleared before
					// printing, so later failures are reported as "map".
					running = module;
					foreach (InPort port in module.InPorts)
						if (port.Required && port.Link == null)
							throw new MveException("input port " + port.Name + " is not linked.");
					module.Run();
				}
				running = null;
				foreach (Module module in modules)
					foreach (OutPort port in module.OutPorts)
						if (port.Data != null)
							Console.WriteLine(module.Name + "." + port.Name + " = " + port.Data + (port.SameData ? " (same data)" : ""));
			}
			// EndSimulation is reached only when every step has finished; the finally block
			// unlinks all inputs either way and ignores refused disconnects.
			foreach (Module module in modules)
				module.EndSimulation();
		}
		catch (MveException ex) {
			// Only MveException is caught; any other exception leaves Main after the finally
			// block.
			Console.WriteLine((running == null ? "map" : running.Name) + ": " + ex.Message);
			return 1;
		}
		finally {
			foreach (Module module in modules)
				foreach (InPort port in module.InPorts)
					if (port.Link != null)
						Module.Disconnect(port);
		}
		return 0;
	}
}
