// Stand-in for the CAS access server (the real one is a sign-in service that can't be had): it
// serves the JSON-over-HTTP protocol of the `Login` stand-in for the users of a users file.
//   dotnet run --project stubs/CasServer -- http://127.0.0.1:PORT/ USERS.json
module CasServer

open System
open System.Collections.Concurrent
open System.IO
open System.Net
open System.Text
open System.Threading
open FSharp.Data
open FSharp.Data.JsonExtensions

// A users-file entry; "step" (passUpdate, mdm, labor, drc or pinsafe) and "answer" are optional.
type User =
    { userID: string
      companyID: string
      authType: string
      mutable password: string
      smartLoginToken: string
      step: string
      answer: JsonValue }

let loadUsers (path: string) =
    let text (entry: JsonValue) name =
        entry.TryGetProperty name |> Option.map (fun v -> v.AsString()) |> Option.defaultValue ""
    [ for entry in JsonValue.Parse(File.ReadAllText path).AsArray() ->
          { userID = text entry "userID"
            companyID = text entry "companyID"
            authType = text entry "authType"
            password = text entry "password"
            smartLoginToken = text entry "smartLoginToken"
            step = text entry "step"
            answer = entry.TryGetProperty "answer" |> Option.defaultValue JsonValue.Null } ]

// Writes each one-time password to `mail`, as the mail it would send.
type Server(prefix: string, users: User list, mail: TextWriter) =
    let listener = new HttpListener()
    let otps = ConcurrentDictionary<string, string * string>() // context ID -> user ID, code
    let steps = ConcurrentDictionary<string, User>() // step token -> user
    let sessions = ConcurrentDictionary<Guid, User>()

    let refuse (message: string) = [ "error", JsonValue.String message ]

    let find userID (body: JsonValue) =
        let capMode = body?accessMode.AsString() = "CAP"
        users |> List.tryFind (fun u -> u.userID = userID && (not capMode || u.companyID = body?companyID.AsString()))

    let openSession user =
        let id = Guid.NewGuid()
        sessions[id] <- user
        [ "result", JsonValue.String "success"; "session", JsonValue.String(string id) ]

    let proceed user =
        if user.step = "" then
            openSession user
        else
            let token = Guid.NewGuid().ToString("N")
            steps[token] <- user
            let asked =
                match user.step with
                | "passUpdate" -> [ "userID", JsonValue.String user.userID; "message", JsonValue.String "Password expired." ]
                | "mdm" -> [ "policy", JsonValue.String "Lock the screen after 5 minutes."; "casVersion", JsonValue.Number 4M ]
                | "labor" ->
                    [ "isEmergencyAllowed", JsonValue.Number(if user.answer = JsonValue.Boolean true then 1M else 0M)
                      "nextAvailTime", JsonValue.String(DateTime.Today.AddDays(1.0).AddHours(9.0).ToString("o"))
                      "errorCode", JsonValue.String "OUT_OF_HOURS" ]
                | "drc" -> [ "drcResult", JsonValue.Number 1M ]
                | _ -> []
            [ "result", JsonValue.String user.step; "token", JsonValue.String token ] @ asked

    let login (body: JsonValue) =
        let auth = body?auth.AsString()
        let user, secretOk =
            if auth = "OTP" then
                match otps.TryRemove(body?otpContextID.AsString()) with
                | true, (userID, code) -> find userID body, (fun _ -> code = body?otpCode.AsString())
                | _ -> None, (fun _ -> false)
            else
                find (body?authUserID.AsString()) body, (fun u -> u.password = body?authPassword.AsString())
        match user with
        | None -> refuse "Unknown user or context."
        | Some u when u.authType <> auth -> refuse "Wrong auth type."
        | Some u when not (secretOk u) -> refuse "Wrong password."
        | Some u -> proceed u

    let step (body: JsonValue) =
        let answer = body?answer
        match steps.TryRemove(body?token.AsString()) with
        | false, _ -> refuse "Unknown token."
        | true, u ->
            match u.step with
            | "passUpdate" ->
                let current, next = answer?currentPassword.AsString(), answer?newPassword.AsString()
                if current = u.password && next <> "" && next <> current then
                    u.password <- next
                    openSession u
                else
                    refuse "Password not updated."
            | "mdm" when answer = JsonValue.Boolean true -> openSession u
            | "labor" when answer = JsonValue.Boolean true && u.answer = JsonValue.Boolean true -> openSession u
            | "drc"
            | "pinsafe" when answer = u.answer -> openSession u
            | _ -> refuse "Step refused."

    let handle (body: JsonValue) route =
        match route with
        | "otp" ->
            match find (body?userID.AsString()) body with
            | None -> refuse "Unknown user."
            | Some u ->
                let id, code = Guid.NewGuid().ToString("N"), Random.Shared.Next(1000000).ToString("D6")
                otps[id] <- (u.userID, code)
                mail.WriteLine($"OTP for {u.userID}: {code}")
                [ "contextID", JsonValue.String id ]
        | "smartlogin" ->
            users
            |> List.tryFind (fun u ->
                u.smartLoginToken <> ""
                && u.smartLoginToken = body?smartLoginToken.AsString()
                && u.companyID = body?companyID.AsString()
                && u.password = body?password.AsString())
            |> Option.map proceed
            |> Option.defaultWith (fun () -> refuse "Smart login refused.")
        | "step" -> step body
        | "logout" ->
            match sessions.TryRemove(Guid.Parse(body?session.AsString())) with
            | true, _ -> [ "result", JsonValue.String "loggedOut" ]
            | _ -> refuse "Unknown session."
        | _ -> login body

    let serve (context: HttpListenerContext) =
        let reply =
            try
                use reader = new StreamReader(context.Request.InputStream)
                handle (JsonValue.Parse(reader.ReadToEnd())) (context.Request.Url.Segments |> Array.last |> _.TrimEnd('/'))
            with e ->
                refuse e.Message
        let bytes = Encoding.UTF8.GetBytes((JsonValue.Record(Array.ofList reply)).ToString())
        context.Response.ContentType <- "application/json"
        context.Response.OutputStream.Write(bytes)
        context.Response.Close()

    member _.Sessions = sessions.Keys

    member _.Start() =
        listener.Prefixes.Add prefix
        listener.Start()
        async {
            try
                while true do
                    let! context = listener.GetContextAsync() |> Async.AwaitTask
                    serve context
            with _ ->
                ()
        }
        |> Async.Start

    interface IDisposable with
        member _.Dispose() = listener.Close()

[<EntryPoint>]
let main args =
    let server = new Server(args[0], loadUsers args[1], Console.Out)
    server.Start()
    printfn "CAS stand-in listening on %s" args[0]
    Thread.Sleep Timeout.Infinite
    0
