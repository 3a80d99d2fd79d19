/*
 * Defines a closed set of three client kinds as an F#-style union whose cases carry no data. Each
 * case is a single shared instance held in a static field and identified by an integer tag:
 * LoginApp is 0, CSBIOSV4 is 1 and CSBMac is 2. The static case properties hand out those
 * instances and the Is properties test the tag. The equality, ordering and hashing members look
 * only at tags, so instances with the same tag behave as equal whether or not they are the same
 * object.
 */
namespace Login.ViewModel
{
    using Microsoft.FSharp.Core;
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed class ClientType : IEquatable<ClientType>, IStructuralEquatable, IComparable<ClientType>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// The tag is the only state, and every comparison and hash is derived from it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _tag;
        /// <summary>
        /// Field order does not follow tag order; the tag values, not declaration order, decide
        /// case identity and sorting.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly ClientType _unique_CSBIOSV4 = new ClientType(1);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly ClientType _unique_CSBMac = new ClientType(2);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly ClientType _unique_LoginApp = new ClientType(0);

        /// <summary>
        /// The constructor is internal so that outside code gets cases only through the static
        /// properties; any tag passed in is stored unchecked.
        /// </summary>
        [DebuggerNonUserCode]
        internal ClientType(int _tag)
        {
            this._tag = _tag;
        }

        public int CompareTo(ClientType obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (this._tag == obj._tag)
                    {
                        return 0;
                    }
                    // Ordering is the tag difference, so LoginApp against CSBMac gives 0 - 2 = -2
                    // and the reverse gives 2; callers should test only the sign.
                    return (this._tag - obj._tag);
                }
                // A non-null value sorts after null.
                return 1;
            }
            if (obj != null)
            {
                return -1;
            }
            return 0;
        }

        public int CompareTo(object obj)
        {
            // The cast throws InvalidCastException when obj is some other non-null type, while a
            // null obj reaches the typed overload and yields 1.
            return this.CompareTo((ClientType) obj);
        }

        public bool Equals(ClientType obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    return (this._tag == obj._tag);
                }
                return false;
            }
            return (obj == null);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                // The comparer argument is not used, and an obj that is not a ClientType,
                // including null, gives false.
                ClientType type = obj as ClientType;
                if (type != null)
                {
                    return (this._tag == type._tag);
                }
                return false;
            }
            return (obj == null);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;
                // Each known tag hashes to its own value (0, 1 or 2), so equal tags give equal
                // hashes as Equals requires; any other tag falls through with 0.
                switch (this.Tag)
                {
                    case 0:
                        num = 0;
                        break;

                    case 1:
                        num = 1;
                        break;

                    case 2:
                        num = 2;
                        break;
                }
                return num;
            }
            return 0;
        }

        public int CompareTo(object obj, IComparer comp)
        {
            // This behaves like CompareTo(ClientType) after the cast, with the comparer ignored;
            // an obj of the wrong type throws here before any comparison.
            ClientType objB = (ClientType) obj;
            if (this != null)
            {
                if (objB != null)
                {
                    if (this._tag == objB._tag)
                    {
                        return 0;
                    }
                    return (this._tag - objB._tag);
                }
                return 1;
            }
            if (objB != null)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>Gets the 'LoginApp' case.</summary>
        [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static ClientType LoginApp
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            get
            {
                return _unique_LoginApp;
            }
        }

        /// <summary>Fast path checker, returns true if the value was created using 'LoginApp'.   In F# code pattern matching on the union value is more efficient than using this property.</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
        public bool IsLoginApp
        {
            [DebuggerNonUserCode]
            get
            {
                return (this.Tag == 0);
            }
        }

        /// <summary>Gets the 'CSBIOSV4' case.</summary>
        [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static ClientType CSBIOSV4
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            get
            {
                return _unique_CSBIOSV4;
            }
        }

        /// <summary>Fast path checker, returns true if the value was created using 'CSBIOSV4'.   In F# code pattern matching on the union value is more efficient than using this property.</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
        public bool IsCSBIOSV4
        {
            [DebuggerNonUserCode]
            get
            {
                return (this.Tag == 1);
            }
        }

        /// <summary>Gets the 'CSBMac' case.</summary>
        [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static ClientType CSBMac
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            get
            {
                return _unique_CSBMac;
            }
        }

        /// <summary>Fast path checker, returns true if the value was created using 'CSBMac'.   In F# code pattern matching on the union value is more efficient than using this property.</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
        public bool IsCSBMac
        {
            [DebuggerNonUserCode]
            get
            {
                return (this.Tag == 2);
            }
        }

        /// <summary>Tag value</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
        public int Tag
        {
            [DebuggerNonUserCode]
            get
            {
                return this._tag;
            }
        }

        [SpecialName, DebuggerNonUserCode]
        internal object __DebugDisplay()
        {
            // Formats the value with F# %+0.8A structured printing; the DebuggerDisplay attribute
            // on the class calls this to show the case in the debugger.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ClientType, string>>(new PrintfFormat<FSharpFunc<ClientType, string>, Unit, string, string>("%+0.8A")).Invoke(this);
        }

        public sealed override bool Equals(object obj)
        {
            // A null or differently typed obj fails the as-cast and yields false; otherwise the
            // tag comparison in Equals(ClientType) decides.
            ClientType type = obj as ClientType;
            if (type != null)
            {
                return this.Equals(type);
            }
            return false;
        }

        public sealed override int GetHashCode()
        {
            // Routing through the comparer overload makes both hash paths return the same
            // tag-based value; the comparer passed is not consulted there.
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
    }
}
