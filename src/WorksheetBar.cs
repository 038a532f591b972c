/*
 * Keeps one button per worksheet in step with the application's worksheet collection by reacting
 * to its added, removed and activated events. Adding or removing a worksheet changes the button
 * list and raises ButtonsChanged; activation only updates each button's Highlighted flag and
 * raises nothing.
 */
using System;
using System.Collections.Generic;

namespace Leap.Timesheet.ObjectModel
{
  public class WorksheetBar
  {
    public event EventHandler ButtonsChanged;

    public List<Button> Buttons
    {
      get { return _buttons; }
    }

    public WorksheetBar(Application application)
    {
      application.Worksheets.WorksheetAdded += delegate(object sender, DataEventArgs<Worksheet> e) { OnWorksheetAdded(e.Data); };
      application.Worksheets.WorksheetRemoved += delegate(object sender, DataEventArgs<Worksheet> e) { OnWorksheetRemoved(e.Data); };
      application.Worksheets.WorksheetActivated += delegate(object sender, DataEventArgs<Worksheet> e) { OnWorksheetActivated(e.Data); };
    }

    private readonly List<Button> _buttons = new List<Button>();

    private Button FindButtonByWorksheet(Worksheet worksheet)
    {
      // Finds the button whose Tag is the given worksheet, or null when none matches.
      return _buttons.Find(delegate(Button b) { return b.Tag == worksheet; });
    }

    /// <summary>
    /// A worksheet that already has a button is ignored; otherwise the new button is inserted at
    /// the worksheet's Index, so that index must lie between 0 and the current button count or
    /// List.Insert throws.
    /// </summary>
    private void OnWorksheetAdded(Worksheet worksheet)
    {
      // check if button exists
      if (FindButtonByWorksheet(worksheet) != null)
      {
        return;
      }

      // create the button
      Button button = new WorksheetButton(worksheet);

      // add the button to the buttons collection
      Buttons.Insert(worksheet.Index, button);

      // fire that worksheets have changed
      OnButtonsChanged();
    }

    private void OnWorksheetRemoved(Worksheet worksheet)
    {
      // check if button exists
      Button button = FindButtonByWorksheet(worksheet);
      // Removing a worksheet that has no button does nothing and raises no event.
      if (button == null)
      {
        return;
      }

      // remove the button
      _buttons.Remove(button);

      // update the Collection views
      OnButtonsChanged();
    }

    private void OnWorksheetActivated(Worksheet worksheet)
    {
      // update the controls
      foreach (Button button in Buttons)
      {
        // Only the button tagged with the activated worksheet is highlighted; if none matches,
        // every button ends up unhighlighted.
        button.Highlighted = (button.Tag == worksheet);
      }
    }

    private void OnButtonsChanged()
    {
      // fire the event
      if (ButtonsChanged != null) ButtonsChanged(this, new EventArgs());
    }

  }
}
