using System;
using System.Collections;
using System.IO;

namespace MyNRDesigner
{
	/// <summary>
	/// The designer's settings (DrawItemBounds, DrawItemNames, DrawGuideLines, ShowAdvancedTabs),
	/// kept between runs in a file of the user's application data folder.
	/// </summary>
	public class Settings
	{
		private static Hashtable _values;

		private Settings()
		{
		}

		/// <summary>File that keeps the settings.</summary>
		private static string FileName
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MyNRDesigner.settings"); }
		}

		/// <summary>Gets a setting.</summary>
		public static object GetSetting(string name)
		{
			Load();
			return _values[name];
		}

		/// <summary>Sets a setting and saves the settings.</summary>
		public static void SetSetting(string name, bool value)
		{
			Load();
			_values[name] = value;
			Directory.CreateDirectory(Path.GetDirectoryName(FileName));
			StreamWriter writer = new StreamWriter(FileName);
			try
			{
				foreach (DictionaryEntry entry in _values)
				{
					writer.WriteLine(entry.Key + "=" + entry.Value);
				}
			}
			finally
			{
				writer.Close();
			}
		}

		private static void Load()
		{
			if (_values != null)
			{
				return;
			}
			_values = new Hashtable();
			_values["DrawItemBounds"] = true;
			_values["DrawItemNames"] = true;
			_values["DrawGuideLines"] = false;
			_values["ShowAdvancedTabs"] = false;
			if (File.Exists(FileName))
			{
				foreach (string line in File.ReadAllLines(FileName))
				{
					string[] parts = line.Split('=');
					if (parts.Length == 2 && _values.ContainsKey(parts[0]))
					{
						_values[parts[0]] = bool.Parse(parts[1]);
					}
				}
			}
		}
	}
}
