/*
 * Event data holding an item's index and a property name; both are set at construction and are
 * read-only afterwards.
 */
using System;

namespace Leap.Timesheet.ObjectModel {
	public class ItemChangedArgs : EventArgs {
		private readonly Int32 _index;
		private readonly String _propertyName;

		public ItemChangedArgs(Int32 index, String propName) {
			_index			= index;
			_propertyName	= propName;
		}

		public int Index { get { return _index;} }
		public String PropertyName { get { return _propertyName; } }
	}
}
