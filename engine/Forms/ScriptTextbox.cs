using System;
using System.Collections;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace NeoDataType.MyNeoReport.Forms
{
	/// <summary>
	/// A text box that shows code coloured by its Hilighter, tabs shown as TabSpaces spaces.
	/// </summary>
	public class ScriptTextbox : RichTextBox
	{
		private Hilighter _hilighter;
		private int _tabSpaces = 4;

		/// <summary>Colours the text.</summary>
		public Hilighter Hilighter
		{
			get { return _hilighter; }
			set { _hilighter = value; }
		}

		/// <summary>Number of spaces a tab is shown as.</summary>
		public int TabSpaces
		{
			get { return _tabSpaces; }
			set { _tabSpaces = value; }
		}

		/// <summary>Sets the text, its tabs expanded, and colours it.</summary>
		public override string Text
		{
			get { return base.Text; }
			set
			{
				base.Text = value == null ? "" : value.Replace("\t", new string(' ', _tabSpaces));
				if (_hilighter != null)
				{
					_hilighter.Hilight(this);
				}
			}
		}
	}

	/// <summary>
	/// Colours the parts of a text that match its rules; a later rule colours over an earlier one.
	/// </summary>
	public abstract class Hilighter
	{
		private ArrayList _patterns = new ArrayList();
		private ArrayList _colors = new ArrayList();

		/// <summary>Adds a rule: the text that the pattern matches takes the colour.</summary>
		protected void AddRule(string pattern, Color color)
		{
			_patterns.Add(new Regex(pattern, RegexOptions.Multiline));
			_colors.Add(color);
		}

		/// <summary>Colours the text of the box.</summary>
		public void Hilight(RichTextBox box)
		{
			string text = box.Text;
			box.SelectAll();
			box.SelectionColor = box.ForeColor;
			for (int i = 0; i < _patterns.Count; i++)
			{
				foreach (Match m in ((Regex)_patterns[i]).Matches(text))
				{
					box.Select(m.Index, m.Length);
					box.SelectionColor = (Color)_colors[i];
				}
			}
			box.Select(0, 0);
		}
	}

	/// <summary>
	/// Colours C#: keywords, strings and comments.
	/// </summary>
	public class CSharpHilighter : Hilighter
	{
		/// <summary>Creates the C# rules.</summary>
		public CSharpHilighter()
		{
			AddRule(@"\b(abstract|as|base|bool|break|byte|case|catch|char|class|const|continue|decimal|default|delegate|do|double|else|enum|event|false|finally|float|for|foreach|if|in|int|interface|internal|is|long|namespace|new|null|object|out|override|private|protected|public|readonly|ref|return|static|string|struct|switch|this|throw|true|try|typeof|using|virtual|void|while)\b", Color.Blue);
			AddRule("\"([^\"\\\\\\n]|\\\\.)*\"", Color.Brown);
			AddRule(@"//.*$|/\*[\s\S]*?\*/", Color.Green);
		}
	}

	/// <summary>
	/// Colours the report source (.mr6 XML): tags, attribute names and values.
	/// </summary>
	public class MnrHilighter : Hilighter
	{
		/// <summary>Creates the report source rules.</summary>
		public MnrHilighter()
		{
			AddRule(@"</?[\w:]+|/?>", Color.Blue);
			AddRule(@"\b[\w:]+(?==)", Color.Red);
			AddRule("\"[^\"]*\"", Color.Brown);
		}
	}
}
