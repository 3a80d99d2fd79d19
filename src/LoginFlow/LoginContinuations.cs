/*
 * Builds the F# async steps of the login flow as C# subclasses of FSharpFunc, each holding what it
 * captures in public fields and doing its work in Invoke. The loaders read an encrypted file
 * through ISimpleEncryptedStorage, await the returned Task and bind the optional bytes to a
 * parser, which yields an empty array or false when nothing is stored. The login starters pass
 * their captured arguments to the view model's _login or _smartLogin. Each Await class waits on a
 * Task for one value (password update parameters, an enforcement flag, an emergency login flag, a
 * DRC code or a PIN), feeds it to a completion handler and wraps the resulting Either in Some;
 * only the enforcement chain also writes the accounts file before returning.
 */
using System;
using System.Threading.Tasks;
using Common;
using Common.IoC.Storage;
using Login.ViewModel;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using LoginEither = Common.EitherDef.Either<Login.CASError.LoginError, Login.CASLogin.LoginResult>;
using LoginOutcome = Microsoft.FSharp.Core.FSharpOption<Common.EitherDef.Either<Login.CASError.LoginError, Login.CASLogin.LoginResult>>;

namespace LoginFlow
{
    /// <summary>
    /// Groups the closure classes; every member is a nested type, and callers create an instance
    /// and invoke it to get an FSharpAsync.
    /// </summary>
    internal static class LoginContinuations
    {
        /// <summary>
        /// Turns the stored contents of the accounts file into accounts by decoding the bytes as
        /// UTF-8 and passing the text to AccountUtility.jsonStringToAccounts.
        /// </summary>
        internal class AccountsParser : FSharpFunc<FSharpOption<byte[]>, FSharpAsync<Account[]>>
        {
            internal AccountsParser()
            {
            }

            public override FSharpAsync<Account[]> Invoke(FSharpOption<byte[]> storedBytes)
            {
                // F# represents None as null in C#, so this check separates a missing file (None)
                // from stored bytes (Some); Some of an empty byte array still goes down the
                // decoding path.
                if (storedBytes != null)
                {
                    string json = StringUtility.utf8BytesToString(storedBytes.Value);
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(AccountUtility.jsonStringToAccounts(json));
                }
                // With no stored file the result is a fresh zero-length array rather than null, so
                // callers can take Length or iterate it without a null check.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(new Account[0]);
            }
        }

        /// <summary>
        /// Reads the file at the view model's _accountFilePath and parses it into accounts; self
        /// and storage must be set before Invoke runs.
        /// </summary>
        internal class LoadAccountsFile : FSharpFunc<Unit, FSharpAsync<Account[]>>
        {
            public LoginViewModel self;
            public ISimpleEncryptedStorage storage;

            internal LoadAccountsFile(LoginViewModel self, ISimpleEncryptedStorage storage)
            {
                this.self = self;
                this.storage = storage;
            }

            public override FSharpAsync<Account[]> Invoke(Unit unitVar)
            {
                // storage.read is called while Invoke itself runs, so the read Task is already
                // under way when the async is returned; Bind only delays the parsing until that
                // Task has completed.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(
                    FSharpAsync.AwaitTask(storage.read(self._accountFilePath, true)),
                    new AccountsParser());
            }
        }

        /// <summary>
        /// Uses the same decoding as AccountsParser: UTF-8 bytes to JSON to accounts, and an empty
        /// array when the stored value is None.
        /// </summary>
        internal class LastAccountsParser : FSharpFunc<FSharpOption<byte[]>, FSharpAsync<Account[]>>
        {
            internal LastAccountsParser()
            {
            }

            public override FSharpAsync<Account[]> Invoke(FSharpOption<byte[]> storedBytes)
            {
                if (storedBytes != null)
                {
                    string json = StringUtility.utf8BytesToString(storedBytes.Value);
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(AccountUtility.jsonStringToAccounts(json));
                }
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(new Account[0]);
            }
        }

