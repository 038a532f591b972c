/*
 * Presents the details and money totals of whichever matter is active as read-only properties,
 * plus a list of recent activities for that matter. Each matter property reads ActiveMatter and
 * turns any exception, including the one from a null matter, into a logged error and an empty
 * string, zero or false. When the application reports a matter change, OnMatterChanged clears the
 * recent list, raises MatterChanged and queues RefreshMostRecent on the thread pool, which fetches
 * entries through a synchroniser and raises RecentActivitiesChanged. The cost recovery subclass
 * swaps in the cost recovery active matter and fetches cost recoveries instead of time entries.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Leap.Timesheet.ObjectModel;
using Leap.Timesheet.Client.Data;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
   /// <summary>
   /// Both constructors forward the grid's Activated event to this view's Activate and hook the
   /// view's own two events to the application's handlers; they differ only in which matter-change
   /// event of application.Matters they listen to.
   /// </summary>
   public class ViewMatterInfo : View
   {
      public event EventHandler MatterChanged;
      public event EventHandler RecentActivitiesChanged;

      /// <summary>
      /// _owner decides whether change handling runs at all: only a WorksheetStaff or
      /// WorksheetIncomplete owner that is currently active gets its list cleared or refreshed and
      /// its events raised.
      /// </summary>
      private readonly Application _application;
      protected readonly Worksheet _owner;
      private readonly View _viewOfRelatedGrid;

      /// <summary>
      /// Starts empty rather than null so OnMatterChanged can Clear it before any fetch has run;
      /// RefreshMostRecent replaces the whole list rather than filling this one.
      /// </summary>
      private List<RecentActivity> _recentActivities = new List<RecentActivity>();

      public ViewMatterInfo( Application application, Worksheet owner, ViewGrid grid )
      {
         // Only a null owner throws; a missing application or grid surfaces inside the try below
         // and is only logged.
         if (owner == null)
         {
            LogHelper.LogError( "ViewMatterInfo (Time entry): Null worksheet reference" );
            throw new ArgumentNullException( "owner" );
         }

         _owner = owner;
         _application = application;

         // Subscriptions run in order and a failure stops the rest, so an exception after the grid
         // hook leaves a view that activates with its grid but never sees matter changes, while
         // the constructor still returns normally.
         try
         {
            _viewOfRelatedGrid = grid;
            _viewOfRelatedGrid.Activated += ( sender, e ) => Activate();
            // The event arguments are ignored; the handler rereads the current matter through
            // ActiveMatter.
            application.Matters.ActiveMatterChanged += ( sender, args ) => OnMatterChanged();
            MatterChanged += application.OnMatterChanged;
            RecentActivitiesChanged += application.OnRecentActivitiesChanged;
         }
         catch (Exception error)
         {
            LogHelper.LogError( "ViewMatterInfo (Time entry): Instantiation error", error );
         }
      }
      
      public ViewMatterInfo( Application application, Worksheet owner, CostRecoveryGridView grid )
      {
         if (owner == null)
         {
            LogHelper.LogError( "ViewMatterInfo (Cost Recovery): Null worksheet reference" );
            throw new ArgumentNullException( "owner" );
         }

         _owner = owner;
         _application = application;

         try
         {
            _viewOfRelatedGrid = grid;
            _viewOfRelatedGrid.Activated += ( sender, e ) => Activate();
            // Pairs with CostRecoveryViewMatterInfo, whose ActiveMatter reads the same cost
            // recovery selection this event reports on.
            _application.Matters.CostRecoveryActiveMatterChanged += ( sender, args ) => OnMatterChanged();
            MatterChanged += _application.OnMatterChanged;
            RecentActivitiesChanged += _application.OnRecentActivitiesChanged;
         }
         catch (Exception error)
         {
            LogHelper.LogError( "ViewMatterInfo (Cost Recovery): Instantiation error", error );
         }
      }

      protected Application Application
      {
         get
         {
            return _application;
         }
      }

      public bool IsApproachingCompletion
      {
         get
         {
            try
            {
               // If ActiveMatter is null, the member access throws and the catch logs it and
               // reports false. The getters below follow the same pattern, giving string.Empty for
               // text and 0 for amounts.
               return ActiveMatter.IsApproachingCompletion;
            }
            catch (Exception error)
            {
               LogHelper.LogError( "Failed to determine the approaching completion flag.", error );
               return false;
            }
         }
      }

      public string Title
      {
         get
         {
            try
            {
               return ActiveMatter.ShortDescription;
            }
            catch (Exception error)
            {
               LogHelper.LogError( "Failed to determine the active matter title.", error );
               return string.Empty;
            }
         }
      }

      #region Matter

      /// <summary>
      /// Virtual so every getter here reads the matter through one point; the cost recovery
      /// override redirects all the display properties and RefreshMostRecent at once. A failure
      /// reading the collection gives null, which the callers' own catches absorb.
      /// </summary>
      protected virtual Matter ActiveMatter
      {
         get
         {
            try
            {
               return _application.Matters.ActiveMatter;
            }
            catch (Exception error)
            {
               LogHelper.LogError( "Failed to determine the active matter", error );
               return null;
            }
         }
      }

      public string FileNumber
      {
         get
         {
            try
            {
               return ActiveMatter.FileNumber;
            }
            catch (Exception error)
            {
               LogHelper.LogError( "Failed to determine the active matter file number", error );
               return string.Empty;
            }
         }
      }

      public string Client
      {
         get
         {
            try
            {
               return ActiveMatter.ClientLongName;
            }
            catch (Exception error)
            {
               LogHelper.LogError( "Failed to determine the active matter - client long name", error );
               return string.Empty;
            }
         }
      }

      public string Phone
      {
         get
         {
            try
            {
               return ActiveMatter.Phone1;
            }
            catch (Exception error)
            {
               LogHelper.LogError( "Failed to determine the active matter - phone", error );
               return string.Empty;
            }
         }
      }

      public string Responsible
      {
         get
         {
            try
            {
               return ActiveMatter.StaffResponsibleName;
            }
            catch (Exception error)
            {
               LogHelper.LogError( "Failed to determine the active matter - Responsible", error );
               return string.Empty;
            }
         }
      }

      public decimal UnbilledFees
      {
         get
         {
            try
            {
               // Names differ from their sources here and below: UnbilledFees reads UnbilledTime,
               // ClearedTrust reads TrustAvailable and DebtorBalance reads DebtorsBalance.
               return ActiveMatter.UnbilledTime;
            }
            catch (Exception error)
            {
               LogHelper.LogError( "Failed to determine the active matter - UnbilledFees", error );
               return 0;
            }
         }
      }

      public decimal UnbilledDisbursements
      {
         get
         {
            try
            {
               return ActiveMatter.UnbilledDisb;
            }
            catch (Exception error)
            {
               LogHelper.LogError( "Failed to determine the active matter - UnbilledDisbursements", error );
               return 0;
            }
         }
      }

      public decimal BilledFees
      {
         get
         {
            try
            {
               return ActiveMatter.BilledFees;
            }
            catch (Exception error)
            {
               LogHelper.LogError( "Failed to determine the active matter - BilledFees", error );
               return 0;
            }
         }
      }

      public decimal ClearedTrust
      {
         get
         {
            try
            {
               return ActiveMatter.TrustAvailable;
            }
            catch (Exception error)
            {
               LogHelper.LogError( "Failed to determine the active matter - ClearedTrust", error );
               return 0;
            }
         }
      }

      public decimal EstimatedFees
      {
         get
         {
            try
            {
               return ActiveMatter.EstimatedFees;
            }
            catch (Exception error)
            {
               LogHelper.LogError( "Failed to determine the active matter - EstimatedFees", error );
               return 0;
            }
         }
      }

      public decimal EstimatedBalance
      {
         get
         {
            try
            {
               return ActiveMatter.EstimatedBalance;
            }
            catch (Exception error)
            {
               LogHelper.LogError( "Failed to determine the active matter - EstimatedBalance", error );
               return 0;
            }
         }
      }

      public decimal EstimatedDisbursements
      {
         get
         {
            try
            {
               return ActiveMatter.EstimatedDisb;
            }
            catch (Exception error)
            {
               LogHelper.LogError( "Failed to determine the active matter - EstimatedDisbursements", error );
               return 0;
            }
         }
      }

      public decimal DebtorBalance
      {
         get
         {
            try
            {
               return ActiveMatter.DebtorsBalance;
            }
            catch (Exception error)
            {
               LogHelper.LogError( "Failed to determine the active matter - DebtorBalance", error );
               return 0;
            }
         }
      }

      #endregion

      #region Recent Time Entries

      public List<RecentActivity> RecentActivities
      {
         get
         {
            return _recentActivities;
         }
         set
         {
            // Stores the list as given and raises nothing; code that replaces it raises
            // RecentActivitiesChanged itself, as RefreshMostRecent does.
            _recentActivities = value;
         }
      }

      protected void OnMatterChanged()
      {
         // Owners of any other worksheet type are ignored entirely: no clearing, no event and no
         // refresh.
         if (( _owner is WorksheetStaff ) || ( _owner is WorksheetIncomplete )) {
            // The information is only relevant to the owner worksheet.
            if (!_owner.IsActive) {
               return;
            }

            // Cleared before MatterChanged is raised so handlers see no entries left from the
            // previous matter; the fetch is then queued, so this method returns before new entries
            // arrive.
            RecentActivities.Clear();

            if (MatterChanged != null) {
               MatterChanged( this, new EventArgs() );
            }

            // Now, resfresh the matter sheet all over..
            System.Threading.ThreadPool.QueueUserWorkItem( state =>
                                                           RefreshMostRecent() );
         }
      }

      protected void OnRecentActivitiesChanged()
      {
         // Checked again because RefreshMostRecent calls this after a fetch: if the worksheet was
         // deactivated meanwhile, the new list is kept but no event is raised.
         if (( _owner is WorksheetStaff ) || ( _owner is WorksheetIncomplete )) {
            // The recent activities are only relevant to the owner worksheet.
            if (!_owner.IsActive) {
               return;
            }

            if (RecentActivitiesChanged != null) {
               // When reached from RefreshMostRecent this runs on the thread-pool thread, not on
               // the thread that raised MatterChanged.
               RecentActivitiesChanged( this, new EventArgs() );
            }
         }
      }

      protected virtual void RefreshMostRecent()
      {
         try
         {
            if (Matter.IsNullOrEmpty( ActiveMatter ))
               return;
            // The synchroniser is chosen from the owner worksheet; with none, the refresh ends
            // quietly and the list stays as OnMatterChanged cleared it.
            var synchroniser = SynchroniserFactory.GetSynchroniser( _owner );
            if (synchroniser == null) {
               return;
            }

            // Keyed by the matter's ExternalId, not its Id; the fetched list replaces the current
            // one wholesale.
            RecentActivities = synchroniser.FetchRecentTimeEntries( ActiveMatter.ExternalId );
            OnRecentActivitiesChanged();
         }
         catch (Exception ex)
         {
            // This runs on a thread-pool thread, where an unhandled exception would end the
            // process, so every failure is logged here instead.
            LogHelper.LogError( "ViewMatterInfo:RefreshMostRecent() - Unable to refresh most recent activities.", ex );
         }
      }

      #endregion


   }

   /// <summary>
   /// Must be built with a CostRecoveryGridView, which selects the base constructor that listens to
   /// CostRecoveryActiveMatterChanged.
   /// </summary>
   public class CostRecoveryViewMatterInfo : ViewMatterInfo
   {
      public CostRecoveryViewMatterInfo( Application application, Worksheet owner, CostRecoveryGridView gridView )
         : base( application, owner, gridView )
      { }

      protected override Matter ActiveMatter
      {
         get
         {
            try
            {
               return Application.Matters.CostRecoveryActiveMatter;
            }
            catch (Exception error)
            {
               LogHelper.LogError( "Failed to determine the active matter - Cost recovery active matter", error );
               return null;
            }
         }
      }

      /// <summary>
      /// Same steps as the base refresh, and like it, exceptions from the synchroniser are logged
      /// rather than propagated.
      /// </summary>
      protected override void RefreshMostRecent()
      {
         try
         {
         if (Matter.IsNullOrEmpty( ActiveMatter ))
            return;

         var synchroniser = SynchroniserFactory.GetSynchroniser( _owner );
         if (synchroniser == null) {
            return;
         }

         // Stores cost recoveries in the same RecentActivities list the time-entry view uses for
         // time entries.
         RecentActivities = synchroniser.FetchRecentCostRecoveries( ActiveMatter.ExternalId );
         OnRecentActivitiesChanged();
         }
         catch (Exception ex)
         {
            LogHelper.LogError( "CostRecoveryViewMatterInfo:RefreshMostRecent() - Unable to refresh most recent activities.", ex );
         }
      }
   }
}
