/*
 * Turns a report into XML text and back by reflection. Write emits a root element with a version
 * attribute, one element per referenced file, then the page's object tree. Each object element
 * holds its type's full name, a Property element for each public read/write property whose value
 * converts to text, and nested elements for its children. Read loads the referenced files before
 * the tree, because FindType looks in them to resolve each object's type. It then rebuilds the
 * tree recursively, creating objects with their parameterless constructors and handing children to
 * AddChild.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Xml;

namespace NeoDataType.MyNeoReport
{
	/// <summary>
	/// Reads and writes the .mr6 format: XML of the report's objects and their public read/write properties.
	/// </summary>
	internal class ReportFile
	{
		/// <summary>
		/// Only the static members are used; the private constructor keeps the class from being
		/// created.
		/// </summary>
		private ReportFile()
		{
		}

		/// <summary>Writes the report as .mr6 text.</summary>
		public static string Write(Report report)
		{
			StringWriter text = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(text);
			writer.Formatting = Formatting.Indented;
			writer.WriteStartElement("MyNeoReport");
			writer.WriteAttributeString("Version", "6");
			foreach (string file in report.Configuration.ReferencedFiles)
			{
				writer.WriteElementString("ReferencedFile", file);
			}
			WriteObject(writer, report.Page);
			writer.WriteEndElement();
			writer.Close();
			return text.ToString();
		}

		private static void WriteObject(XmlTextWriter writer, ObjectBase obj)
		{
			writer.WriteStartElement("Object");
			writer.WriteAttributeString("Type", obj.GetType().FullName);
			foreach (PropertyInfo property in obj.GetType().GetProperties())
			{
				// Only properties with a public setter and no index are written, so ReadObject can
				// set each one back; Section.Page, whose setter is internal, is skipped.
				if (property.CanRead && property.GetSetMethod() != null && property.GetIndexParameters().Length == 0)
				{
					string value = ToText(property.GetValue(obj, null));
					// Null values and values with no two-way string conversion are left out, so on
					// reading such a property keeps the value its constructor gives it.
					if (value != null)
					{
						writer.WriteStartElement("Property");
						writer.WriteAttributeString("Name", property.Name);
						writer.WriteString(value);
						writer.WriteEndElement();
					}
				}
			}
			foreach (ObjectBase child in obj.GetChildren())
			{
				WriteObject(writer, child);
			}
			writer.WriteEndElement();
		}

		private static string ToText(object value)
		{
			if (value == null)
			{
				return null;
			}
			// Images are stored as base64 of PNG bytes; FromText decodes them through
			// ImageFromBytes.
			if (value is Image)
			{
				MemoryStream stream = new MemoryStream();
				((Image)value).Save(stream, ImageFormat.Png);
				return Convert.ToBase64String(stream.ToArray());
			}
			TypeConverter converter = TypeDescriptor.GetConverter(value.GetType());
			// Both directions are required so that FromText can turn the written text back into
			// the property's type.
			if (converter.CanConvertTo(typeof(string)) && converter.CanConvertFrom(typeof(string)))
			{
				return converter.ConvertToInvariantString(value);
			}
			return null;
		}

		/// <summary>Reads .mr6 text into the report.</summary>
		public static void Read(Report report, string source)
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(source);
			Read(report, document);
		}

		/// <summary>Reads a .mr6 document into the report.</summary>
		public static void Read(Report report, XmlDocument document)
		{
			// The list is refilled before the tree is read, because FindType resolves object types
			// through these files.
			report.Configuration.ReferencedFiles.Clear();
			foreach (XmlElement file in document.DocumentElement.SelectNodes("ReferencedFile"))
			{
				report.Configuration.ReferencedFiles.Add(file.InnerText);
			}
			report.Page = (Page)ReadObject(report, (XmlElement)document.DocumentElement.SelectSingleNode("Object"));
		}

		private static ObjectBase ReadObject(Report report, XmlElement element)
		{
			Type type = FindType(report, element.GetAttribute("Type"));
			ObjectBase obj = (ObjectBase)Activator.CreateInstance(type);
			foreach (XmlElement child in element.ChildNodes)
			{
				// Property elements set a value; any other child element is read as a nested
				// object and passed to AddChild in document order.
				if (child.Name == "Property")
				{
					PropertyInfo property = type.GetProperty(child.GetAttribute("Name"));
					// A property name the type does not have is ignored.
					if (property != null)
					{
						property.SetValue(obj, FromText(property.PropertyType, child.InnerText), null);
					}
				}
				else
				{
					obj.AddChild(ReadObject(report, child));
				}
			}
			return obj;
		}

		private static object FromText(Type type, string text)
		{
			if (typeof(Image).IsAssignableFrom(type))
			{
				return ImageFromBytes(Convert.FromBase64String(text));
			}
			return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
		}

		/// <summary>Finds a type of the engine, of the referenced files or of the loaded assemblies.</summary>
		private static Type FindType(Report report, string name)
		{
			// Lookup order is the engine's assembly, then the referenced files in list order until
			// one has the type, then Type.GetType, which throws when the name is still unknown.
			Type type = typeof(Report).Assembly.GetType(name);
			foreach (string file in report.Configuration.ReferencedFiles)
			{
				if (type == null)
				{
					type = report.LoadReferencedFile(file).GetType(name);
				}
			}
			if (type == null)
			{
				type = Type.GetType(name, true);
			}
			return type;
		}

		/// <summary>Makes an image of the bytes of an image file.</summary>
		public static Image ImageFromBytes(byte[] bytes)
		{
			return Image.FromStream(new MemoryStream(bytes));
		}
	}
}
