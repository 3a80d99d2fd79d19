/*
 * Converts accounts to and from JSON text, checks that an account's fields fit the known access
 * modes and auth types, and maps the local access mode onto the CAS type. Serializing builds one
 * JSON record per account. Parsing goes the other way. The text is parsed lazily through
 * ParseJsonThunk so the parse runs inside Common.Misc.tryOption. Each record element becomes an
 * Account by folding its properties through AccountFieldSetter, and NonNullAccountFilter drops
 * elements that are not records.
 */
namespace Login.ViewModel {
  using Common;
  using Common.IoC;
  using Common.ViewModel;
  using FSharp.Data;
  using Microsoft.FSharp.Collections;
  using Microsoft.FSharp.Core;
  using System;
  using System.Diagnostics.CodeAnalysis;
  using Unit = Microsoft.FSharp.Core.Unit;

  [CompilationMapping(SourceConstructFlags.Module)]
  public static class AccountUtility {
    /// <summary>
    /// Any value outside the two named members, such as (AccessMode)5, falls to the default branch
    /// and maps to CAP instead of throwing.
    /// </summary>
    public static CASAccessMode.AccessModeType casAccessMode(AccessMode value) {
      switch (value) {
        case AccessMode.CAP:
          return CASAccessMode.AccessModeType.CAP;

        case AccessMode.VPN:
          return CASAccessMode.AccessModeType.VPN;

        default:
          return CASAccessMode.AccessModeType.CAP;
      }
    }

    /// <summary>
    /// Checks run in a fixed order, so the first failure is the one reported: access mode, then
    /// access point URL, then auth type with its dependent fields. The method returns normally only
    /// when all of them pass.
    /// </summary>
    public static void checkAccountValidity(Account account) {
      // AccessMode is stored as an int, so nothing stops a value such as 2 from reaching this
      // point; it is rejected here.
      if (account.AccessMode == (int)AccessMode.CAP || account.AccessMode == (int)AccessMode.VPN) {
        // Valid access mode.
      } else {
        throw new ArgumentException("Invalid access mode.", "account.AccessMode");
      }

      // The Uri constructor throws on a null, malformed or relative string, so a bad URL surfaces
      // as that exception.
      Uri uri = new Uri(account.AccessPointURL);
      if (uri == null) {
        throw new ArgumentException("Invalid access point URL.", "account.AccessPointURL");
      }

      // Every known auth type shares the same field rules, and any other number, such as 4, is
      // rejected.
      switch (account.AuthType) {
        case (int)AuthType.Fixed:
        case (int)AuthType.OTP:
        case (int)AuthType.LDAP:
        case (int)AuthType.RSA:
          // An ID made only of whitespace, such as "  ", counts as missing.
          if (String.IsNullOrWhiteSpace(account.UserID)) {
            throw new ArgumentNullException("account.UserID");
          }

          // Only CAP accounts need a company, and only null is tested. An empty CompanyID passes,
          // and VPN accounts may have none.
          if (account.AccessMode == (int)AccessMode.CAP && account.CompanyID == null) {
            throw new ArgumentNullException("account.CompanyID");
          }

          break;

        default:
          throw new ArgumentException("Invalid auth type.", "account.AuthType");
      }
    }

    /// <summary>
    /// Writes the six persisted fields as a JSON record, with the two enum fields as numbers;
    /// TempUserID itself is never written.
    /// </summary>
    internal static JsonValue ToJsonValue(Account a) {
      if (String.IsNullOrEmpty(a.TempUserID)) {
        return JsonValue.NewRecord(new[] {
          new System.Tuple<string, JsonValue>("AccessMode", JsonValue.NewNumber(System.Convert.ToDecimal(a.AccessMode))),
          new System.Tuple<string, JsonValue>("AccessPointURL", JsonValue.NewString(a.AccessPointURL)),
          new System.Tuple<string, JsonValue>("AuthType", JsonValue.NewNumber(System.Convert.ToDecimal(a.AuthType))),
          new System.Tuple<string, JsonValue>("NickName", JsonValue.NewString(a.NickName)),
          new System.Tuple<string, JsonValue>("UserID", JsonValue.NewString(a.UserID)),
          new System.Tuple<string, JsonValue>("CompanyID", JsonValue.NewString(a.CompanyID))
        });
      } else {
        // When a temporary user ID is set, UserID is written as an empty string. An account with
        // TempUserID "t" and UserID "u" therefore serializes UserID as "".
        return JsonValue.NewRecord(new[] {
          new System.Tuple<string, JsonValue>("AccessMode", JsonValue.NewNumber(System.Convert.ToDecimal(a.AccessMode))),
          new System.Tuple<string, JsonValue>("AccessPointURL", JsonValue.NewString(a.AccessPointURL)),
          new System.Tuple<string, JsonValue>("AuthType", JsonValue.NewNumber(System.Convert.ToDecimal(a.AuthType))),
          new System.Tuple<string, JsonValue>("NickName", JsonValue.NewString(a.NickName)),
          new System.Tuple<string, JsonValue>("UserID", JsonValue.NewString("")),
          new System.Tuple<string, JsonValue>("CompanyID", JsonValue.NewString(a.CompanyID))
        });
      }
    }

