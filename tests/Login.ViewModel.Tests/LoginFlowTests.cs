/*
 * Drives LoginViewModel against a real CasServer.Server over HTTP. xUnit creates one fixture, and
 * so one server, for the whole class. Each test builds a fresh view model in its own temporary
 * folder, holding one selected account that points at the server. The tests cover OTP login using
 * the mailed code, password login for each auth type in both access modes, and smart login with a
 * token. They also cover the callbacks HandleLoginResult calls for each follow-up step, and
 * logout. Refusals are matched by their exact message text. Server state is shared across tests,
 * e.g. paul's changed password.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Xunit;
using LoginEither = Common.EitherDef.Either<Login.CASError.LoginError, Login.CASLogin.LoginResult>;

namespace Login.ViewModel.Tests
{
    //-----------------------------------------------------------------
    // The stand-in CAS server, on a free loopback port, with the sample users file.
    //-----------------------------------------------------------------
    public class CasServerFixture : IDisposable
    {
        /// <summary>
        /// The server writes its outgoing mail here; the OTP test reads the one-time code back out
        /// of it.
        /// </summary>
        public readonly StringWriter Mail = new StringWriter();
        public readonly CasServer.Server Server;
        public readonly string Url;

        public CasServerFixture()
        {
            // Port 0 lets the operating system pick a free port. The probe is stopped so the
            // server can bind that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            // users.json is read from the test output folder. It defines the sample users, whose
            // passwords follow the pattern user ID plus "-pw". The synchronized writer lets the
            // server append mail while a test reads it.
            Server = new CasServer.Server(Url, CasServer.loadUsers(Path.Combine(AppContext.BaseDirectory, "users.json")), TextWriter.Synchronized(Mail));
            Server.Start();
        }

        public void Dispose()
        {
            ((IDisposable)Server).Dispose();
        }
    }

    //-----------------------------------------------------------------
    // Jobs 6-10: OTP, login, smart login, the steps of a login, logout.
    //-----------------------------------------------------------------
    public class LoginFlowTests : IClassFixture<CasServerFixture>
    {
        private readonly CasServerFixture _cas;

        public LoginFlowTests(CasServerFixture cas)
        {
            _cas = cas;
        }

        /// <summary>
        /// A new temporary folder per call keeps the files of different view models apart.
        /// </summary>
        private LoginViewModel SelectAccount(AccessMode mode, AuthType auth, string userID, string url = null)
        {
            LoginViewModel viewModel = LoginViewModelTests.NewViewModel(Directory.CreateTempSubdirectory().FullName);
            viewModel.Accounts.Add(AccountTests.NewAccount(mode, auth, userID, url ?? _cas.Url));
            viewModel.SelectedAccountIndex = 0;
            return viewModel;
        }

        private static Task<LoginEither> Login(LoginViewModel viewModel, string password, FSharpOption<CASOTP.OTPContext> otpContext = null)
        {
            return viewModel.DoLogin(password, otpContext, "Asia/Tokyo", "+09:00", null, "", "test-host");
        }

        /// <summary>
        /// On failure the assertion message is the Left's text, so a broken login shows why it was
        /// refused. Message is evaluated only when the result is a Left, so its cast holds.
        /// </summary>
        private static R Right<R>(Common.EitherDef.Either<CASError.LoginError, R> either)
        {
            Assert.True(either.IsRight, either.IsLeft ? Message(either) : "");
            return ((Common.EitherDef.Either<CASError.LoginError, R>.Right)either).Item;
        }

        /// <summary>
        /// This works only on a Left; a Right fails the cast.
        /// </summary>
        private static string Message<R>(Common.EitherDef.Either<CASError.LoginError, R> either)
        {
            return ((Common.EitherDef.Either<CASError.LoginError, R>.Left)either).Item.Item.Value;
        }

        [Fact]
        public async Task OTPContextThenOTPLogin()
        {
            LoginViewModel viewModel = SelectAccount(AccessMode.CAP, AuthType.OTP, "otto");
            CASOTP.OTPContext context = Right(await viewModel.FetchOTPContext());
            // The mail log is shared by the class and grows with every fetch, so Last() takes the
            // code from the newest mail.
            string code = Regex.Matches(_cas.Mail.ToString(), @"OTP for otto: (\d{6})").Last().Groups[1].Value;

            Assert.True(Right(await Login(viewModel, code, FSharpOption<CASOTP.OTPContext>.Some(context))).IsSuccess);
            // The wrong code is any six-digit value other than the real one: if the real code
            // happens to be 000000, 111111 is used instead.
            Assert.Equal("Wrong password.", Message(await Login(viewModel, code == "000000" ? "111111" : "000000", FSharpOption<CASOTP.OTPContext>.Some(Right(await viewModel.FetchOTPContext())))));

            viewModel.SelectedAccountIndex = -1;
            // With no account selected, the fetch itself is refused with the index message.
            Assert.Equal("Invalid account index.", Message(await viewModel.FetchOTPContext()));
        }

        [Fact]
        public async Task LoginWithEachAuthTypeInCAPAndVPN()
        {
            foreach (AccessMode mode in new[] { AccessMode.CAP, AccessMode.VPN })
            {
                // Each user is tried only with the auth type that user is stored with, and with
                // that user's pattern password.
                foreach ((string userID, AuthType auth) in new[] { ("alice", AuthType.Fixed), ("lena", AuthType.LDAP), ("rosa", AuthType.RSA) })
                {
                    Assert.True(Right(await Login(SelectAccount(mode, auth, userID), userID + "-pw")).IsSuccess);
                }
            }

            Assert.Equal("Wrong password.", Message(await Login(SelectAccount(AccessMode.VPN, AuthType.Fixed, "alice"), "guess")));
            // alice's password is right, but LDAP is not her auth type, so the mismatch alone
            // causes the refusal.
            Assert.Equal("Wrong auth type.", Message(await Login(SelectAccount(AccessMode.VPN, AuthType.LDAP, "alice"), "alice-pw")));
            LoginViewModel otherCompany = SelectAccount(AccessMode.CAP, AuthType.Fixed, "alice");
            // The company is changed after selection; Login reads the selected account at call
            // time, so the change takes effect.
            otherCompany.Accounts[0].CompanyID = "other";
            Assert.Equal("Unknown user or context.", Message(await Login(otherCompany, "alice-pw")));
            // Nothing answers on port 1, so only the Left is checked, not its message.
            Assert.True((await Login(SelectAccount(AccessMode.VPN, AuthType.Fixed, "alice", "http://127.0.0.1:1/"), "alice-pw")).IsLeft);

            otherCompany.SelectedAccountIndex = -1;
            Assert.Equal("Invalid account index.", Message(await Login(otherCompany, "alice-pw")));
        }

        [Fact]
        public async Task SmartLoginWithToken()
        {
            LoginViewModel viewModel = SelectAccount(AccessMode.CAP, AuthType.Fixed, "alice");

            Assert.True(Right(await viewModel.DoSmartLogin("alice-token", _cas.Url, "acme", "alice-pw", "", "", "Asia/Tokyo", "+09:00", "", "test-host")).IsSuccess);
            Assert.Equal("Smart login refused.", Message(await viewModel.DoSmartLogin("stolen", _cas.Url, "acme", "alice-pw", "", "", "Asia/Tokyo", "+09:00", "", "test-host")));
        }

        /// <summary>
        /// Every callback records the values it receives in seen, in call order. It then returns
        /// answer cast to the type that callback must produce, so answer must match the step being
        /// tested or the cast throws. The session callback returns null, as Program's does.
        /// </summary>
        private static Task<FSharpOption<LoginEither>> Handle(LoginViewModel viewModel, CASLogin.LoginResult result, List<object> seen, object answer)
        {
            return viewModel.HandleLoginResult(
                result,
                session => { seen.Add(session); return null; },
                (info, message) => { seen.Add(info.userID); seen.Add(message.Value); return Task.FromResult((CASPassUpdate.PassUpdateParam)answer); },
                (content, casVersion) => { seen.Add(content.policy); seen.Add(casVersion); return Task.FromResult((bool)answer); },
                (isEmergencyAllowed, nextAvailTime, errorCode) => { seen.Add(isEmergencyAllowed); seen.Add(errorCode); return Task.FromResult((bool)answer); },
                drcResult => { seen.Add(drcResult); return Task.FromResult((int)answer); },
                bitmap => { seen.Add(bitmap); return Task.FromResult((string)answer); });
        }

        [Fact]
        public async Task EachLoginResultIsCarriedThrough()
        {
            LoginViewModel viewModel = SelectAccount(AccessMode.VPN, AuthType.Fixed, "alice");
            var seen = new List<object>();
            CASLogin.LoginResult success = Right(await Login(viewModel, "alice-pw"));
            // For Success only the session callback runs, and HandleLoginResult returns null.
            Assert.Null(await Handle(viewModel, success, seen, null));
            Assert.Equal(new object[] { ((CASLogin.LoginResult.Success)success).session }, seen);

            // Each user is answered by the server with one follow-up step. The steps are a
            // password update for paul, a policy with CAS version 4 for mona, a login-hours check
            // for lars, device registration for dora, and a one-time code with a null bitmap for
            // pina. serverValues is exactly what that step's callback must record.
            var steps = new (string userID, object wrong, object right, object[] serverValues)[]
            {
                ("paul", new CASPassUpdate.PassUpdateParam("paul-pw", ""), new CASPassUpdate.PassUpdateParam("paul-pw", "paul-new"), new object[] { "paul", "Password expired." }),
                ("mona", false, true, new object[] { "Lock the screen after 5 minutes.", 4 }),
                ("lars", false, true, new object[] { 1, "OUT_OF_HOURS" }),
                ("dora", 1234, 4321, new object[] { 1 }),
                ("pina", "1357", "2468", new object[] { null }),
            };
            foreach ((string userID, object wrong, object right, object[] serverValues) in steps)
            {
                // The wrong answer is tried before the right one. This order matters for paul:
                // only the right answer changes his password to "paul-new" on the shared server.
                foreach (object answer in new[] { wrong, right })
                {
                    viewModel = SelectAccount(AccessMode.VPN, AuthType.Fixed, userID);
                    seen.Clear();
                    // Every follow-up step yields a further result, so .Value is read directly; a
                    // null option here would throw.
                    LoginEither outcome = (await Handle(viewModel, Right(await Login(viewModel, userID + "-pw")), seen, answer)).Value;
                    Assert.Equal(serverValues, seen);
                    // A right answer must end in Success. A wrong one must be refused, either as
                    // "... not updated." or as "Step refused.".
                    Assert.True(answer == right ? Right(outcome).IsSuccess : Message(outcome).EndsWith("not updated.") || Message(outcome) == "Step refused.");
                }
            }

            // The MDM branch writes the accounts; paul's new password holds from then on.
            viewModel = SelectAccount(AccessMode.VPN, AuthType.Fixed, "mona");
            await Handle(viewModel, Right(await Login(viewModel, "mona-pw")), seen, true);
            // _accountFilePath sits in the view model's temporary folder, so a new view model on
            // that folder reads the same files.
            LoginViewModel reloaded = LoginViewModelTests.NewViewModel(Path.GetDirectoryName(viewModel._accountFilePath));
            await reloaded.LoadAccountsAndFlags();
            Assert.Equal("mona", reloaded.Accounts[0].UserID);
            // The changed password holds on the shared server, so the old one is refused. The new
            // one logs in with a result flagged IsPasswordUpdateRequired.
            Assert.Equal("Wrong password.", Message(await Login(SelectAccount(AccessMode.VPN, AuthType.Fixed, "paul"), "paul-pw")));
            Assert.True(Right(await Login(SelectAccount(AccessMode.VPN, AuthType.Fixed, "paul"), "paul-new")).IsPasswordUpdateRequired);
        }

        [Fact]
        public async Task LogoutEndsTheServerSession()
        {
            LoginViewModel viewModel = SelectAccount(AccessMode.CAP, AuthType.Fixed, "alice");
            CachattoSession session = ((CASLogin.LoginResult.Success)Right(await Login(viewModel, "alice-pw"))).session;
            // Server.Sessions lists the sessions the server currently holds open.
            Assert.Contains(session.sessionID, _cas.Server.Sessions);
            viewModel.Accounts[0].SessionGuid = FSharpOption<Guid>.Some(session.sessionID);

            viewModel.DoLogout(session, viewModel.Accounts[0]);

            // SessionGuid is cleared at once, before the server has handled the logout.
            Assert.Null(viewModel.Accounts[0].SessionGuid);
            // The logout request is not awaited, so the test polls up to 50 × 100 ms = 5 s for the
            // server to drop the session.
            for (int wait = 0; wait < 50 && _cas.Server.Sessions.Contains(session.sessionID); wait++)
            {
                await Task.Delay(100);
            }
            Assert.DoesNotContain(session.sessionID, _cas.Server.Sessions);
        }
    }
}
