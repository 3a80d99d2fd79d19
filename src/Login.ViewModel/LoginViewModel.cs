/*
 * Drives the login page: it loads stored accounts and smart login flags, tracks which account is
 * selected, and builds login parameters for normal and smart login. F# async workflows are run as
 * Tasks. Public login methods wrap LoginContinuations objects that receive this instance.
 * HandleLoginResult then sends each non-success result case to a UI callback and continues through
 * that case's completion handler. The selected index and each account's SessionGuid decide the
 * button label and enabled flags, and NotifyUIStatusChanged must be called whenever either
 * changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading.Tasks;
using Common.IoC.Storage;
using Common.ViewModel;
using LoginFlow;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Login.ViewModel
{
    //-----------------------------------------------------------------
    // ViewModel for login page.
    //-----------------------------------------------------------------
    public class LoginViewModel : BaseViewModel
    {
        // -----------------------------
        //   Constructor.
        // -----------------------------
        public LoginViewModel(
            string userAgent,
            string terminalID,
            CASMDMDef.ClientVersion clientVersion,
            ClientType clientType,
            string accountFilePath,
            string lastAccountFilePath,
            string smartLoginFilePath,
            string smartLoginConfirmFilePath,
            ISimpleEncryptedStorage storage)
        {
            // The constructor only stores its arguments. Accounts stays empty and nothing is
            // selected until LoadAccountsAndFlags is awaited.
            _userAgent = userAgent;
            _terminalID = terminalID;
            _clientVersion = clientVersion;
            _clientType = clientType;
            _accountFilePath = accountFilePath;
            _lastAccountFilePath = lastAccountFilePath;
            _smartLoginFilePath = smartLoginFilePath;
            _smartLoginConfirmFilePath = smartLoginConfirmFilePath;
            _storage = storage;
        }

        // -----------------------------
        //   Public properties.
        // -----------------------------
        public ObservableCollection<Account> Accounts
        {
            get { return _accounts; }
        }

        /// <summary>
        /// Every property below is derived from the selection, a SessionGuid or the smart login
        /// flag, and none raises its own notification. Call this after a login or logout changes an
        /// account's SessionGuid; DoLogout clears it without notifying.
        /// </summary>
        public void NotifyUIStatusChanged()
        {
            _notifyPropertyChanged("SelectedAccountIndex");
            _notifyPropertyChanged("IsPasswordInputEnabled");
            _notifyPropertyChanged("IsLoginButtonEnabled");
            _notifyPropertyChanged("LoginButtonLabel");
            _notifyPropertyChanged("IsSmartLogin");
            _notifyPropertyChanged("IsSwitchEnabled");
        }

        public int SelectedAccountIndex
        {
            get { return _selectedAccountIndex; }
            set
            {
                // The value is not range-checked. It must be -1 or a valid index, because the
                // notified getters index _accounts directly.
                _selectedAccountIndex = value;
                NotifyUIStatusChanged();
            }
        }

        public bool IsSmartLogin
        {
            get { return _isSmartLogin; }
            // No notification is raised here; NotifyUIStatusChanged includes IsSmartLogin.
            set { _isSmartLogin = value; }
        }

        public bool IsHideSmartLoginConfirm
        {
            get { return _isHideSmartLoginConfirm; }
            set { _isHideSmartLoginConfirm = value; }
        }

        public bool IsPasswordInputEnabled
        {
            // Enabled only when an account is selected and that account has no SessionGuid, that
            // is, it is not logged in.
            get { return _isSelectedAccountNotLogin(); }
        }

        public bool IsLoginButtonEnabled
        {
            get { return _isAccountSelected(); }
        }

        public bool IsSwitchEnabled
        {
            // True when nothing is selected or the selected account is logged out. It is false
            // only when the selected account holds a SessionGuid.
            get { return _isAccountSelected() && _isSelectedAccountNotLogin() || !_isAccountSelected(); }
        }

        public string LoginButtonLabel
        {
            get
            {
                // "Logout" is returned only for a selected account with a session. No selection,
                // or a logged-out selection, gives "Login".
                if (_isAccountSelected())
                {
                    if (_isSelectedAccountNotLogin())
                    {
                        return "Login";
                    }
                    return "Logout";
                }
                return "Login";
            }
        }

        // -----------------------------
        //   Public methods.
        // -----------------------------

        // Loads the stored accounts (the last accounts when none are stored) and the smart login flags.
        public async Task LoadAccountsAndFlags()
        {
            // Invoke(null) turns each continuation object into an F# async, and StartAsTask runs
            // it. Its null arguments are F# None values for task options and the cancellation
            // token.
            Account[] accounts = await FSharpAsync.StartAsTask(new LoginContinuations.LoadAccountsFile(this, _storage).Invoke(null), null, null);
            // An empty accounts result falls back to the last accounts file, and that result is
            // used even if it is also empty.
            if (accounts.Length == 0)
            {
                accounts = await FSharpAsync.StartAsTask(new LoginContinuations.LoadLastAccountsFile(this, _storage).Invoke(null), null, null);
            }
            // The flags are assigned to the fields directly, so no notification fires until
            // SelectedAccountIndex is set at the end.
            _isSmartLogin = await FSharpAsync.StartAsTask(new LoginContinuations.LoadSmartLoginFlag(this, _storage).Invoke(null), null, null);
            _isHideSmartLoginConfirm = await FSharpAsync.StartAsTask(new LoginContinuations.LoadSmartLoginConfirmFlag(this, _storage).Invoke(null), null, null);
            // The existing collection is refilled rather than replaced, so anything bound to
            // Accounts keeps seeing the same instance.
            _accounts.Clear();
            foreach (Account account in accounts)
            {
                _accounts.Add(account);
            }
            // Selects the first account, or -1 when none loaded. The setter then raises
            // NotifyUIStatusChanged, which also publishes the flags loaded above.
            SelectedAccountIndex = accounts.Length > 0 ? 0 : -1;
        }

        // Writes the accounts, encrypted, to the accounts file.
        public Task<bool> WriteAccountsToFile()
        {
            // Copies the collection into an array, serializes it to JSON and encodes it as UTF-8
            // before writing. The returned task is the storage's own write result.
            Account[] accounts = new Account[_accounts.Count];
            _accounts.CopyTo(accounts, 0);
            byte[] bytes = Encoding.UTF8.GetBytes(AccountUtility.accountsToJSONString(accounts));
            return _storage.write(_accountFilePath, bytes, true);
        }

        // Fetches OTP context.
        public Task<Common.EitherDef.Either<CASError.LoginError, CASOTP.OTPContext>> FetchOTPContext()
        {
            // A negative index yields an immediate Left Unknown error instead of an exception. For
            // a selected account, _createOTPContext runs its validation now, before any Task
            // exists, so a failure there is thrown from this call.
            FSharpAsync<Common.EitherDef.Either<CASError.LoginError, CASOTP.OTPContext>> otpContextAsync =
                _selectedAccountIndex >= 0
                    ? _createOTPContext(_accounts[_selectedAccountIndex])
                    : Common.AsyncUtility.immediateAsync(
                        Common.EitherDef.Either<CASError.LoginError, CASOTP.OTPContext>.NewLeft(
                            CASError.LoginError.NewUnknown(FSharpOption<string>.Some("Invalid account index."))));
            return FSharpAsync.StartAsTask(otpContextAsync, null, null);
        }

        // Do login.
        public Task<Common.EitherDef.Either<CASError.LoginError, CASLogin.LoginResult>> DoLogin(
            string password,
            FSharpOption<CASOTP.OTPContext> otpContext,
            string olsonTimeZone,
            string olsonTimeZoneOffset,
            FSharpOption<string> overridingUserID,
            string devRegCode,
            string hostName)
        {
            // Delay defers the continuation's body until StartAsTask starts the workflow. An
            // exception raised inside that body is therefore reported through the returned task
            // rather than thrown from DoLogin.
            FSharpAsync<Common.EitherDef.Either<CASError.LoginError, CASLogin.LoginResult>> loginAsync =
                ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Common.EitherDef.Either<CASError.LoginError, CASLogin.LoginResult>>(
                    new LoginContinuations.LoginWithSelectedAccount(
                        this,
                        password,
                        otpContext,
                        olsonTimeZone,
                        olsonTimeZoneOffset,
                        overridingUserID,
                        devRegCode,
                        hostName));
            return FSharpAsync.StartAsTask(loginAsync, null, null);
        }

        // Do smart login.
        public Task<Common.EitherDef.Either<CASError.LoginError, CASLogin.LoginResult>> DoSmartLogin(
            string smartLoginToken,
            string endPoint,
            string companyID,
            string password,
            string challengeResponse,
            string hash,
            string olsonTimeZone,
            string olsonTimeZoneOffset,
            string devRegCode,
            string hostName)
        {
            // Built the same way as DoLogin's workflow, with every smart login argument handed to
            // the continuation along with this instance.
            FSharpAsync<Common.EitherDef.Either<CASError.LoginError, CASLogin.LoginResult>> smartLoginAsync =
                ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Common.EitherDef.Either<CASError.LoginError, CASLogin.LoginResult>>(
                    new LoginContinuations.SmartLoginCall(
                        this,
                        smartLoginToken,
                        endPoint,
                        companyID,
                        password,
                        challengeResponse,
                        hash,
                        olsonTimeZone,
                        olsonTimeZoneOffset,
                        devRegCode,
                        hostName));
            return FSharpAsync.StartAsTask(smartLoginAsync, null, null);
        }

        // Handles login result.
        public Task<FSharpOption<Common.EitherDef.Either<CASError.LoginError, CASLogin.LoginResult>>> HandleLoginResult(
            CASLogin.LoginResult result,
            Func<CachattoSession, Unit> onSuccess,
            Func<CASPassUpdate.PassUpdateInfo, FSharpOption<string>, Task<CASPassUpdate.PassUpdateParam>> onPassUpdate,
            Func<CASMDMContent.MDMContent, int, Task<bool>> onMDMPolicy,
            Func<int, DateTime, string, Task<bool>> onLaborPolicy,
            Func<int, Task<int>> onDrcResult,
            Func<FSharpOption<byte[]>, Task<string>> onPINsafe)
        {
            FSharpAsync<FSharpOption<Common.EitherDef.Either<CASError.LoginError, CASLogin.LoginResult>>> handling;
            // Success calls onSuccess synchronously with the session and completes with None. Each
            // other case first invokes its UI callback to get a Task, then defers a continuation
            // that awaits that Task together with the case's completionHandler.
            if (result is CASLogin.LoginResult.Success success)
            {
                onSuccess.Invoke(success.session);
                handling = Common.AsyncUtility.immediateAsync(
                    FSharpOption<Common.EitherDef.Either<CASError.LoginError, CASLogin.LoginResult>>.None);
            }
            else if (result is CASLogin.LoginResult.PasswordUpdateRequired passUpdate)
            {
                Task<CASPassUpdate.PassUpdateParam> task = onPassUpdate.Invoke(passUpdate.passUpdateInfo, passUpdate.message);
                handling = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FSharpOption<Common.EitherDef.Either<CASError.LoginError, CASLogin.LoginResult>>>(
                    new LoginContinuations.AwaitPassUpdateParam(passUpdate.completionHandler, task));
            }
            else if (result is CASLogin.LoginResult.ReceivedMDMPolicy mdmPolicy)
            {
                Task<bool> task = onMDMPolicy.Invoke(mdmPolicy.content, mdmPolicy.casVersionNumber);
                handling = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FSharpOption<Common.EitherDef.Either<CASError.LoginError, CASLogin.LoginResult>>>(
                    new LoginContinuations.AwaitEnforceResult(this, mdmPolicy.completionHandler, task));
            }
            else if (result is CASLogin.LoginResult.ReceivedLaborPolicy laborPolicy)
            {
                Task<bool> task = onLaborPolicy.Invoke(laborPolicy.isEmergencyAllowed, laborPolicy.nextAvailTime, laborPolicy.errorCode);
                handling = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FSharpOption<Common.EitherDef.Either<CASError.LoginError, CASLogin.LoginResult>>>(
                    new LoginContinuations.AwaitEmergencyLogin(laborPolicy.completionHandler, task));
            }
            else if (result is CASLogin.LoginResult.DrcResult drcResult)
            {
                Task<int> task = onDrcResult.Invoke(drcResult.result);
                handling = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FSharpOption<Common.EitherDef.Either<CASError.LoginError, CASLogin.LoginResult>>>(
                    new LoginContinuations.AwaitDrcCode(drcResult.completionHandler, task));
            }
            else
            {
                // Any result case other than the five tested above fails this cast with
                // InvalidCastException, thrown synchronously from HandleLoginResult.
                var pinSafe = (CASLogin.LoginResult.PINsafeOTCRequired)result;
                Task<string> task = onPINsafe.Invoke(pinSafe.bitmap);
                handling = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FSharpOption<Common.EitherDef.Either<CASError.LoginError, CASLogin.LoginResult>>>(
                    new LoginContinuations.AwaitPin(pinSafe.completionHandler, task));
            }
            return FSharpAsync.StartAsTask(handling, null, null);
        }

        // Logs out.
        public void DoLogout(CachattoSession session, Account account)
        {
            // An account that is already logged out makes this a no-op, so repeated calls send
            // only one logout request.
            if (account.SessionGuid == null)
            {
                return;
            }
            // The Guid is cleared before the request, so the computed properties treat the account
            // as logged out at once. The logout Task is neither awaited nor observed, and no
            // notification is raised here.
            account.SessionGuid = null;
            FSharpAsync.StartAsTask(CASLogin.logoutAsync(session, _userAgent), null, null);
        }

        // -----------------------------
        //   Internal members for unit testing.
        // -----------------------------

        //-----------------------------------------------------------------
        // Create Uri instance from account access point URL property.
        internal Uri _createAPUri(Account account)
        {
            // The single-argument Uri constructor requires an absolute URI. A null URL throws
            // ArgumentNullException, and a malformed or relative one throws UriFormatException.
            Uri apuri = new Uri(account.AccessPointURL);
            if (apuri == null)
            {
                throw new ArgumentException("Failed to create Uri instance of access point URL.", "account.AccessPointURL");
            }
            return apuri;
        }

        //-----------------------------------------------------------------
        // Generates userID to be given to API.
        // Returns empty string if empty or NULL is given for construction.
        internal string _createUserID(Account account)
        {
            if (account.UserID == null)
            {
                return "";
            }
            return account.UserID;
        }

        //-----------------------------------------------------------------
        // Generates Option<_> from account.CompanyID.
        internal FSharpOption<string> _createCompanyID(Account account)
        {
            // A company ID is sent only for CAP accounts. A VPN account with CompanyID "X" still
            // gives None, as does a CAP account whose CompanyID is null.
            if ((AccessMode)account.AccessMode == AccessMode.CAP && account.CompanyID != null)
            {
                return FSharpOption<string>.Some(account.CompanyID);
            }
            return FSharpOption<string>.None;
        }

        //-----------------------------------------------------------------
        // Returns account.NickName, or empty string if it is NULL.
        internal string _nickName(Account account)
        {
            if (account.NickName == null)
            {
                return "";
            }
            return account.NickName;
        }

        //-----------------------------------------------------------------
        // Generates OTP context.
        internal FSharpAsync<Common.EitherDef.Either<CASError.LoginError, CASOTP.OTPContext>> _createOTPContext(Account account)
        {
            // This method checks if account is valid.
            AccountUtility.checkAccountValidity(account);

            // Validation runs eagerly, when this method is called, and the interface type is
            // always Tablet here.
            return CASOTP.createOTPContextAsync(
                _createAPUri(account),
                AccountUtility.casAccessMode((AccessMode)account.AccessMode),
                CASAccessMode.InterfaceType.Tablet,
                account.UserID,
                _createCompanyID(account),
                _userAgent);
        }

        //-----------------------------------------------------------------
        // Tries to login.
        //-----------------------------------------------------------------
        internal FSharpAsync<Common.EitherDef.Either<CASError.LoginError, CASLogin.LoginResult>> _login(
            Account account,
            string password,
            FSharpOption<CASOTP.OTPContext> otpContext,
            string olsonTimeZone,
            string olsonTimeZoneOffset,
            // `account.UserID` will be used if `overridingUserID` is none.
            FSharpOption<string> overridingUserID,
            string devRegCode,
            string hostName)
        {
            // This method checks if account is valid.
            AccountUtility.checkAccountValidity(account);

            // Raise ArgumentNullException if password is null.
            if (password == null)
            {
                // All argument checks throw at call time, before any async work is created.
                throw new ArgumentNullException("password");
            }

            // Raise ArgumentNullException if olsonTimeZone is null.
            if (olsonTimeZone == null)
            {
                throw new ArgumentNullException("olsonTimeZone");
            }

            // Raise ArgumentNullException if olsonTimeZoneOffset is null.
            if (olsonTimeZoneOffset == null)
            {
                throw new ArgumentNullException("olsonTimeZoneOffset");
            }

            // Get user ID to be used for login.
            string userID;
            // A null F# option is None, so null falls back to account.UserID. Some(null) gives "".
            // This userID feeds only the auth type; the LoginParams user ID field still comes from
            // account.UserID through _createUserID.
            if (overridingUserID != null)
            {
                userID = overridingUserID.Value != null ? overridingUserID.Value : "";
            }
            else
            {
                userID = account.UserID != null ? account.UserID : "";
            }

            // Generate auth type.
            CASAuth.AuthType authType;
            // Fixed, LDAP and RSA pair the user ID with the password. OTP pairs the fetched OTP
            // context with the password and ignores the user ID. Any other value throws
            // ArgumentException.
            switch ((AuthType)account.AuthType)
            {
                case AuthType.Fixed:
                    authType = CASAuth.AuthType.NewFixed(userID, password);
                    break;
                case AuthType.OTP:
                    // OTP accounts need an OTP context, normally obtained through FetchOTPContext,
                    // passed as Some. None arrives here as null and throws.
                    if (otpContext == null)
                    {
                        throw new ArgumentNullException("otpContext");
                    }
                    authType = CASAuth.AuthType.NewOTP(otpContext.Value, password);
                    break;
                case AuthType.LDAP:
                    authType = CASAuth.AuthType.NewLDAP(userID, password);
                    break;
                case AuthType.RSA:
                    authType = CASAuth.AuthType.NewRSA(userID, password);
                    break;
                default:
                    throw new ArgumentException("Invalid auth type.", "account.AuthType");
            }

            // Generate access mode.
            CASAccessMode.AccessModeType accessMode;
            // Only CAP and VPN map to a CAS access mode; any other stored value throws
            // ArgumentException.
            switch ((AccessMode)account.AccessMode)
            {
                case AccessMode.CAP:
                    accessMode = CASAccessMode.AccessModeType.CAP;
                    break;
                case AccessMode.VPN:
                    accessMode = CASAccessMode.AccessModeType.VPN;
                    break;
                default:
                    throw new ArgumentException("Invalid access mode.", "account.AccessMode");
            }

            // Generate LoginParams.
            var loginParam =
                new CASLogin.LoginParams(
                    authType,
                    accessMode,
                    _createAPUri(account),
                    CASAccessMode.InterfaceType.Tablet,
                    _terminalID,
                    devRegCode,
                    _userAgent,
                    _createUserID(account),
                    _createCompanyID(account),
                    _nickName(account),
                    olsonTimeZone,
                    olsonTimeZoneOffset,
                    (
                        _clientType.IsLoginApp
                            ? CASMDMDef.ClientType.NewWindows(CASMDMDef.WindowsClient.LoginApp)
                            : _clientType.IsCSBIOSV4
                                ? CASMDMDef.ClientType.NewIOS(CASMDMDef.IOSClient.CSB)
                                : CASMDMDef.ClientType.NewMac(CASMDMDef.MacClient.CSB)
                    ),
                    _clientVersion,
                    hostName,
                    "",
                    "",
                    "",
                    "");

            // Calls login.
            return CASLogin.loginAsync(loginParam, new LoginContinuations.IgnoreJsonBody());
        }

        //-----------------------------------------------------------------
        internal FSharpAsync<Common.EitherDef.Either<CASError.LoginError, CASLogin.LoginResult>> _smartLogin(
            string smartLoginToken,
            string endPoint,
            string companyID,
            string password,
            string challengeResponse,
            string hash,
            string olsonTimeZone,
            string olsonTimeZoneOffset,
            string devRegCode,
            string hostName)
        {
            // Raise ArgumentNullException if olsonTimeZone is null.
            if (olsonTimeZone == null)
            {
                // Only the time zone arguments are checked. A null or malformed endPoint throws
                // from the Uri constructor below, also before any async work exists.
                throw new ArgumentNullException("olsonTimeZone");
            }

            // Raise ArgumentNullException if olsonTimeZoneOffset is null.
            if (olsonTimeZoneOffset == null)
            {
                throw new ArgumentNullException("olsonTimeZoneOffset");
            }

            // Smart login uses Fixed auth with empty credentials and forces CAP mode. companyID
            // fills the user ID, company ID and nickname slots. The last four strings carry the
            // token, hash, password and challenge response, which _login passes as empty strings.
            // The client type follows the same rule in both methods: LoginApp maps to Windows
            // LoginApp, CSBIOSV4 to iOS CSB, and anything else to Mac CSB.
            var loginParam =
                new CASLogin.LoginParams(
                    CASAuth.AuthType.NewFixed("", ""),
                    CASAccessMode.AccessModeType.CAP,
                    new Uri(endPoint),
                    CASAccessMode.InterfaceType.Tablet,
                    _terminalID,
                    devRegCode,
                    _userAgent,
                    companyID,
                    FSharpOption<string>.Some(companyID),
                    companyID,
                    olsonTimeZone,
                    olsonTimeZoneOffset,
                    (
                        _clientType.IsLoginApp
                            ? CASMDMDef.ClientType.NewWindows(CASMDMDef.WindowsClient.LoginApp)
                            : _clientType.IsCSBIOSV4
                                ? CASMDMDef.ClientType.NewIOS(CASMDMDef.IOSClient.CSB)
                                : CASMDMDef.ClientType.NewMac(CASMDMDef.MacClient.CSB)
                    ),
                    _clientVersion,
                    hostName,
                    smartLoginToken,
                    hash,
                    password,
                    challengeResponse);
            // Smart login uses IgnoreJsonBodyFallback, whereas _login uses IgnoreJsonBody.
            return CASLogin.smartLoginAsync(loginParam, new LoginContinuations.IgnoreJsonBodyFallback());
        }

        //-----------------------------------------------------------------
        internal bool _isAccountSelected()
        {
            // -1 is the only value treated as no selection. Any other index is assumed to be
            // valid.
            return _selectedAccountIndex != -1;
        }

        //-----------------------------------------------------------------
        internal bool _isSelectedAccountNotLogin()
        {
            if (_isAccountSelected())
            {
                // Logged in means a non-null SessionGuid. With no selection the result is false,
                // so password input is disabled.
                return _accounts[_selectedAccountIndex].SessionGuid == null;
            }
            return false;
        }

        // -----------------------------
        //   Internal members.
        // -----------------------------
        internal string _userAgent = "";
        internal string _terminalID = "";
        internal CASMDMDef.ClientVersion _clientVersion = CASMDMDef.ClientVersion.Empty;
        internal ClientType _clientType = ClientType.LoginApp;

        /// <summary>
        /// The instance exposed by Accounts. LoadAccountsAndFlags only clears and refills it and
        /// never replaces it.
        /// </summary>
        internal ObservableCollection<Account> _accounts = new ObservableCollection<Account>();
        /// <summary>
        /// Starts at -1, so before loading nothing is selected, the login button is disabled and
        /// the label reads "Login".
        /// </summary>
        internal int _selectedAccountIndex = -1;
        internal bool _isSmartLogin = false;
        internal bool _isHideSmartLoginConfirm = false;
        internal string _accountFilePath = null;
        internal string _lastAccountFilePath = null;
        internal string _smartLoginFilePath = null;
        internal string _smartLoginConfirmFilePath = null;
        /// <summary>
        /// Storage read by the load continuations and written by WriteAccountsToFile.
        /// </summary>
        internal ISimpleEncryptedStorage _storage;
    }
}
