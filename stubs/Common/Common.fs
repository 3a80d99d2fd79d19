// Stand-in for the maker's shared library `Common` (no registry serves it):
// only the members that src/ calls, each doing its real work.
namespace Common.ViewModel

open System.ComponentModel

type BaseViewModel() =
    let propertyChanged = Event<PropertyChangedEventHandler, PropertyChangedEventArgs>()

    [<CLIEvent>]
    member _.PropertyChanged = propertyChanged.Publish

    member this._notifyPropertyChanged(name: string) =
        propertyChanged.Trigger(this, PropertyChangedEventArgs(name))

    interface INotifyPropertyChanged with
        [<CLIEvent>]
        member _.PropertyChanged = propertyChanged.Publish

namespace Common

module EitherDef =
    type Either<'L, 'R> =
        | Left of 'L
        | Right of 'R

module AsyncUtility =
    let immediateAsync value = async { return value }

module Misc =
    let tryOption (f: unit -> 'T) =
        try Some(f ()) with _ -> None

module StringUtility =
    let utf8BytesToString (bytes: byte[]) = System.Text.Encoding.UTF8.GetString bytes

namespace Common.IoC.Storage

open System
open System.IO
open System.Security.Cryptography
open System.Text
open System.Threading.Tasks

type ISimpleEncryptedStorage =
    abstract read: path: string * encrypted: bool -> Task<byte[] option>
    abstract write: path: string * bytes: byte[] * encrypted: bool -> Task<bool>

// Keeps each path as a file; encrypted files are AES under a key derived from the
// user's and the machine's names (the stand-in for the platform's per-user protection).
type FileEncryptedStorage() =
    let key =
        SHA256.HashData(Encoding.UTF8.GetBytes(Environment.UserName + "@" + Environment.MachineName))

    interface ISimpleEncryptedStorage with
        member _.read(path, encrypted) =
            task {
                if not (File.Exists path) then
                    return None
                else
                    let! bytes = File.ReadAllBytesAsync path
                    if not encrypted then
                        return Some bytes
                    else
                        use aes = Aes.Create(Key = key)
                        return Some(aes.DecryptCbc(ReadOnlySpan(bytes, 16, bytes.Length - 16), ReadOnlySpan(bytes, 0, 16)))
            }

        member _.write(path, bytes, encrypted) =
            task {
                let stored =
                    if not encrypted then
                        bytes
                    else
                        use aes = Aes.Create(Key = key)
                        Array.append aes.IV (aes.EncryptCbc(bytes, aes.IV))
                do! File.WriteAllBytesAsync(path, stored)
                return true
            }
