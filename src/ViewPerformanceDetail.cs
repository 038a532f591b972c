/*
 * Totals a staff member's time entries over the application's selected date range into billable
 * hours, billable value, non-billable hours and firm hours, and derives budget figures from the
 * number of working days in that range. Construction, worksheet activation, active-row changes and
 * date-range changes each call UpdateDetails, which starts a worker thread running
 * CalculateChartDetailValues. That thread stores the four totals, then OnRefreshed raises
 * Refreshed, which is wired to the application's details handler, but only while the owning
 * worksheet is active.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
  public class ViewPerformanceDetail : View
  {
    #region Private variables
    private readonly Application _application;
    private readonly Worksheet _owner;
    private readonly Staff _staff;

    /// <summary>
    /// Results of the most recent calculation that reached its end; they stay zero until the first
    /// one finishes.
    /// </summary>
    private double _billableTime;
    private decimal _billableValue;
    private double _nonBillableTime;
    private double _firmTime;

    private Thread _updateThread;
    #endregion Private variables


    #region Public properties
    public Staff Staff
    {
      get { return _staff; }
    }

    private DateFilter DateFilter
    {
      get { return _application.DateFilter; }
    }

    /// <summary>
    /// Returns DateTime.MinValue on failure; because the entry filter keeps only entries dated at
    /// or before Upper, a failed lookup drops every entry dated after MinValue.
    /// </summary>
    private DateTime Upper
    {
      get
      {
        try
        {
          return DateFilter.Upper;
        }
        catch (Exception ex)
        {
          LogHelper.LogError("Unable to get the upper bound of the selected date range", ex);
          return DateTime.MinValue;
        }
      }
    }

    private DateTime Lower
    {
      get
      {
        try
        {
          return DateFilter.Lower;
        }
        catch (Exception ex)
        {
          LogHelper.LogError("Unable to get the lower bound of the selected date range", ex);
          return DateTime.MinValue;
        }
      }
    }
            
    /// <summary>
    /// Each budget is the working days in the range times a per-day figure, e.g. 5 working days at
    /// 1.5 non-billable hours a day gives 7.5; any exception is logged and yields 0, and the two
    /// budgets below work the same way.
    /// </summary>
    public double BudgetNonBillableTime
    {
      get
      {
        try
        {
          return DateFilter.NumberOfWorkingDays * Staff.BudgetNonBillableDayHours;
        }
        catch (Exception ex)
        {
          LogHelper.LogError("Unable to get the budget non-billable time", ex);
          return 0;
        }
      }
    }

    public double BudgetBillableTime
    {
      get
      {
        try
        {
          return DateFilter.NumberOfWorkingDays * Staff.BudgetDayHours;
        }
        catch (Exception ex)
        {
          LogHelper.LogError("Unable to get the budget billable time", ex);
          return 0;
        }
      }
    }

    public decimal BudgetBillableValue
    {
      get
      {
        try
        {
          return (decimal) DateFilter.NumberOfWorkingDays * Staff.BudgetDayValue;
        }
        catch (Exception ex)
        {
          LogHelper.LogError("Unable to get the budget billable value", ex);
          return 0;
        }
      }
    }

    public double BillableTime
    {
      get { return _billableTime; }
      set { _billableTime = value; }
    }

    public decimal BillableValue
    {
      get { return _billableValue; }
      set { _billableValue = value; }
    }

    public double NonBillableTime
    {
      get { return _nonBillableTime; }
      set { _nonBillableTime = value; }
    }    

    public double FirmTime
    {
      get { return _firmTime; }
      set { _firmTime = value; }
    }

    public string Description
    {
      get
      {
        try
        {
          return DateFilter.Description;
        }
        catch (Exception ex)
        {
          LogHelper.LogError("Unable to get the description", ex);
          return String.Empty;
        }
      }
    }
    #endregion Public properties


    #region Events
    public event EventHandler Refreshed;
    #endregion Events


    #region Constructor
    /// <summary>
    /// The owner must be non-null; staff comes from the worksheet for a WorksheetStaff owner and
    /// from the active user for a WorksheetIncomplete owner, and stays null for any other owner.
    /// </summary>
    public ViewPerformanceDetail(Application application, Worksheet owner)
    {
      if (owner == null)
      {
        throw new ArgumentNullException("owner");
      }
      
      // store properties
      _owner = owner;
      _application = application;

      // wire up event handler(s)
      _owner.Activated += Instance_WorksheetActivated;
      _owner.ActiveRowChanged += Instance_ActiveRowChanged;
      // Subscribed before UpdateDetails runs, so the first calculation's result also reaches the
      // application.
      Refreshed += application.OnRefreshDetails;
      // Each instance subscribes to the application's date filter, so changing the range
      // recalculates every instance built so far.
      application.DateFilter.DateRangeChanged += ViewPerformanceDetail_DateRangeChanged;

      // store the staff
      if (_owner is WorksheetStaff)
      {
        _staff = _owner.Staff;
      }
      else if (_owner is WorksheetIncomplete)
      {
        _staff = application.ActiveUser;
      }

      // build default data
      UpdateDetails();
    }
    #endregion Constructor    


    #region Event Handlers
    private void Instance_SynchronisedCompleted(object sender, EventArgs e)
    {
      UpdateDetails();
    }

    private void ViewPerformanceDetail_DateRangeChanged(object sender, EventArgs e)
    {
      UpdateDetails();
    }

    private void Instance_ActiveRowChanged(object sender, DataEventArgs<IRow> e)
    {
      UpdateDetails();
    }

    private void Instance_WorksheetActivated(object sender, EventArgs e)
    {
      try
      {
        // Skips recalculation when the constructor resolved no staff, such as for owners that are
        // neither WorksheetStaff nor WorksheetIncomplete.
        if (_staff == null) return;
        UpdateDetails();
      }
      catch (Exception ex)
      {
        LogHelper.LogError("Instance_WorksheetActivated - Unable to calculate the performance chart display", ex);
      }
    }

    #endregion Event Handlers


    #region Private methods
    private void UpdateDetails()
    {
      try
      {
        // stop any update thread if it is running.
        if (_updateThread != null && _updateThread.ThreadState == ThreadState.Running)
        {
          try
          {
            // As in the chart view, only a Running thread is aborted, so two calculations can
            // overlap; each adds into its own locals and stores its totals when it finishes.
            _updateThread.Abort();
          }
          catch (ThreadAbortException) { }
          catch (Exception ex)
          {
            LogHelper.LogError(ex);
          }
        }

        // run the creation of our new grid object on a different thread
        _updateThread = new Thread(CalculateChartDetailValues) { CurrentCulture = new CultureInfo("en-AU") };
        // The worker runs with the en-AU culture set just above, so any culture-dependent
        // formatting or parsing inside the calculation does not follow the calling thread's
        // culture.
        _updateThread.Start();
      }
      catch (Exception ex)
      {
        LogHelper.LogError(ex);
      }
    }

    private void CalculateChartDetailValues()
    {
      try
      {
        // initialise
        double billableTime = 0;
        decimal billableValue = 0;
        double nonBillableTime = 0;
        double firmTime = 0;

        // get our list of entries
        List<TimeEntry> employeeTimesheets;
        // For a WorksheetIncomplete owner the entries come from the active user's own worksheet;
        // if FindWorksheetByStaff returns null, the resulting exception is logged below and the
        // stored totals do not change.
        if (_owner is WorksheetStaff)
        {
          employeeTimesheets = _owner.WorkSheetData.TimeEntries.GetList();
        }
        else if (_owner is WorksheetIncomplete)
        {
          // get the active users worksheet
          Worksheet worksheet = _application.Worksheets.FindWorksheetByStaff(_application.ActiveUser);

          // set out time entries from the users worksheet
          employeeTimesheets = worksheet.WorkSheetData.TimeEntries.GetList();
        }
        else
        {
          // Other owner types have no staff and so produce no totals.
          return;
        }

        // get out of here if we have no data
        if (employeeTimesheets == null) return;

        // filter the entries
        employeeTimesheets = employeeTimesheets.FindAll(delegate(TimeEntry t) { return (t.StaffId == _staff.Id && !t.IsDeleted && (Lower <= t.DateStartDateTime) && (t.DateStartDateTime <= Upper)); });

        // cache our tax divisor
        const decimal taxDivisor = 1.1m;

        // calculate values
        foreach (TimeEntry te in employeeTimesheets)
        {
          // Every entry that passed the filter counts as either billable or non-billable; a
          // billable entry whose total includes tax is divided by 1.1, e.g. a total of 110.00 adds
          // 100.00 to the billable value.
          if (te.IsBillable)
          {
            billableTime += te.Hours;
            billableValue += te.IncludesTax ? te.Total / taxDivisor : te.Total;
          }
          else
          {
            nonBillableTime += te.Hours;
          }
          // Firm time is counted independently, so a firm entry also adds to billable or
          // non-billable hours.
          if (te.IsFirmTime) firmTime += te.Hours;
        }
        // Totals are stored only after the loop, so a run that fails or is aborted inside the loop
        // leaves the previous values in place.
        BillableTime = billableTime;
        BillableValue = billableValue;
        NonBillableTime = nonBillableTime;
        FirmTime = firmTime;

        // fire the event
        OnRefreshed();
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        LogHelper.LogError("Unable to update the performance details view", ex);
      }
    }

    /// <summary>
    /// Runs on the worker thread, so Refreshed handlers are invoked on that thread; while the
    /// owning worksheet is inactive nothing is raised, and the new totals are stored but not
    /// announced.
    /// </summary>
    private void OnRefreshed()
    {
      if (_owner is WorksheetStaff || _owner is WorksheetIncomplete)
      {
        // if this worksheet isn't active, don't update the details
        if (!_owner.IsActive)
        {
          return;
        }

        // fire the event
        if (Refreshed != null)
        {
          Refreshed(this, new EventArgs());
        }
      }
    }
    #endregion Private methods
  }
}
