/*
 * Holds the account list and selected index for the account settings screen. Setting the index
 * recomputes whether the company ID field is enabled from the selected account's access mode, then
 * raises change notifications for every property derived from the selection, because those
 * properties have no setters of their own.
 */
using System.Collections.ObjectModel;
using Common.ViewModel;

namespace Login.ViewModel
{
    //-----------------------------------------------------------------
    // Account settings.
    //-----------------------------------------------------------------
    public class AccountManagerViewModel : BaseViewModel
    {
        //-----------------------------------------------------------------
        // Public properties.
        //-----------------------------------------------------------------
        public ObservableCollection<Account> Accounts
        {
            get { return _accounts; }
        }

        public int SelectedAccountIndex
        {
            get
            {
                return _selectedAccountIndex;
            }
            set
            {
                _selectedAccountIndex = value;
                // Company ID is enabled only for an account whose access mode is CAP, and is false
                // when the index is -1. The list is indexed directly, so the value must be -1 or a
                // valid index.
                _isCompanyIDEnabled = (
                        IsAccountSelected
                            ? (AccessMode)Accounts[SelectedAccountIndex].AccessMode == AccessMode.CAP
                            : false
                    );
                // IsAccountSelected, SelectedAccount and IsUserIDEnabled are computed, so bindings
                // re-read them only because of these notifications.
                _notifyPropertyChanged("SelectedAccountIndex");
                _notifyPropertyChanged("IsAccountSelected");
                _notifyPropertyChanged("SelectedAccount");
                _notifyPropertyChanged("IsCompanyIDEnabled");
                _notifyPropertyChanged("IsUserIDEnabled");
            }
        }

        public bool IsAccountSelected
        {
            get { return SelectedAccountIndex != -1; }
        }

        public Account SelectedAccount
        {
            get
            {
                // An index past the end, or -1, yields a fresh empty Account instead of an
                // exception, and edits to that object are not stored in the list.
                if (IsAccountSelected && SelectedAccountIndex < Accounts.Count)
                {
                    return Accounts[SelectedAccountIndex];
                }
                return new Account();
            }
        }

        public bool IsUserIDEnabled
        {
            get { return IsAccountSelected; }
        }

        public bool IsCompanyIDEnabled
        {
            get { return _isCompanyIDEnabled; }
            // This setter raises no notification, and the next SelectedAccountIndex assignment
            // overwrites the value.
            set { _isCompanyIDEnabled = value; }
        }

        //-----------------------------------------------------------------
        // Internal members.
        //-----------------------------------------------------------------
        internal ObservableCollection<Account> _accounts = new ObservableCollection<Account>();
        /// <summary>
        /// Starts at 0 although the list starts empty, so SelectedAccount returns an empty Account
        /// until accounts are added.
        /// </summary>
        internal int _selectedAccountIndex = 0;
        internal bool _isCompanyIDEnabled = false;
    }
}
