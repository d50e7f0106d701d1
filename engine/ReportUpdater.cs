using System;
using System.IO;
using System.Xml;

namespace NeoDataType.MyNeoReport
{
	/// <summary>
	/// Converts a report of an older format (.mr4, .mr5) into a .mr6 file beside it.
	/// The older formats hold the same objects, with their properties written as attributes.
	/// </summary>
	public class ReportUpdater
	{
		private string _fileName;

		/// <summary>Creates the updater of a report file.</summary>
		public ReportUpdater(string fileName)
		{
			_fileName = fileName;
		}

		/// <summary>True when the file is of an older format.</summary>
		public bool NeedUpdate
		{
			get
			{
				string extension = Path.GetExtension(_fileName).ToLower();
				return extension == ".mr4" || extension == ".mr5";
			}
		}

		/// <summary>Name of the updated file: the same name, .mr6.</summary>
		public string UpdatedFileName
		{
			get { return Path.ChangeExtension(_fileName, ".mr6"); }
		}

		/// <summary>Writes the old report into UpdatedFileName in the current format; does nothing if no update is needed.</summary>
		public void Update()
		{
			if (!this.NeedUpdate)
			{
				return;
			}
			XmlDocument document = new XmlDocument();
			document.Load(_fileName);
			foreach (XmlElement obj in document.GetElementsByTagName("Object"))
			{
				for (int i = obj.Attributes.Count - 1; i >= 0; i--)
				{
					XmlAttribute attribute = obj.Attributes[i];
					if (attribute.Name != "Type")
					{
						XmlElement property = document.CreateElement("Property");
						property.SetAttribute("Name", attribute.Name);
						property.InnerText = attribute.Value;
						obj.PrependChild(property);
						obj.Attributes.RemoveAt(i);
					}
				}
			}
			Report report = new Report();
			report.FileName = _fileName;
			ReportFile.Read(report, document);
			report.SaveTo(this.UpdatedFileName);
		}
	}
}
