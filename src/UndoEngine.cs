using System;
using System.Collections;
using System.Reflection;
using NeoDataType.MyNeoReport;

namespace MyNRDesigner
{
	/// <summary>
	/// The values of an object's properties before a change, restored by name.
	/// </summary>
	public class UndoAction
	{
		private ObjectBase _item;
		private ArrayList _properties = new ArrayList();
		private ArrayList _values = new ArrayList();

		/// <summary>Creates an action on an object.</summary>
		public UndoAction(ObjectBase item)
		{
			_item = item;
		}

		/// <summary>The object changed.</summary>
		public ObjectBase Item
		{
			get { return _item; }
		}

		/// <summary>Records the value of a property before the change.</summary>
		public void Add(string property, object oldValue)
		{
			_properties.Add(property);
			_values.Add(oldValue);
		}

		/// <summary>Puts the recorded values back and returns the action that restores the replaced ones.</summary>
		internal UndoAction Apply()
		{
			UndoAction reverse = new UndoAction(_item);
			for (int i = _properties.Count - 1; i >= 0; i--)
			{
				PropertyInfo property = _item.GetType().GetProperty((string)_properties[i]);
				reverse.Add(property.Name, property.GetValue(_item, null));
				property.SetValue(_item, _values[i], null);
			}
			return reverse;
		}
	}

	/// <summary>
	/// Undo and redo of the changes made in the designer.
	/// </summary>
	public class UndoEngine
	{
		private Stack _undo = new Stack();
		private Stack _redo = new Stack();
		private ObjectBase _currentItem;

		/// <summary>Creates an action on an object; fill it, then Add it.</summary>
		public UndoAction CreateAction(ObjectBase item)
		{
			return new UndoAction(item);
		}

		/// <summary>Records an action; the redo list is emptied.</summary>
		public void Add(UndoAction action)
		{
			_undo.Push(action);
			_redo.Clear();
		}

		/// <summary>Restores the values of the last action.</summary>
		public void Undo()
		{
			if (CanUndo())
			{
				UndoAction action = (UndoAction)_undo.Pop();
				_redo.Push(action.Apply());
				_currentItem = action.Item;
			}
		}

		/// <summary>Puts back the values of the last undone action.</summary>
		public void Redo()
		{
			if (CanRedo())
			{
				UndoAction action = (UndoAction)_redo.Pop();
				_undo.Push(action.Apply());
				_currentItem = action.Item;
			}
		}

		/// <summary>True when there is an action to undo.</summary>
		public bool CanUndo()
		{
			return _undo.Count > 0;
		}

		/// <summary>True when there is an action to redo.</summary>
		public bool CanRedo()
		{
			return _redo.Count > 0;
		}

		/// <summary>Gets the object of the last undone or redone action.</summary>
		public ObjectBase GetCurrentItem()
		{
			return _currentItem;
		}

		/// <summary>Forgets every action.</summary>
		public void Clear()
		{
			_undo.Clear();
			_redo.Clear();
			_currentItem = null;
		}
	}
}