        /// <summary>
        /// Same pattern as LoadAccountsFile, but reads the file at _lastAccountFilePath and parses
        /// it with LastAccountsParser.
        /// </summary>
        internal class LoadLastAccountsFile : FSharpFunc<Unit, FSharpAsync<Account[]>>
        {
            public LoginViewModel self;
            public ISimpleEncryptedStorage storage;

            internal LoadLastAccountsFile(LoginViewModel self, ISimpleEncryptedStorage storage)
            {
                this.self = self;
                this.storage = storage;
            }

            public override FSharpAsync<Account[]> Invoke(Unit unitVar)
            {
                // As in the other loaders, the read starts when Invoke is called; only the parse
                // waits for it to finish.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(
                    FSharpAsync.AwaitTask(storage.read(self._lastAccountFilePath, true)),
                    new LastAccountsParser());
            }
        }

        /// <summary>
        /// Reads a stored flag from the first byte alone; Convert.ToBoolean on a byte gives true
        /// for any nonzero value, so [0x00] gives false and [0x01] or [0x02, 0x00] gives true.
        /// </summary>
        internal class SmartLoginFlagParser : FSharpFunc<FSharpOption<byte[]>, FSharpAsync<bool>>
        {
            internal SmartLoginFlagParser()
            {
            }

            public override FSharpAsync<bool> Invoke(FSharpOption<byte[]> storedBytes)
            {
                if (storedBytes != null)
                {
                    // Bytes after index 0 are ignored; Some of an empty array makes bytes[0] throw
                    // IndexOutOfRangeException, and the async then fails instead of returning
                    // false.
                    byte[] bytes = storedBytes.Value;
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(Convert.ToBoolean(bytes[0]));
                }
                // A missing file reads as false, so an absent setting counts as turned off.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(false);
            }
        }

        /// <summary>
        /// Loads the flag stored at _smartLoginFilePath, parsing it with SmartLoginFlagParser.
        /// </summary>
        internal class LoadSmartLoginFlag : FSharpFunc<Unit, FSharpAsync<bool>>
        {
            public LoginViewModel self;
            public ISimpleEncryptedStorage storage;

            internal LoadSmartLoginFlag(LoginViewModel self, ISimpleEncryptedStorage storage)
            {
                this.self = self;
                this.storage = storage;
            }

            public override FSharpAsync<bool> Invoke(Unit unitVar)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(
                    FSharpAsync.AwaitTask(storage.read(self._smartLoginFilePath, true)),
                    new SmartLoginFlagParser());
            }
        }

        /// <summary>
        /// Applies the same first-byte rule as SmartLoginFlagParser: None or a zero first byte
        /// gives false, any other first byte gives true.
        /// </summary>
        internal class SmartLoginConfirmParser : FSharpFunc<FSharpOption<byte[]>, FSharpAsync<bool>>
        {
            internal SmartLoginConfirmParser()
            {
            }

            public override FSharpAsync<bool> Invoke(FSharpOption<byte[]> storedBytes)
            {
                if (storedBytes != null)
                {
                    byte[] bytes = storedBytes.Value;
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(Convert.ToBoolean(bytes[0]));
                }
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(false);
            }
        }

        /// <summary>
        /// Loads the flag stored at _smartLoginConfirmFilePath through SmartLoginConfirmParser; the
        /// read starts at Invoke and the parse runs once it completes.
        /// </summary>
        internal class LoadSmartLoginConfirmFlag : FSharpFunc<Unit, FSharpAsync<bool>>
        {
            public LoginViewModel self;
            public ISimpleEncryptedStorage storage;

            internal LoadSmartLoginConfirmFlag(LoginViewModel self, ISimpleEncryptedStorage storage)
            {
                this.self = self;
                this.storage = storage;
            }

            public override FSharpAsync<bool> Invoke(Unit unitVar)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(
                    FSharpAsync.AwaitTask(storage.read(self._smartLoginConfirmFilePath, true)),
                    new SmartLoginConfirmParser());
            }
        }

        /// <summary>
        /// Starts a login with the account the view model has selected, forwarding the password,
        /// OTP context, time zone, user override, device code and host name unchanged.
        /// </summary>
        internal class LoginWithSelectedAccount : FSharpFunc<Unit, FSharpAsync<LoginEither>>
        {
            public LoginViewModel self;
            public string password;
            public FSharpOption<Login.CASOTP.OTPContext> otpContext;
            public string olsonTimeZone;
            public string olsonTimeZoneOffset;
            public FSharpOption<string> overridingUserID;
            public string devRegCode;
            public string hostName;

            internal LoginWithSelectedAccount(LoginViewModel self, string password, FSharpOption<Login.CASOTP.OTPContext> otpContext, string olsonTimeZone, string olsonTimeZoneOffset, FSharpOption<string> overridingUserID, string devRegCode, string hostName)
            {
                this.self = self;
                this.password = password;
                this.otpContext = otpContext;
                this.olsonTimeZone = olsonTimeZone;
                this.olsonTimeZoneOffset = olsonTimeZoneOffset;
                this.overridingUserID = overridingUserID;
                this.devRegCode = devRegCode;
                this.hostName = hostName;
            }

            public override FSharpAsync<LoginEither> Invoke(Unit unitVar)
            {
                // The selection index is read when Invoke runs, not when the closure is built, so
                // a selection made in between is the one used; a negative value such as -1
                // short-circuits to a Left holding an Unknown error and _login is never called.
                if (self._selectedAccountIndex < 0)
                {
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(
                        LoginEither.NewLeft(Login.CASError.LoginError.NewUnknown(FSharpOption<string>.Some("Invalid account index."))));
                }
                // Only negative indices are handled above; any index of zero or more is used
                // directly on _accounts.
                Account account = self._accounts[self._selectedAccountIndex];
                // The async returned by _login becomes the result as is, so the Left or Right it
                // produces reaches the caller without wrapping.
                return self._login(account, password, otpContext, olsonTimeZone, olsonTimeZoneOffset, overridingUserID, devRegCode, hostName);
            }
        }

        /// <summary>
        /// Defers a smart login: nothing happens until Invoke is called with unit, and then every
        /// captured value goes unchanged to the view model's _smartLogin.
        /// </summary>
        internal class SmartLoginCall : FSharpFunc<Unit, FSharpAsync<LoginEither>>
        {
            public LoginViewModel self;
            public string smartLoginToken;
            public string endPoint;
            public string companyID;
            public string password;
            public string challengeResponse;
            public string hash;
            public string olsonTimeZone;
            public string olsonTimeZoneOffset;
            public string devRegCode;
            public string hostName;

            internal SmartLoginCall(LoginViewModel self, string smartLoginToken, string endPoint, string companyID, string password, string challengeResponse, string hash, string olsonTimeZone, string olsonTimeZoneOffset, string devRegCode, string hostName)
            {
                this.self = self;
                this.smartLoginToken = smartLoginToken;
                this.endPoint = endPoint;
                this.companyID = companyID;
                this.password = password;
                this.challengeResponse = challengeResponse;
                this.hash = hash;
                this.olsonTimeZone = olsonTimeZone;
                this.olsonTimeZoneOffset = olsonTimeZoneOffset;
                this.devRegCode = devRegCode;
                this.hostName = hostName;
            }

            public override FSharpAsync<LoginEither> Invoke(Unit unitVar)
            {
                return self._smartLogin(smartLoginToken, endPoint, companyID, password, challengeResponse, hash, olsonTimeZone, olsonTimeZoneOffset, devRegCode, hostName);
            }
        }

        /// <summary>
        /// Lifts a finished login Either into Some so it matches the option-typed result of the
        /// password update chain; it never produces None.
        /// </summary>
        internal class WrapResultOption : FSharpFunc<LoginEither, FSharpAsync<LoginOutcome>>
        {
            internal WrapResultOption()
            {
            }

            public override FSharpAsync<LoginOutcome> Invoke(LoginEither result)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(LoginOutcome.Some(result));
            }
        }

        /// <summary>
        /// Second step of the password update chain: receives the awaited PassUpdateParam, runs the
        /// completion handler on it and wraps the handler's Either in Some.
        /// </summary>
        internal class PassUpdateHandler : FSharpFunc<Login.CASPassUpdate.PassUpdateParam, FSharpAsync<LoginOutcome>>
        {
            public FSharpFunc<Login.CASPassUpdate.PassUpdateParam, FSharpAsync<LoginEither>> completionHandler;

            internal PassUpdateHandler(FSharpFunc<Login.CASPassUpdate.PassUpdateParam, FSharpAsync<LoginEither>> completionHandler)
            {
                this.completionHandler = completionHandler;
            }

            public override FSharpAsync<LoginOutcome> Invoke(Login.CASPassUpdate.PassUpdateParam updateParam)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(completionHandler.Invoke(updateParam), new WrapResultOption());
            }
        }

        /// <summary>
        /// Entry point of the password update chain: waits for the update parameters to arrive,
        /// then hands them to PassUpdateHandler.
        /// </summary>
        internal class AwaitPassUpdateParam : FSharpFunc<Unit, FSharpAsync<LoginOutcome>>
        {
            public FSharpFunc<Login.CASPassUpdate.PassUpdateParam, FSharpAsync<LoginEither>> completionHandler;
            public Task<Login.CASPassUpdate.PassUpdateParam> updateParamTask;

            internal AwaitPassUpdateParam(FSharpFunc<Login.CASPassUpdate.PassUpdateParam, FSharpAsync<LoginEither>> completionHandler, Task<Login.CASPassUpdate.PassUpdateParam> updateParamTask)
            {
                this.completionHandler = completionHandler;
                this.updateParamTask = updateParamTask;
            }

            public override FSharpAsync<LoginOutcome> Invoke(Unit unitVar)
            {
                // The Task is created by the caller and may already be running or finished;
                // AwaitTask only waits for it, and if it faults the exception surfaces from this
                // async.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(FSharpAsync.AwaitTask(updateParamTask), new PassUpdateHandler(completionHandler));
            }
        }

        /// <summary>
        /// Returns the login result captured at construction and ignores the boolean it receives,
        /// so a false result from writing the accounts file still yields Some(result).
        /// </summary>
        internal class ReturnStoredResult : FSharpFunc<bool, FSharpAsync<LoginOutcome>>
        {
            public LoginEither result;

            internal ReturnStoredResult(LoginEither result)
            {
                this.result = result;
            }

            public override FSharpAsync<LoginOutcome> Invoke(bool written)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(LoginOutcome.Some(result));
            }
        }

        /// <summary>
        /// Saves the accounts to file after the enforcement handler has produced its login result,
        /// then passes that result on through ReturnStoredResult.
        /// </summary>
        internal class WriteAccountsThenContinue : FSharpFunc<LoginEither, FSharpAsync<LoginOutcome>>
        {
            public LoginViewModel self;

            internal WriteAccountsThenContinue(LoginViewModel self)
            {
                this.self = self;
            }

            public override FSharpAsync<LoginOutcome> Invoke(LoginEither result)
            {
                // This Invoke runs only as the continuation of the completion handler, so
                // WriteAccountsToFile starts after the handler has finished and writes the account
                // state as the handler left it.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(FSharpAsync.AwaitTask(self.WriteAccountsToFile()), new ReturnStoredResult(result));
            }
        }

        /// <summary>
        /// Middle step of the enforcement chain: runs the completion handler with the awaited flag,
        /// then binds to WriteAccountsThenContinue so the accounts are saved before the result is
        /// returned.
        /// </summary>
        internal class EnforceResultContinuation : FSharpFunc<bool, FSharpAsync<LoginOutcome>>
        {
            public LoginViewModel self;
            public FSharpFunc<bool, FSharpAsync<LoginEither>> completionHandler;

            internal EnforceResultContinuation(LoginViewModel self, FSharpFunc<bool, FSharpAsync<LoginEither>> completionHandler)
            {
                this.self = self;
                this.completionHandler = completionHandler;
            }

            public override FSharpAsync<LoginOutcome> Invoke(bool enforceResult)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(completionHandler.Invoke(enforceResult), new WriteAccountsThenContinue(self));
            }
        }

        /// <summary>
        /// Entry point of the enforcement chain: waits for the boolean enforcement result, then
        /// runs the handler and the file write in that order.
        /// </summary>
        internal class AwaitEnforceResult : FSharpFunc<Unit, FSharpAsync<LoginOutcome>>
        {
            public LoginViewModel self;
            public FSharpFunc<bool, FSharpAsync<LoginEither>> completionHandler;
            public Task<bool> enforceResultTask;

            internal AwaitEnforceResult(LoginViewModel self, FSharpFunc<bool, FSharpAsync<LoginEither>> completionHandler, Task<bool> enforceResultTask)
            {
                this.self = self;
                this.completionHandler = completionHandler;
                this.enforceResultTask = enforceResultTask;
            }

            public override FSharpAsync<LoginOutcome> Invoke(Unit unitVar)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(FSharpAsync.AwaitTask(enforceResultTask), new EnforceResultContinuation(self, completionHandler));
            }
        }

        /// <summary>
        /// Same wrapping as WrapResultOption, used by the emergency login chain.
        /// </summary>
        internal class WrapResultSome : FSharpFunc<LoginEither, FSharpAsync<LoginOutcome>>
        {
            internal WrapResultSome()
            {
            }

            public override FSharpAsync<LoginOutcome> Invoke(LoginEither result)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(LoginOutcome.Some(result));
            }
        }

        /// <summary>
        /// Passes the awaited emergency login flag to the completion handler and wraps its Either
        /// in Some; unlike the enforcement chain, it writes nothing to storage.
        /// </summary>
        internal class CompletionBoolContinuation : FSharpFunc<bool, FSharpAsync<LoginOutcome>>
        {
            public FSharpFunc<bool, FSharpAsync<LoginEither>> completionHandler;

            internal CompletionBoolContinuation(FSharpFunc<bool, FSharpAsync<LoginEither>> completionHandler)
            {
                this.completionHandler = completionHandler;
            }

            public override FSharpAsync<LoginOutcome> Invoke(bool emergencyLogin)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(completionHandler.Invoke(emergencyLogin), new WrapResultSome());
            }
        }

        /// <summary>
        /// Entry point of the emergency login chain: waits on the supplied boolean Task, then
        /// continues through CompletionBoolContinuation.
        /// </summary>
        internal class AwaitEmergencyLogin : FSharpFunc<Unit, FSharpAsync<LoginOutcome>>
        {
            public FSharpFunc<bool, FSharpAsync<LoginEither>> completionHandler;
            public Task<bool> emergencyLoginTask;

            internal AwaitEmergencyLogin(FSharpFunc<bool, FSharpAsync<LoginEither>> completionHandler, Task<bool> emergencyLoginTask)
            {
                this.completionHandler = completionHandler;
                this.emergencyLoginTask = emergencyLoginTask;
            }

            public override FSharpAsync<LoginOutcome> Invoke(Unit unitVar)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(FSharpAsync.AwaitTask(emergencyLoginTask), new CompletionBoolContinuation(completionHandler));
            }
        }

        /// <summary>
        /// Same wrapping as WrapResultOption, used by the DRC code chain.
        /// </summary>
        internal class WrapLoginResultOption : FSharpFunc<LoginEither, FSharpAsync<LoginOutcome>>
        {
            internal WrapLoginResultOption()
            {
            }

            public override FSharpAsync<LoginOutcome> Invoke(LoginEither result)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(LoginOutcome.Some(result));
            }
        }

        /// <summary>
        /// Passes the awaited integer code to the completion handler unchanged, with no range check
        /// here, and wraps the handler's Either in Some.
        /// </summary>
        internal class DrcCodeContinuation : FSharpFunc<int, FSharpAsync<LoginOutcome>>
        {
            public FSharpFunc<int, FSharpAsync<LoginEither>> completionHandler;

            internal DrcCodeContinuation(FSharpFunc<int, FSharpAsync<LoginEither>> completionHandler)
            {
                this.completionHandler = completionHandler;
            }

            public override FSharpAsync<LoginOutcome> Invoke(int drcCode)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(completionHandler.Invoke(drcCode), new WrapLoginResultOption());
            }
        }

        /// <summary>
        /// Entry point of the DRC code chain: waits on the integer Task, then continues through
        /// DrcCodeContinuation.
        /// </summary>
        internal class AwaitDrcCode : FSharpFunc<Unit, FSharpAsync<LoginOutcome>>
        {
            public FSharpFunc<int, FSharpAsync<LoginEither>> completionHandler;
            public Task<int> drcCodeTask;

            internal AwaitDrcCode(FSharpFunc<int, FSharpAsync<LoginEither>> completionHandler, Task<int> drcCodeTask)
            {
                this.completionHandler = completionHandler;
                this.drcCodeTask = drcCodeTask;
            }

            public override FSharpAsync<LoginOutcome> Invoke(Unit unitVar)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(FSharpAsync.AwaitTask(drcCodeTask), new DrcCodeContinuation(completionHandler));
            }
        }

        /// <summary>
        /// Same wrapping as WrapResultOption, used by the PIN chain.
        /// </summary>
        internal class WrapLoginResult : FSharpFunc<LoginEither, FSharpAsync<LoginOutcome>>
        {
            internal WrapLoginResult()
            {
            }

            public override FSharpAsync<LoginOutcome> Invoke(LoginEither result)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(LoginOutcome.Some(result));
            }
        }

        /// <summary>
        /// Passes the awaited PIN string to the completion handler exactly as received, null or
        /// empty included, and wraps the handler's Either in Some.
        /// </summary>
        internal class PinContinuation : FSharpFunc<string, FSharpAsync<LoginOutcome>>
        {
            public FSharpFunc<string, FSharpAsync<LoginEither>> completionHandler;

            internal PinContinuation(FSharpFunc<string, FSharpAsync<LoginEither>> completionHandler)
            {
                this.completionHandler = completionHandler;
            }

            public override FSharpAsync<LoginOutcome> Invoke(string pin)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(completionHandler.Invoke(pin), new WrapLoginResult());
            }
        }

        /// <summary>
        /// Entry point of the PIN chain: waits for the PIN Task to complete, then continues through
        /// PinContinuation.
        /// </summary>
        internal class AwaitPin : FSharpFunc<Unit, FSharpAsync<LoginOutcome>>
        {
            public FSharpFunc<string, FSharpAsync<LoginEither>> completionHandler;
            public Task<string> pinTask;

            internal AwaitPin(FSharpFunc<string, FSharpAsync<LoginEither>> completionHandler, Task<string> pinTask)
            {
                this.completionHandler = completionHandler;
                this.pinTask = pinTask;
            }

            public override FSharpAsync<LoginOutcome> Invoke(Unit unitVar)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(FSharpAsync.AwaitTask(pinTask), new PinContinuation(completionHandler));
            }
        }

        /// <summary>
        /// A callback that takes a JSON body and throws it away.
        /// </summary>
        internal class IgnoreJsonBody : FSharpFunc<string, Unit>
        {
            internal IgnoreJsonBody()
            {
            }

            public override Unit Invoke(string jsonBody)
            {
                // F# represents unit as null in C#, so returning null is the unit result and
                // nothing is done with the body.
                return null;
            }
        }

        /// <summary>
        /// Behaves the same as IgnoreJsonBody: it accepts the body and returns unit as null.
        /// </summary>
        internal class IgnoreJsonBodyFallback : FSharpFunc<string, Unit>
        {
            internal IgnoreJsonBodyFallback()
            {
            }

            public override Unit Invoke(string jsonBody)
            {
                return null;
            }
        }
    }
}
