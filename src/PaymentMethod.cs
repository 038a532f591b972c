/*
 * Holds one payment method: a name plus a method type id and name, with setters that raise
 * PropertyChanged and an IEditableObject cycle that snapshots and restores all five values. Static
 * members provide a shared Empty instance and Parse, which turns typed text into a method through
 * the auto-suggest dictionary and falls back to the find provider when several match. Formatting
 * yields either the bare name or the name and type name joined by a colon, and ContainsText serves
 * lowercase substring searches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Leap.Timesheet.ObjectModel
{
    public class PaymentMethod : ItemBase, INotifyPropertyChanged, IEditableObject, IPrimaryKey, IFormattable
    {
        private int _id;
        private int _externalId;
        private string _name = string.Empty;
        private int _methodTypeId;
        private string _methodTypeName = string.Empty;
        /// <summary>
        /// Snapshot fields written by BeginEdit and read back by CancelEdit.
        /// </summary>
        private int _oldId = 0;
        private int _oldExternalId = 0;
        private string _oldName = string.Empty;
        private int _oldMethodTypeId = 0;
        private string _oldMethodTypeName = string.Empty;
        private bool _editing = false;


        public int Id
        {
            get => _id;
            set
            {
                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        public int ExternalId
        {
            get => _externalId;
            set
            {
                _externalId = value;
                OnPropertyChanged(nameof(ExternalId));
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }


        public int MethodTypeId
        {
            get => _methodTypeId;
            set
            {
                _methodTypeId = value;
                OnPropertyChanged(nameof(MethodTypeId));
            }
        }

        public string MethodTypeName
        {
            get => _methodTypeName;
            set
            {
                _methodTypeName = value;
                OnPropertyChanged(nameof(MethodTypeName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        /// <summary>
        /// Snapshots only when no edit is open, so a repeated BeginEdit keeps the first values.
        /// </summary>
        void IEditableObject.BeginEdit()
        {
            if (!_editing)
            {
                _oldExternalId = _externalId;
                _oldId = _id;
                _oldMethodTypeId = _methodTypeId;
                _oldMethodTypeName = _methodTypeName;
                _oldName = _name;
            }
            _editing = true;
        }

        /// <summary>
        /// Restores into the backing fields, so bound views get no PropertyChanged for the reverted
        /// values.
        /// </summary>
        void IEditableObject.CancelEdit()
        {
            if (_editing)
            {
                _externalId = _oldExternalId;
                _id = _oldId;
                _methodTypeId = _oldMethodTypeId;
                _methodTypeName = _oldMethodTypeName;
                _name = _oldName;
            }
            _editing = false;
        }

        void IEditableObject.EndEdit()
        {
            _editing = false;
        }

        #region Static

        /// <summary>
        /// Created on the first read of Empty and shared afterwards; its Name and MethodTypeName
        /// stay at their empty-string defaults.
        /// </summary>
        static PaymentMethod _empty;
        public static PaymentMethod Empty
        {
            get
            {
                if (_empty == null)
                {
                    _empty = new PaymentMethod
                    {
                        Id = 0,
                        ExternalId = 0,
                        MethodTypeId = 0
                    };
                }
                return _empty;
            }
        }

        /// <summary>
        /// Lookup is by lowercased text. One match is returned directly, several are resolved by
        /// the find provider using the text as typed, and an unknown key or an empty list yields
        /// Empty, as does null or empty input.
        /// </summary>
        public static PaymentMethod Parse(string value)
        {
            if (string.IsNullOrEmpty(value))
                return Empty;

            string searchFor = value;
            if (PaymentMethodAutoSuggestService.PaymentMethodDictionary.
                  ContainsKey(searchFor.ToLower()))
            {
                List<PaymentMethod> paymentMethods =
                    PaymentMethodAutoSuggestService.PaymentMethodDictionary[searchFor.ToLower()];
                if (paymentMethods.Count == 1)
                {
                    return paymentMethods[0];
                }

                if (paymentMethods.Count > 1)
                {
                    return Application.Instance.FindProvider.FindPaymentMethod(value);
                }
            }
            return Empty;

        }

        /// <summary>
        /// Any format other than exactly Name, including null, gives Name and MethodTypeName joined
        /// by a colon: a name A with type B gives A:B. The formatProvider is ignored.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            // for pp::browse-for-<something>, we only want the payment method name
            if (format == "Name")
            {
                return Name;
            }

            return string.Format("{0}:{1}", Name, MethodTypeName);
        }

        /// <summary>
        /// Searches the lowercased name and type name for searchText, which is not lowercased here,
        /// so callers must pass lowercase text for letters to match.
        /// </summary>
        public bool ContainsText(string searchText)
        {
            if (Name.ToLower().IndexOf(searchText) >= 0)
            {
                return true;
            }
            if (MethodTypeName.ToLower().IndexOf(searchText) >= 0)
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
