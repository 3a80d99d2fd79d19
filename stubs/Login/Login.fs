// Stand-in for the maker's CAS client library `Login` (no registry serves it): the types and
// functions that src/ calls. Each function talks JSON over HTTP to the access point it is given
// (the stand-in server is stubs/CasServer) and turns the reply into the result src/ expects.
namespace Login

open System
open FSharp.Data
open FSharp.Data.JsonExtensions
open Common.EitherDef

type CachattoSession = { accessPoint: Uri; sessionID: Guid }

module CASError =
    type LoginError = Unknown of string option

module CASAccessMode =
    type AccessModeType =
        | CAP
        | VPN

    type InterfaceType = Tablet

module internal CASHttp =
    let fields (pairs: (string * string) list) =
        pairs |> List.map (fun (name, value) -> name, JsonValue.String value)

    // POSTs the fields as a JSON record; a reply with "error", a failed request or a reply
    // that is no JSON gives Left, else onReply turns the reply into the result.
    let request (uri: Uri) (body: (string * JsonValue) list) (onBody: string -> unit) onReply =
        async {
            try
                let! text =
                    Http.AsyncRequestString(
                        uri.AbsoluteUri,
                        httpMethod = "POST",
                        body = TextRequest((JsonValue.Record(Array.ofList body)).ToString()),
                        silentHttpErrors = true
                    )
                onBody text
                let reply = JsonValue.Parse text
                match reply.TryGetProperty "error" with
                | Some message -> return Left(CASError.Unknown(Some(message.AsString())))
                | None -> return onReply reply
            with e ->
                return Left(CASError.Unknown(Some e.Message))
        }

module CASOTP =
    type OTPContext = { contextID: string }

    let createOTPContextAsync
        (uri: Uri)
        (accessMode: CASAccessMode.AccessModeType)
        (interfaceType: CASAccessMode.InterfaceType)
        (userID: string)
        (companyID: string option)
        (userAgent: string)
        =
        let body =
            CASHttp.fields
                [ "accessMode", string accessMode
                  "interfaceType", string interfaceType
                  "userID", userID
                  "companyID", defaultArg companyID ""
                  "userAgent", userAgent ]
        CASHttp.request (Uri(uri, "otp")) body ignore (fun reply -> Right { contextID = reply?contextID.AsString() })

module CASAuth =
    type AuthType =
        | Fixed of userID: string * password: string
        | OTP of context: CASOTP.OTPContext * code: string
        | LDAP of userID: string * password: string
        | RSA of userID: string * password: string

module CASMDMDef =
    type WindowsClient = LoginApp
    type IOSClient = CSB
    type MacClient = CSB

    type ClientType =
        | Windows of WindowsClient
        | IOS of IOSClient
        | Mac of MacClient

    type ClientVersion =
        { version: string }

        static member Empty = { version = "" }

module CASMDMContent =
    type MDMContent = { policy: string }

module CASPassUpdate =
    type PassUpdateInfo = { userID: string }
    type PassUpdateParam = { currentPassword: string; newPassword: string }

