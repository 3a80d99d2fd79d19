/*
 * Numeric access-mode codes stored in an account's integer AccessMode field.
 */
namespace Login.ViewModel
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public enum AccessMode
    {
        CAP = 0,
        VPN = 1,
    }
}
