/*
 * Runs one login from the console, end to end, using the data folder given as the first argument.
 * It loads the stored accounts and, when more arguments are given, appends one new account and
 * saves it. It then selects the last account and logs in. If that account uses OTP, it first
 * fetches a context and passes it into DoLogin. It feeds each Right result back through
 * HandleLoginResult, whose callbacks ask the user, until that call returns null or a Left. It ends
 * the captured session with DoLogout. Main returns 1 on any refusal and 0 after logout.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Common.IoC.Storage;
using Login;
using Login.ViewModel;
using Microsoft.FSharp.Core;
using LoginEither = Common.EitherDef.Either<Login.CASError.LoginError, Login.CASLogin.LoginResult>;
using OTPEither = Common.EitherDef.Either<Login.CASError.LoginError, Login.CASOTP.OTPContext>;

namespace Example
{
    //-----------------------------------------------------------------
    // The login view model used as a login app uses it:
    //   dotnet run --project example -- DATA_FOLDER [ACCESS_POINT_URL CAP|VPN Fixed|OTP|LDAP|RSA USER_ID COMPANY_ID]
    // What the login screen asks is read from standard input, one line an answer.
    //-----------------------------------------------------------------
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            // The first argument is required. An existing folder is reused. FullName makes the
            // four file paths absolute, so they do not depend on the working directory.
            string folder = Directory.CreateDirectory(args[0]).FullName;
            var viewModel = new LoginViewModel(
                "SecurityExample/1.0",
                Environment.MachineName,
                CASMDMDef.ClientVersion.Empty,
                ClientType.LoginApp,
                Path.Combine(folder, "accounts"),
                Path.Combine(folder, "lastAccounts"),
                Path.Combine(folder, "smartLogin"),
                Path.Combine(folder, "smartLoginConfirm"),
                new FileEncryptedStorage());
            // Loading comes first, so a new account is appended to the stored list instead of
            // replacing it.
            await viewModel.LoadAccountsAndFlags();
            if (args.Length >= 6)
            {
                // Enum.Parse throws ArgumentException for a name that is not a member, so the mode
                // and auth arguments must be spelled as the enum members are, e.g. CAP or OTP.
                viewModel.Accounts.Add(new Account
                {
                    AccessPointURL = args[1],
                    AccessMode = (int)Enum.Parse<AccessMode>(args[2]),
                    AuthType = (int)Enum.Parse<AuthType>(args[3]),
                    UserID = args[4],
                    CompanyID = args[5]
                });
                // The list is saved before logging in, so the new account is kept even if the
                // login is refused.
                await viewModel.WriteAccountsToFile();
            }
            foreach (Account account in viewModel.Accounts)
            {
                Console.WriteLine($"Account: {account.UserID} ({account.CompanyID}), {(AccessMode)account.AccessMode}, {(AuthType)account.AuthType}, {account.AccessPointURL}");
            }
            // This picks the account just added when six arguments are given. With no accounts the
            // index becomes -1, and the flow tests show DoLogin then answers "Invalid account
            // index.", so Main returns 1.
            viewModel.SelectedAccountIndex = viewModel.Accounts.Count - 1;

            FSharpOption<CASOTP.OTPContext> otpContext = null;
            // The Count check keeps the indexer from being called with -1. Only OTP accounts need
            // a context. Every other account passes a null option, which also selects the
            // "Password:" prompt below.
            if (viewModel.Accounts.Count > 0 && viewModel.Accounts[viewModel.SelectedAccountIndex].AuthType == (int)AuthType.OTP)
            {
                OTPEither fetched = await viewModel.FetchOTPContext();
                // A Left carries the server's or view model's refusal; its text sits at
                // Item.Item.Value.
                if (fetched is OTPEither.Left otpRefused)
                {
                    Console.WriteLine($"Refused: {otpRefused.Item.Item.Value}");
                    return 1;
                }
                // Once the Left case has returned, the result is read as Right, and its context is
                // wrapped as Some for DoLogin.
                otpContext = FSharpOption<CASOTP.OTPContext>.Some(((OTPEither.Right)fetched).Item);
            }
            // The time zone id and the "zzz" offset (e.g. "+09:00") describe the client clock. The
            // host name is the machine name, as in the constructor.
            LoginEither result = await viewModel.DoLogin(
                _ask(otpContext == null ? "Password:" : "One-time password:"),
                otpContext,
                TimeZoneInfo.Local.Id,
                DateTimeOffset.Now.ToString("zzz"),
                null,
                "",
                Environment.MachineName);

            CachattoSession session = null;
            // Each further step, such as a password change, policy acceptance or device code,
            // arrives as a Right result. HandleLoginResult answers it through the callbacks below
            // and may return the next result.
            while (result is LoginEither.Right right)
            {
                // Every callback reads its answer from standard input. The success callback only
                // records the session, which the logout below needs.
                FSharpOption<LoginEither> next = await viewModel.HandleLoginResult(
                    right.Item,
                    loggedIn => { session = loggedIn; return null; },
                    (info, message) => Task.FromResult(new CASPassUpdate.PassUpdateParam(
                        _ask($"{message?.Value} Current password of {info.userID}:"), _ask("New password:"))),
                    (content, casVersion) => Task.FromResult(_ask($"MDM policy (CAS {casVersion}): {content.policy} Accept? (y/n)") == "y"),
                    (isEmergencyAllowed, nextAvailTime, errorCode) => Task.FromResult(
                        _ask($"Labor policy {errorCode}: next login at {nextAvailTime}, emergency login allowed: {isEmergencyAllowed}. Log in anyway? (y/n)") == "y"),
                    drcResult => Task.FromResult(int.Parse(_ask($"Device registration ({drcResult}). Code:"))),
                    bitmap => Task.FromResult(_ask("PINsafe one-time code:")));
                // A null option means there is no further step. The flow tests show that a Success
                // result yields null after calling the session callback.
                if (next == null)
                {
                    break;
                }
                result = next.Value;
            }
            // A refusal at any step, whether the first login or a follow-up, ends the run with 1.
            if (result is LoginEither.Left refused)
            {
                Console.WriteLine($"Refused: {refused.Item.Item.Value}");
                return 1;
            }

            Account selected = viewModel.Accounts[viewModel.SelectedAccountIndex];
            // Recording the session on the account is what makes the screen show "Logout". The
            // view model tests show the label switching once NotifyUIStatusChanged is called.
            selected.SessionGuid = FSharpOption<Guid>.Some(session.sessionID);
            viewModel.NotifyUIStatusChanged();
            Console.WriteLine($"Logged in, session {session.sessionID}; button: {viewModel.LoginButtonLabel}");
            // The flow tests show DoLogout clears the account's SessionGuid at once, so the label
            // reads "Login" again.
            viewModel.DoLogout(session, selected);
            Console.WriteLine($"Logged out; button: {viewModel.LoginButtonLabel}");
            // DoLogout does not wait for the server: give its request time to arrive.
            await Task.Delay(1000);
            return 0;
        }

        //-----------------------------------------------------------------
        // Asks a question of the login screen; the answer is the next line of standard input.
        internal static string _ask(string question)
        {
            Console.WriteLine(question);
            // ReadLine returns null at end of input; mapping it to "" means every later question
            // gets an empty answer instead of null.
            return Console.ReadLine() ?? "";
        }
    }
}