module CASLogin =
    type LoginParams =
        { authType: CASAuth.AuthType
          accessMode: CASAccessMode.AccessModeType
          uri: Uri
          interfaceType: CASAccessMode.InterfaceType
          terminalID: string
          devRegCode: string
          userAgent: string
          userID: string
          companyID: string option
          nickName: string
          olsonTimeZone: string
          olsonTimeZoneOffset: string
          clientType: CASMDMDef.ClientType
          clientVersion: CASMDMDef.ClientVersion
          hostName: string
          smartLoginToken: string
          hash: string
          password: string
          challengeResponse: string }

    type LoginResult =
        | Success of session: CachattoSession
        | PasswordUpdateRequired of
            passUpdateInfo: CASPassUpdate.PassUpdateInfo *
            message: string option *
            completionHandler: (CASPassUpdate.PassUpdateParam -> Async<Either<CASError.LoginError, LoginResult>>)
        | ReceivedMDMPolicy of
            content: CASMDMContent.MDMContent *
            casVersionNumber: int *
            completionHandler: (bool -> Async<Either<CASError.LoginError, LoginResult>>)
        | ReceivedLaborPolicy of
            isEmergencyAllowed: int *
            nextAvailTime: DateTime *
            errorCode: string *
            completionHandler: (bool -> Async<Either<CASError.LoginError, LoginResult>>)
        | DrcResult of result: int * completionHandler: (int -> Async<Either<CASError.LoginError, LoginResult>>)
        | PINsafeOTCRequired of
            bitmap: byte[] option *
            completionHandler: (string -> Async<Either<CASError.LoginError, LoginResult>>)

    // A reply that opens a session is Success; one that asks for a step gets a completion
    // handler that sends the answer with the reply's token and reads the next reply the same way.
    let rec private toResult (uri: Uri) (reply: JsonValue) =
        let answer value =
            CASHttp.request (Uri(uri, "step")) [ "token", reply?token; "answer", value ] ignore (toResult uri)
        match reply?result.AsString() with
        | "success" -> Right(Success { accessPoint = uri; sessionID = reply?session.AsGuid() })
        | "passUpdate" ->
            let message = reply.TryGetProperty "message" |> Option.map (fun m -> m.AsString())
            Right(
                PasswordUpdateRequired(
                    { userID = reply?userID.AsString() },
                    message,
                    fun p ->
                        answer (
                            JsonValue.Record(
                                [| "currentPassword", JsonValue.String p.currentPassword
                                   "newPassword", JsonValue.String p.newPassword |]
                            )
                        )
                )
            )
        | "mdm" ->
            Right(ReceivedMDMPolicy({ policy = reply?policy.AsString() }, reply?casVersion.AsInteger(), JsonValue.Boolean >> answer))
        | "labor" ->
            Right(
                ReceivedLaborPolicy(
                    reply?isEmergencyAllowed.AsInteger(),
                    reply?nextAvailTime.AsDateTime(),
                    reply?errorCode.AsString(),
                    JsonValue.Boolean >> answer
                )
            )
        | "drc" -> Right(DrcResult(reply?drcResult.AsInteger(), decimal >> JsonValue.Number >> answer))
        | "pinsafe" ->
            let bitmap = reply.TryGetProperty "bitmap" |> Option.map (fun b -> Convert.FromBase64String(b.AsString()))
            Right(PINsafeOTCRequired(bitmap, JsonValue.String >> answer))
        | other -> Left(CASError.Unknown(Some("Unexpected reply: " + other)))

    let private paramsBody (p: LoginParams) =
        let auth =
            match p.authType with
            | CASAuth.Fixed(userID, password) -> [ "auth", "Fixed"; "authUserID", userID; "authPassword", password ]
            | CASAuth.OTP(context, code) -> [ "auth", "OTP"; "otpContextID", context.contextID; "otpCode", code ]
            | CASAuth.LDAP(userID, password) -> [ "auth", "LDAP"; "authUserID", userID; "authPassword", password ]
            | CASAuth.RSA(userID, password) -> [ "auth", "RSA"; "authUserID", userID; "authPassword", password ]
        CASHttp.fields (
            auth
            @ [ "accessMode", string p.accessMode
                "interfaceType", string p.interfaceType
                "terminalID", p.terminalID
                "devRegCode", p.devRegCode
                "userAgent", p.userAgent
                "userID", p.userID
                "companyID", defaultArg p.companyID ""
                "nickName", p.nickName
                "olsonTimeZone", p.olsonTimeZone
                "olsonTimeZoneOffset", p.olsonTimeZoneOffset
                "clientType", string p.clientType
                "clientVersion", p.clientVersion.version
                "hostName", p.hostName
                "smartLoginToken", p.smartLoginToken
                "hash", p.hash
                "password", p.password
                "challengeResponse", p.challengeResponse ]
        )

    let loginAsync (p: LoginParams) (onBody: string -> unit) =
        CASHttp.request p.uri (paramsBody p) onBody (toResult p.uri)

    let smartLoginAsync (p: LoginParams) (onBody: string -> unit) =
        CASHttp.request (Uri(p.uri, "smartlogin")) (paramsBody p) onBody (toResult p.uri)

    let logoutAsync (session: CachattoSession) (userAgent: string) =
        let body = CASHttp.fields [ "session", string session.sessionID; "userAgent", userAgent ]
        CASHttp.request (Uri(session.accessPoint, "logout")) body ignore (fun _ -> Right())