    /// <summary>
    /// A null array throws. Otherwise each account gives one record, in input order, and an empty
    /// input gives a JSON array with no elements.
    /// </summary>
    public static string accountsToJSONString(Account[] accounts) {
      if (accounts == null) {
        throw new ArgumentNullException("array");
      }
      JsonValue[] array = new JsonValue[accounts.Length];
      for (int i = 0; i < accounts.Length; i++) {
        array[i] = ToJsonValue(accounts[i]);
      }
      return JsonValue.NewArray(array).ToString();
    }

    /// <summary>
    /// Builds a fresh Account from the record's properties in their order. A repeated property name
    /// overwrites the earlier value, and names or value kinds it does not recognize are skipped.
    /// Non-record JSON gives None, which is null at runtime.
    /// </summary>
    internal static FSharpOption<Account> TryParseAccount(JsonValue elem) {
      if (elem.Tag == JsonValue.Tags.Record) {
        JsonValue.Record record = (JsonValue.Record)elem;
        FSharpFunc<Account, FSharpFunc<System.Tuple<string, JsonValue>, Account>> folder = new AccountFieldSetter();
        return FSharpOption<Account>.Some(Microsoft.FSharp.Collections.ArrayModule.Fold<System.Tuple<string, JsonValue>, Account>(folder, new Account(), record.properties));
      } else {
        return null;
      }
    }

    /// <summary>
    /// When tryOption yields None, or the top level is not an array, the result is an empty array.
    /// Array elements that are not records are dropped, so [1, {"NickName":"a"}] yields one
    /// account.
    /// </summary>
    public static Account[] jsonStringToAccounts(string json) {
      FSharpOption<JsonValue> parsedJson = Common.Misc.tryOption<JsonValue>(new ParseJsonThunk(json));
      if (parsedJson != null) {
        JsonValue jsonValue = parsedJson.Value;
        if (jsonValue.Tag == JsonValue.Tags.Array) {
          JsonValue[] elements = ((JsonValue.Array)jsonValue).elements;
          if (elements == null) {
            throw new ArgumentNullException("array");
          }
          FSharpOption<Account>[] parsed = new FSharpOption<Account>[elements.Length];
          for (int i = 0; i < elements.Length; i++) {
            parsed[i] = TryParseAccount(elements[i]);
          }
          // Keeps only the Some results, and the surviving accounts keep their input order.
          FSharpOption<Account>[] validAccounts = Microsoft.FSharp.Collections.ArrayModule.Filter<FSharpOption<Account>>(new NonNullAccountFilter(), parsed);
          if (validAccounts == null) {
            throw new ArgumentNullException("array");
          }
          Account[] accounts = new Account[validAccounts.Length];
          for (int i = 0; i < validAccounts.Length; i++) {
            accounts[i] = validAccounts[i].Value;
          }
          return accounts;
        } else {
          return new Account[0];
        }
      } else {
        return new Account[0];
      }
    }

    /// <summary>
    /// Filter predicate: None is null at runtime, so a null check separates records from non-record
    /// elements.
    /// </summary>
    internal class NonNullAccountFilter : FSharpFunc<FSharpOption<Account>, bool> {
      internal NonNullAccountFilter() : base() {
      }

      public override bool Invoke(FSharpOption<Account> option) {
        return option != null;
      }
    }

    /// <summary>
    /// Holds the text so that JsonValue.Parse runs only when tryOption invokes the thunk.
    /// </summary>
    internal class ParseJsonThunk : FSharpFunc<Unit, JsonValue> {
      internal string json;

      internal ParseJsonThunk(string json) : base() {
        this.json = json;
      }

      public override JsonValue Invoke(Unit unitVar0) {
        return JsonValue.Parse(json);
      }
    }

    /// <summary>
    /// Fold step: it mutates and returns the same Account, so each property updates the one
    /// instance carried through the fold.
    /// </summary>
    internal class AccountFieldSetter : OptimizedClosures.FSharpFunc<Account, System.Tuple<string, JsonValue>, Account> {
      internal AccountFieldSetter() : base() {
      }

      public override Account Invoke(Account account, System.Tuple<string, JsonValue> property) {
        string name = property.Item1;
        JsonValue value = property.Item2;
        if (value.Tag == JsonValue.Tags.Number && String.Equals(name, "AccessMode")) {
          // The decimal is truncated toward zero, so 1.9 becomes 1. A number outside the int range
          // makes the cast throw an OverflowException out of the parse.
          account.AccessMode = (int)((JsonValue.Number)value).Item;
        } else if (value.Tag == JsonValue.Tags.String && String.Equals(name, "AccessPointURL")) {
          account.AccessPointURL = ((JsonValue.String)value).Item;
        } else if (value.Tag == JsonValue.Tags.Number && String.Equals(name, "AuthType")) {
          account.AuthType = (int)((JsonValue.Number)value).Item;
        } else if (value.Tag == JsonValue.Tags.String && String.Equals(name, "NickName")) {
          account.NickName = ((JsonValue.String)value).Item;
        } else if (value.Tag == JsonValue.Tags.String && String.Equals(name, "UserID")) {
          account.UserID = ((JsonValue.String)value).Item;
        } else if (value.Tag == JsonValue.Tags.String && String.Equals(name, "CompanyID")) {
          account.CompanyID = ((JsonValue.String)value).Item;
        }
        return account;
      }
    }
  }
}
