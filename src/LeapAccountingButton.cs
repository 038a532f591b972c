/*
 * Split toolbar button whose main click opens the current matter in the external accounting
 * application. Its menu offers that same action and a time and fees analysis.
 */
namespace Leap.Timesheet.ObjectModel
{
    public class LeapAccountingButton : SplitButton
    {
        public LeapAccountingButton(Application application)
            : base("LEAP Accounting", Image.LeapAccounting, application.OpenMatterInLeapAccounting, "Open Current Matter in LEAP Accounting", true, true)
        {
            Items.Add(new Button("Open Current Matter in LEAP Accounting", application.OpenMatterInLeapAccounting));
            Items.Add(new Button("Time and Fees Analysis", application.OpenTimeAndFeesAnalysisInLeapAccounting));
        }
    }
}
