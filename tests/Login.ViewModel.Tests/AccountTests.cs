/*
 * Checks the account helpers without a server. It covers the round trip of an account array
 * through AccountUtility's JSON functions and the exception checkAccountValidity throws for each
 * kind of broken field. It also covers how AccountManagerViewModel derives SelectedAccount and its
 * enabled flags from SelectedAccountIndex. NewAccount is the account factory for the other test
 * classes too, so its defaults shape their tests: company "acme", a nickname built from the user
 * ID, and a URL on loopback port 1.
 */
using System;
using System.Collections.Generic;
using Login.ViewModel;
using Xunit;

namespace Login.ViewModel.Tests
{
    //-----------------------------------------------------------------
    // Jobs 1-3: the account list as JSON, account validity, account settings.
    //-----------------------------------------------------------------
    public class AccountTests
    {
        /// <summary>
        /// The default URL is used only where no server is needed. LoginFlowTests passes it
        /// explicitly to get a failed connection.
        /// </summary>
        internal static Account NewAccount(AccessMode mode, AuthType auth, string userID, string url = "http://127.0.0.1:1/")
        {
            return new Account
            {
                AccessMode = (int)mode,
                AccessPointURL = url,
                AuthType = (int)auth,
                NickName = userID + "'s account",
                UserID = userID,
                CompanyID = "acme"
            };
        }

        [Fact]
        public void AccountsRoundTripThroughJson()
        {
            var accounts = new[] { NewAccount(AccessMode.CAP, AuthType.OTP, "otto"), NewAccount(AccessMode.VPN, AuthType.RSA, "rosa") };

            // Only the six fields set by NewAccount are compared field by field, in order, so
            // SessionGuid is not part of the round trip.
            Account[] restored = AccountUtility.jsonStringToAccounts(AccountUtility.accountsToJSONString(accounts));

            Assert.Equal(2, restored.Length);
            for (int i = 0; i < accounts.Length; i++)
            {
                Assert.Equal(
                    (accounts[i].AccessMode, accounts[i].AccessPointURL, accounts[i].AuthType, accounts[i].NickName, accounts[i].UserID, accounts[i].CompanyID),
                    (restored[i].AccessMode, restored[i].AccessPointURL, restored[i].AuthType, restored[i].NickName, restored[i].UserID, restored[i].CompanyID));
            }
        }

        /// <summary>
        /// An object that is not an array, text that is not JSON, and an array of non-objects all
        /// give an empty array rather than an exception.
        /// </summary>
        [Theory]
        [InlineData("{\"UserID\": \"alice\"}")]
        [InlineData("not json")]
        [InlineData("[1, \"two\"]")]
        public void TextThatHoldsNoAccountArrayGivesNoAccounts(string json)
        {
            Assert.Empty(AccountUtility.jsonStringToAccounts(json));
        }

        [Fact]
        public void ValidityRulesRefuseEachBrokenAccount()
        {
            // A valid account passes simply by not throwing.
            AccountUtility.checkAccountValidity(NewAccount(AccessMode.CAP, AuthType.Fixed, "alice"));
            Assert.Equal(CASAccessMode.AccessModeType.VPN, AccountUtility.casAccessMode(AccessMode.VPN));

            var broken = new List<(Account, Type)>();
            Account account = NewAccount(AccessMode.CAP, AuthType.Fixed, "alice");
            // 7 is outside AccessMode, so validation throws ArgumentException rather than mapping
            // it.
            account.AccessMode = 7;
            broken.Add((account, typeof(ArgumentException)));
            broken.Add((NewAccount(AccessMode.CAP, AuthType.Fixed, "alice", "no url"), typeof(UriFormatException)));
            // A user ID of a single space counts as missing, the same as the null company ID
            // below.
            broken.Add((NewAccount(AccessMode.CAP, AuthType.Fixed, " "), typeof(ArgumentNullException)));
            account = NewAccount(AccessMode.CAP, AuthType.Fixed, "alice");
            account.CompanyID = null;
            broken.Add((account, typeof(ArgumentNullException)));
            // The out-of-range auth type is tried under VPN, so that rule is checked in the second
            // mode as well.
            account = NewAccount(AccessMode.VPN, AuthType.Fixed, "alice");
            account.AuthType = 9;
            broken.Add((account, typeof(ArgumentException)));

            foreach ((Account brokenAccount, Type error) in broken)
            {
                Assert.Throws(error, () => AccountUtility.checkAccountValidity(brokenAccount));
            }
        }

        [Fact]
        public void AccountSettingsFollowTheSelection()
        {
            var viewModel = new AccountManagerViewModel();
            viewModel.Accounts.Add(NewAccount(AccessMode.CAP, AuthType.Fixed, "alice"));
            viewModel.Accounts.Add(NewAccount(AccessMode.VPN, AuthType.LDAP, "lena"));
            var changed = new List<string>();
            viewModel.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            // A CAP account enables the company ID field, and the selection raises a change
            // notification for that flag.
            viewModel.SelectedAccountIndex = 0;
            Assert.True(viewModel.IsCompanyIDEnabled);
            Assert.Equal("alice", viewModel.SelectedAccount.UserID);
            Assert.Contains("IsCompanyIDEnabled", changed);

            // For the VPN account the company ID field is disabled, while the user ID stays
            // editable.
            viewModel.SelectedAccountIndex = 1;
            Assert.False(viewModel.IsCompanyIDEnabled);
            Assert.True(viewModel.IsUserIDEnabled);

            viewModel.SelectedAccountIndex = -1;
            Assert.False(viewModel.IsAccountSelected);
            Assert.False(viewModel.IsUserIDEnabled);
            // With no selection, SelectedAccount is still an account object, only with a null
            // UserID, so reading it does not throw.
            Assert.Null(viewModel.SelectedAccount.UserID);
        }
    }
}
