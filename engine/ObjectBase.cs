using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;

namespace NeoDataType.MyNeoReport
{
	/// <summary>
	/// Base of every object of a report: page, sections, items and data sources.
	/// </summary>
	public abstract class ObjectBase
	{
		private ActionManager _actionManager;

		/// <summary>Raised when a property that the design surface shows changes, on this object or on one it holds.</summary>
		public event EventHandler Changed;

		/// <summary>Creates the object and its action manager.</summary>
		protected ObjectBase()
		{
			_actionManager = new ActionManager(this);
		}

		/// <summary>Gets the actions that the object offers.</summary>
		[Browsable(false)]
		public ActionManager ActionManager
		{
			get { return _actionManager; }
		}

		/// <summary>Raises Changed.</summary>
		protected internal virtual void OnChanged()
		{
			if (Changed != null)
			{
				Changed(this, EventArgs.Empty);
			}
		}

		/// <summary>Runs the action with the given key; unknown keys do nothing.</summary>
		protected internal virtual void DoAction(string key)
		{
		}

		/// <summary>Gets the objects held by this one, in the order they are saved.</summary>
		protected internal virtual ObjectBase[] GetChildren()
		{
			return new ObjectBase[0];
		}

		/// <summary>Adds an object read from a report file.</summary>
		protected internal virtual void AddChild(ObjectBase child)
		{
		}
	}

	/// <summary>
	/// Keeps the actions of an object and runs them.
	/// </summary>
	public class ActionManager
	{
		private ObjectBase _owner;
		private ArrayList _actions = new ArrayList();

		internal ActionManager(ObjectBase owner)
		{
			_owner = owner;
		}

		/// <summary>Gets the list of ObjectAction.</summary>
		public IEnumerable ActionList
		{
			get { return _actions; }
		}

		/// <summary>Adds an action to the list.</summary>
		internal void AddAction(string text, string key)
		{
			_actions.Add(new ObjectAction(text, key, null));
		}

		/// <summary>Runs the owner's action with the given key.</summary>
		public void ManageAction(string key)
		{
			_owner.DoAction(key);
		}
	}

	/// <summary>
	/// An action that an object offers to the designer.
	/// </summary>
	public class ObjectAction
	{
		private string _text;
		private string _key;
		private Image _image;

		/// <summary>Creates a new action.</summary>
		public ObjectAction(string text, string key, Image image)
		{
			_text = text;
			_key = key;
			_image = image;
		}

		/// <summary>Text shown for the action.</summary>
		public string Text
		{
			get { return _text; }
		}

		/// <summary>Key of the action.</summary>
		public string Key
		{
			get { return _key; }
		}

		/// <summary>Image of the action.</summary>
		public Image Image
		{
			get { return _image; }
		}
	}
}
