/*
 * Names a view and lets it announce activation and leaving through events. Activate sets a flag
 * that cell-enter handling can read before raising Activated.
 */
using System;

namespace Leap.Timesheet.ObjectModel
{
	public abstract class View: ItemBase
	{
		public event EventHandler Activated;

		public event EventHandler Leave;

		readonly string _viewName;
	    bool _isByPassCellEnter;

		public string Name
		{
			get
			{ 
			    return _viewName;
			}
		}

	    public bool ByPassCellEnter
	    {
	        get { return _isByPassCellEnter;  }
	        set { _isByPassCellEnter = value; }
	    }

	    public View()
		{
            _viewName = string.Empty;
		}

		public View(string sViewname)
		{
			_viewName = sViewname;
		}

	    public void Activate()
		{
            // Set before raising, so Activated handlers already see the bypass flag on.
            _isByPassCellEnter = true;
		    OnActivated();  
		}

		void OnActivated()
		{
			if (Activated != null)
			{
				Activated(this, new EventArgs());
			}
		}

		internal void OnLeave()
		{
			if (Leave != null)
			{
				Leave(this, new EventArgs());
			}
		}
	}
}
