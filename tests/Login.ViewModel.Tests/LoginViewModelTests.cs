/*
 * Checks LoginViewModel without a server. It covers which label and enabled flags it derives from
 * the selected account and that account's session. It checks the exact notifications a selection
 * raises, in order. It also covers how LoadAccountsAndFlags restores accounts, selection and the
 * smart-login flags from files written through FileEncryptedStorage, including the fallback to the
 * last-accounts file. NewViewModel fixes the four file names inside one folder, and LoginFlowTests
 * builds its view models with it too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Common.IoC.Storage;
using Microsoft.FSharp.Core;
using Xunit;

namespace Login.ViewModel.Tests
{
    //-----------------------------------------------------------------
    // Jobs 4-5: login screen state, stored accounts and flags.
    //-----------------------------------------------------------------
    public class LoginViewModelTests
    {
        /// <summary>
        /// All four files sit in the given folder, so two view models made on the same folder read
        /// and write the same files.
        /// </summary>
        internal static LoginViewModel NewViewModel(string folder)
        {
            return new LoginViewModel(
                "SecurityTests/1.0",
                "test-terminal",
                CASMDMDef.ClientVersion.Empty,
                ClientType.LoginApp,
                Path.Combine(folder, "accounts"),
                Path.Combine(folder, "lastAccounts"),
                Path.Combine(folder, "smartLogin"),
                Path.Combine(folder, "smartLoginConfirm"),
                new FileEncryptedStorage());
        }

        [Fact]
        public void LoginScreenFollowsSelectionAndSession()
        {
            // No load or write happens in this test, so the shared temp path is never touched.
            LoginViewModel viewModel = NewViewModel(Path.GetTempPath());
            // With no selection there is nothing to log in to: the password field and login button
            // are off, while switching stays on.
            Assert.Equal(("Login", false, false, true), (viewModel.LoginButtonLabel, viewModel.IsPasswordInputEnabled, viewModel.IsLoginButtonEnabled, viewModel.IsSwitchEnabled));
            viewModel.Accounts.Add(AccountTests.NewAccount(AccessMode.CAP, AuthType.Fixed, "alice"));
            var changed = new List<string>();
            viewModel.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            viewModel.SelectedAccountIndex = 0;
            Assert.Equal(("Login", true, true, true), (viewModel.LoginButtonLabel, viewModel.IsPasswordInputEnabled, viewModel.IsLoginButtonEnabled, viewModel.IsSwitchEnabled));
            // Both the set and the order of notifications are asserted, so adding, removing or
            // reordering one breaks this test.
            Assert.Equal(new[] { "SelectedAccountIndex", "IsPasswordInputEnabled", "IsLoginButtonEnabled", "LoginButtonLabel", "IsSmartLogin", "IsSwitchEnabled" }, changed);

            viewModel.Accounts[0].SessionGuid = FSharpOption<Guid>.Some(Guid.NewGuid());
            viewModel.NotifyUIStatusChanged();
            // With a session on the selected account the button turns into "Logout" and stays
            // enabled, while password input and account switching are disabled.
            Assert.Equal(("Logout", false, true, false), (viewModel.LoginButtonLabel, viewModel.IsPasswordInputEnabled, viewModel.IsLoginButtonEnabled, viewModel.IsSwitchEnabled));

            viewModel.SelectedAccountIndex = -1;
            // Clearing the selection restores the no-account state even though account 0 still
            // holds a session.
            Assert.Equal(("Login", false, false, true), (viewModel.LoginButtonLabel, viewModel.IsPasswordInputEnabled, viewModel.IsLoginButtonEnabled, viewModel.IsSwitchEnabled));
        }

        [Fact]
        public async Task WrittenAccountsAndFlagsLoadIntoANewViewModel()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            LoginViewModel writer = NewViewModel(folder);
            writer.Accounts.Add(AccountTests.NewAccount(AccessMode.CAP, AuthType.Fixed, "alice"));
            writer.Accounts.Add(AccountTests.NewAccount(AccessMode.VPN, AuthType.OTP, "otto"));
            Assert.True(await writer.WriteAccountsToFile());
            // The smart-login file is written directly. The reader then reports IsSmartLogin, and
            // the missing confirm file leaves IsHideSmartLoginConfirm false.
            await writer._storage.write(writer._smartLoginFilePath, new byte[] { 1 }, true);
            // The stored account file must not contain a user ID as readable UTF-8 text.
            Assert.DoesNotContain("alice", Encoding.UTF8.GetString(File.ReadAllBytes(writer._accountFilePath)));

            LoginViewModel reader = NewViewModel(folder);
            await reader.LoadAccountsAndFlags();

            Assert.Equal(new[] { "alice", "otto" }, new[] { reader.Accounts[0].UserID, reader.Accounts[1].UserID });
            // After a load that finds accounts, the first account is selected.
            Assert.Equal((0, true, false), (reader.SelectedAccountIndex, reader.IsSmartLogin, reader.IsHideSmartLoginConfirm));
        }

        [Fact]
        public async Task LoadFallsBackToLastAccountsThenToNoSelection()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            LoginViewModel viewModel = NewViewModel(folder);
            await viewModel.LoadAccountsAndFlags();
            // An empty folder loads without error: no accounts and index -1.
            Assert.Equal((0, -1), (viewModel.Accounts.Count, viewModel.SelectedAccountIndex));

            string json = AccountUtility.accountsToJSONString(new[] { AccountTests.NewAccount(AccessMode.VPN, AuthType.RSA, "rosa") });
            // Only the last-accounts file exists. The load takes the accounts from it and selects
            // the first one.
            await viewModel._storage.write(viewModel._lastAccountFilePath, Encoding.UTF8.GetBytes(json), true);
            await viewModel.LoadAccountsAndFlags();
            Assert.Equal(("rosa", 0), (viewModel.Accounts[0].UserID, viewModel.SelectedAccountIndex));
        }
    }
}
