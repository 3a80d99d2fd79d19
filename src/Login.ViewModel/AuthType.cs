/*
 * Numeric authentication-type codes accepted by account validation; any other AuthType number is
 * rejected.
 */
namespace Login.ViewModel
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public enum AuthType
    {
        Fixed = 0,
        OTP = 1,
        LDAP = 2,
        RSA = 3,
    }
}
