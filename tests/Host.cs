/*
 * Test helpers that drive modules outside the editor. Source pushes a chosen data object into
 * another module's input port. Host builds config XML, captures what a module writes back,
 * redirects console output and writes temporary input files under a "mvetests-" prefix, so reusing
 * a name overwrites the earlier file.
 */
using System.IO;
using System.Xml;
using Jaldefen.Mve.Core;

// Modules print to the console, which some tests read, and setup dialogs are Windows Forms.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MveTests {
	/// <summary>Feeds given data into another module's input, as an upstream module would.</summary>
	public class Source : Module {
		public Source(System.Type type) { AddOutPort("Output", type); }
		public IDataObject Data;
		public bool Same;
		/// <summary>
		/// Same is handed to SetOutput along with the data, the way an upstream module reports
		/// whether its output changed.
		/// </summary>
		public override void Execute() { SetOutput("Output", Data, Same); }

		public static Source Into(Module module, string port, IDataObject data) {
			// The out port takes the data's runtime type.
			Source source = new Source(data.GetType()) { Data = data };
			Module.Connect(source.GetOutPort("Output"), module.GetInPort(port));
			// Running the source at once puts the data on the link before the caller runs the
			// target module.
			source.Run();
			return source;
		}
	}

	public static class Host {
		/// <summary>
		/// Wraps child elements in a config root; for example "&lt;a/&gt;" becomes
		/// "&lt;config&gt;&lt;a/&gt;&lt;/config&gt;".
		/// </summary>
		public static XmlElement Config(string xml) { return Parse("<config>" + xml + "</config>"); }

		public static XmlElement Attributes(string attributes) { return Parse("<config " + attributes + "/>"); }

		static XmlElement Parse(string xml) {
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			return doc.DocumentElement;
		}

		public static XmlElement Written(Module module) {
			XmlElement config = new XmlDocument().CreateElement("config");
			module.WriteConfig(config);
			return config;
		}

		public static string File(string name, string text) { return File(name, System.Text.Encoding.UTF8.GetBytes(text)); }

		/// <summary>What one module writes, another reads and writes back the same.</summary>
		public static void ConfigRoundTrip(Module written, Module read) {
			string xml = Written(written).OuterXml;
			// A second, separate Written element is read, so the one already kept as text stays
			// untouched.
			read.ReadConfig(Written(written));
			Xunit.Assert.Equal(xml, Written(read).OuterXml);
		}

		public static string Console(System.Action action) {
			TextWriter old = System.Console.Out;
			StringWriter output = new StringWriter();
			System.Console.SetOut(output);
			// The old writer is put back in finally, so an action that throws still leaves the
			// console as it was.
			try { action(); }
			finally { System.Console.SetOut(old); }
			return output.ToString();
		}

		public static string File(string name, byte[] bytes) {
			string path = Path.Combine(Path.GetTempPath(), "mvetests-" + name);
			System.IO.File.WriteAllBytes(path, bytes);
			return path;
		}
	}
}
