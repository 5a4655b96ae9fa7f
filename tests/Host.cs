using System.IO;
using System.Xml;
using Jaldefen.Mve.Core;

namespace MveTests {
	/// <summary>Drives modules the way the host does, and feeds given data into their inputs.</summary>
	public class Source : Module {
		public Source(System.Type type) { AddOutPort("Output", type); }
		public IDataObject Data;
		public bool Same;
		public override void Execute() { SetOutput("Output", Data, Same); }

		public static Source Into(Module module, string port, IDataObject data) {
			Source source = new Source(data.GetType()) { Data = data };
			Module.Connect(source.GetOutPort("Output"), module.GetInPort(port));
			source.Run();
			return source;
		}
	}

	public static class Host {
		public static XmlElement Config(string xml) {
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<config>" + xml + "</config>");
			return doc.DocumentElement;
		}

		public static XmlElement Written(Module module) {
			XmlElement config = new XmlDocument().CreateElement("config");
			module.WriteConfig(config);
			return config;
		}

		public static string File(string name, string text) {
			string path = Path.Combine(Path.GetTempPath(), "mvetests-" + name);
			System.IO.File.WriteAllText(path, text);
			return path;
		}

		public static string File(string name, byte[] bytes) {
			string path = Path.Combine(Path.GetTempPath(), "mvetests-" + name);
			System.IO.File.WriteAllBytes(path, bytes);
			return path;
		}
	}
}
