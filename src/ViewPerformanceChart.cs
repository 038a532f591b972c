using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
  public class ViewPerformanceChart : View
  {
    # region Private variables
    private readonly Application _application;
    private readonly Worksheet _owner;
    private readonly Staff _staff;

    private double _dayHours;
    private double _weekHours;
    private double _monthHours;

    private Thread _updateThread;
    # endregion Private variables


    #region Public properties
    public Staff Staff
    {
      get { return _staff; }
    }

    public string Title
    {
      get
      {
        // Staff is null for worksheets that are neither WorksheetStaff nor WorksheetIncomplete, so
        // this throws there.
        return  "Billable Time - " + Staff.Initials;
      }
    }

    private double BudgetDayHours
    {
      get
      {
        try
        {
          return Staff.BudgetDailyBillHours;
        }
        catch (Exception ex)
        {
          LogHelper.LogError("Unable to determine budget day hours", ex);
          return 0;
        }
      }
    }

    private double BudgetWeekHours
    {
      get
      {
        try
        {
          return Staff.BudgetWeekHours;
        }
        catch (Exception ex)
        {
          LogHelper.LogError("Unable to determine budget week hours", ex);
          return 0;
        }
      }
    }

    private double BudgetMonthHours
    {
      get
      {
        try
        {
          return Staff.BudgetMonthHours;
        }
        catch (Exception ex)
        {
          LogHelper.LogError("Unable to determine budget month hours", ex);
          return 0;
        }
      }
    }

    public double DayPercent
    {
      get
      {
        try
        {
          // A zero budget yields 0% instead of dividing by zero; e.g. 6 billable hours against a
          // 7.5 hour budget gives 80.
          if ((BudgetDayHours) == 0) return 0;
          return ((DayHours) / (BudgetDayHours) * 100);
        }
        catch (Exception ex)
        {
          LogHelper.LogError("Unable to determine day percentage", ex);
          return 0;
        }
      }
    }

    public double WeekPercent
    {
      get
      {
        try
        {
          if ((BudgetWeekHours) == 0) return 0;
          return ((WeekHours) / (BudgetWeekHours) * 100);
        }
        catch (Exception ex)
        {
          LogHelper.LogError("Unable to determine week percentage", ex);
          return 0;
        }
      }
    }

    public double MonthPercent
    {
      get
      {
        try
        {
          if ((BudgetMonthHours) == 0) return 0;
          return ((MonthHours) / (BudgetMonthHours) * 100);
        }
        catch (Exception ex)
        {
          LogHelper.LogError("Unable to determine month percentage", ex);
          return 0;
        }
      }
    }

    private double MaxPercent
    {
      get
      {
        try
        {
          // The largest of the three figures sets the chart scale; each is 0 when its budget is 0
          // or fails.
          return Math.Max(Math.Max((DayPercent), (WeekPercent)), (MonthPercent));
        }
        catch (Exception ex)
        {
          LogHelper.LogError("Unable to determine max percentage", ex);
          return 0;
        }
      }
    }

    public double AxisYMax
    {
      get
      {
        try
        {
          // Leaves 60 points of headroom above the tallest bar, and never less than 100; e.g. a
          // highest figure of 130% gives 190, and 80% gives 160.
          return 60 + Math.Max(100, MaxPercent);
        }
        catch (Exception ex)
        {
          LogHelper.LogError("Unable to determine y-axis maximum", ex);
          return 60;
        }        
      }
    }

    private double DayHours
    {
      get { return _dayHours; }
    }

    private double WeekHours
    {
      get { return _weekHours; }
    }

    private double MonthHours
    {
      get { return _monthHours; }
    }
    #endregion Public properties


    #region Events
    public event EventHandler Refreshed;
    #endregion Events


    #region Constructor
    public ViewPerformanceChart(Application application, Worksheet owner)
    {
      if (owner == null)
      {
        throw new ArgumentNullException("owner");
      }

      // store properties
      _owner = owner;
      _application = application;

      // wire up event handler(s)
      _owner.ActiveRowChanged += Instance_ActiveRowChanged;
      _owner.Activated += Instance_WorksheetActivated;
      Refreshed += _application.OnRefreshChart;

      // store the staff
      if (_owner is WorksheetStaff)
      {
        // Staff stays null for any other worksheet type; the calculations only run for these two
        // types.
        _staff = _owner.Staff;
      }
      else if (_owner is WorksheetIncomplete)
      {
        // The incomplete view reports on the signed-in user, not on a staff member owned by the
        // worksheet.
        _staff = _application.ActiveUser;
      }
      
      // build default data
      UpdateChart();
    }
    #endregion Constructor


    #region Private methods

    private void UpdateChart()
    {
      try
      {
        // if we're looking at a view owned by the active staff member
        if (_owner is WorksheetStaff || _owner is WorksheetIncomplete)
        {
          // if this worksheet isn't active, don't update the chart data
          if (!_owner.IsActive) return;

          // stop any update thread if it is running.
          if (_updateThread != null && _updateThread.ThreadState == ThreadState.Running)
          {
            try 
            {
              // Abort is requested only while the thread is Running; a thread that is waiting or
              // sleeping keeps going and stores its own totals when it finishes.
              _updateThread.Abort();
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
              LogHelper.LogError(ex);
            }
          }

          // run the creation of our new chart object on a different thread
          _updateThread = new Thread(CalculateChartDisplayValues);
          // The calculation thread gets a fixed culture so date handling on it does not follow the
          // user's machine settings.
          _updateThread.CurrentCulture = new CultureInfo("en-AU");
          _updateThread.Start();
        }
      }
      catch (Exception ex)
      {
        LogHelper.LogError(ex);
      }
    }

    #endregion Private methods


    #region Event Handlers
    private void Instance_SynchronisedCompleted(object sender, EventArgs e)
    {
      try
      {
        UpdateChart();
      }
      catch (Exception ex)
      {
        LogHelper.LogError("Instance_SynchronisedCompleted - Unable to calculate the performance chart display", ex);
      }
    }

    private void Instance_WorksheetActivated(object sender, EventArgs e)
    {
      try
      {
        if (_owner is WorksheetStaff || _owner is WorksheetIncomplete)
        {
          UpdateChart();
        }
      }
      catch (Exception ex)
      {
        LogHelper.LogError("Instance_WorksheetActivated - Unable to calculate the performance chart display", ex);
      }
    }

    private void Instance_ActiveRowChanged(object sender, DataEventArgs<IRow> e)
    {
      try
      {
        UpdateChart();
      }
      catch (Exception ex)
      {
        LogHelper.LogError("Instance_ActiveRowChanged - Unable to calculate the performance chart display", ex);
      }
    }

    private void CalculateChartDisplayValues()
    {
      try
      {
        // Calculate various dates we will use later
        DateTime endOfToday = DateUtilities.GetDayEnd(DateTime.Now);
        // Each bound calls DateTime.Now separately, so a run crossing midnight can mix two days.
        DateTime start = DateUtilities.GetDayStart(DateTime.Now);
        DateTime endWeek = DateUtilities.GetWeekEnd(DateTime.Now);
        DateTime startWeek = DateUtilities.GetWeekStart(DateTime.Now);
        DateTime endCurrentMonth = DateUtilities.GetMonthEnd(DateTime.Now);
        DateTime startCurrentMonth = DateUtilities.GetMonthStart(DateTime.Now);

        // initialise the data
        double dayHours = 0;
        // Totals are built up in locals and stored together before Refreshed fires, so two
        // overlapping calculations do not add into the same fields.
        double weekHours = 0;
        double monthHours = 0;

        // build the chart based on the selected date filter      
        List<TimeEntry> employeeTimesheets;

        // if we're looking at the workingsheet/user incomplete view
        if (_owner is WorksheetStaff)
        {
          // set out time entries from the active staff members worksheet
          employeeTimesheets = _owner.WorkSheetData.TimeEntries.GetList();
        }

          // if we're looking at the users worksheet's incomplete view
        else if (_owner is WorksheetIncomplete)
        {
          // get the active users worksheet
          Worksheet worksheet = _application.Worksheets.FindWorksheetByStaff(_application.ActiveUser);

          // set out time entries from the users worksheet
          employeeTimesheets = worksheet.WorkSheetData.TimeEntries.GetList();
        }
        else
        {
          // Other worksheet types have no staff to report on, so nothing is calculated.
          return;
        }

        // get out of here if we have no data
        if (employeeTimesheets == null) return;
        
        // cache the staff id
        int staffid = _staff.Id;

        // filter staff timesheets 
        employeeTimesheets = employeeTimesheets.FindAll(delegate(TimeEntry t) { return (t.StaffId == staffid && t.IsBillable && !t.IsDeleted && t.DateStartDateTime != DateTime.MinValue); });

        // calculate billable times
        foreach (TimeEntry te in employeeTimesheets)
        {
          // is is for today
          if ((te.DateStartDateTime >= start && te.DateStartDateTime <= endOfToday)) dayHours += te.Hours;

          // is is for this week
          if ((te.DateStartDateTime >= startWeek && te.DateStartDateTime <= endWeek)) weekHours += te.Hours;

          // is is for this month
          if ((te.DateStartDateTime >= startCurrentMonth && te.DateStartDateTime <= endCurrentMonth)) monthHours += te.Hours;
        }
        _dayHours = dayHours;
        _weekHours = weekHours;
        _monthHours = monthHours;

        // Refreshed is raised on the worker thread; handlers that touch controls must marshal to
        // the UI thread themselves.
        OnRefreshed();
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        LogHelper.LogError("Unable to update performance chart.", ex);
      }
    }

    private void OnRefreshed()
    {
      if (_owner is WorksheetStaff || _owner is WorksheetIncomplete)
      {
        // if this worksheet isn't active, don't update the details
        if (!_owner.IsActive)
        {
          // An inactive worksheet keeps its totals but does not raise Refreshed, so only the
          // active worksheet drives the shared display.
          return;
        }

        // fire the event
        if (Refreshed != null)
        {
          Refreshed(this, new EventArgs());
        }
      }
    }
    #endregion Event Handlers
  }
}
