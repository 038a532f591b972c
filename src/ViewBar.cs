/*
 * Holds the current view choice, time entries or cost recoveries, and its buttons. After
 * authentication it creates one button per view, tags each with its Types value, and shows the
 * cost recoveries button only when the server settings enable cost recovery. Setting CurrentView
 * to a new value raises ViewChanged and then re-highlights the button whose tag matches. When a
 * process completes, visibility is checked again, and a hidden cost recovery view falls back to
 * time entries.
 */
using System;

namespace Leap.Timesheet.ObjectModel
{
    public class ViewBar
    {
        private readonly Application _application;
        /// <summary>
        /// This reference is kept so ProcessCompletion can switch the button's visibility later.
        /// </summary>
        private Button _costRecoveriesButton;

        private Types _currentView;

        public event EventHandler<DataEventArgs<Types>> ViewChanged;

        private readonly Controls _buttons = new Controls();

        public ViewBar(Application application)
        {
            _application = application;
            _application.LogOnManager.Authenticated += OnAuthenticated;
            _application.ProcessCompletion += Application_ProcessCompletion;
        }


        public Controls Buttons
        {
            get { return _buttons; }
        }

        public Types CurrentView
        {
            get { return _currentView; }
            set
            {
                // Assigning the current value does nothing: no event is raised and the highlight
                // is not redone.
                if (value == _currentView) return;

                _currentView = value;
                // The event fires before the highlight is updated, so handlers see the new view
                // while the buttons still show the old highlight.
                OnViewChanged();

                HighlightSelectedButton();
            }
        }

        private void HighlightSelectedButton()
        {
            foreach (Button b in Buttons)
            {
                // Each button's Tag is cast to Types. The buttons added in OnAuthenticated all
                // carry a Types tag.
                b.Highlighted = (((Types) b.Tag) == _currentView);
            }
        }

        private void Application_ProcessCompletion(Object sender, EventArgs e)
        {
            // Before authentication no button exists, so there is nothing to update.
            if (_costRecoveriesButton == null) return;

            _costRecoveriesButton.Visible = _application.ServerSettings.CostRecoveryEnabled;
            // For example, if the cost recovery view is open and the server settings now disable
            // it, the view switches to TimeEntry, which raises ViewChanged.
            if (!_costRecoveriesButton.Visible && CurrentView == Types.CostRecovery)
            {
                CurrentView = Types.TimeEntry;
            }
        }

        private void OnAuthenticated(Object sender, EventArgs e)
        {
            Buttons.Add(new Button("Time Entries", new Action(ChangeToTimeEntryView))
                            {
                                Tag = Types.TimeEntry
                            }
            );

            _costRecoveriesButton =
                new Button("Cost Recoveries", new Action(ChangeToCostRecoveryView))
                    {
                        Tag = Types.CostRecovery
                    };

            Buttons.Add(_costRecoveriesButton);

            // The same server flag is applied again in ProcessCompletion, so visibility follows
            // later changes to the settings.
            _costRecoveriesButton.Visible = _application.ServerSettings.CostRecoveryEnabled;

            // This highlights whichever button matches _currentView, which is still the enum's
            // default value unless it was set before authentication.
            HighlightSelectedButton();

        }

        public void ChangeToTimeEntryView()
        {
            this.CurrentView = Types.TimeEntry;
        }

        public void ChangeToCostRecoveryView()
        {
            this.CurrentView = Types.CostRecovery;
        }

        protected void OnViewChanged()
        {
            // Copying the handler to a local first means an unsubscribe between the null check and
            // the call cannot cause a null invocation.
            EventHandler<DataEventArgs<Types>> handler = ViewChanged;
            if (handler != null)
            {
                handler(this, new DataEventArgs<Types>(_currentView));
            }
        }
    }
}
