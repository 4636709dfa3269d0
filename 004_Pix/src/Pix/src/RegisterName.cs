/*
 * Identifies a register by type, numeric index and a four-bit component mask, and converts between
 * that form and assembly-style text. Parse and ParseWithComponent throw on bad text, while
 * TryParse reports failure through its return value. In both directions, named outputs such as
 * oPos or eM0 map to fixed indices of type o. Equality, hashing and ordering use only type and
 * index, so names that differ only in mask count as the same register. Format and StrideFor give
 * the layout and slot count Register uses for its contents.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Pix
{
    /// <summary>
    /// Register name class. Based on the RegisterType class.
    /// </summary>
    public class RegisterName : IComparable<RegisterName>, IEquatable<RegisterName>
    {
        RegisterType type;
        /// <summary>
        /// Stored as a byte, so the int constructors keep only the low eight bits; index 256
        /// becomes 0.
        /// </summary>
        byte index;
        /// <summary>
        /// Bits 0 to 3 select x, y, z and w; both 0 and 15 print with no component suffix.
        /// </summary>
        byte mask;

        /// <summary>
        /// Index and mask stay 0.
        /// </summary>
        public RegisterName(RegisterType type)
        {
            this.type = type;
        }
        public RegisterName(RegisterType type, int index)
        {
            this.type = type;
            this.index = (byte)index;
        }
        public RegisterName(RegisterType type, int index, int mask)
        {
            this.type = type;
            this.index = (byte)index;
            this.mask = (byte) mask;
        }
        public RegisterName(RegisterName other)
        {
            this.type = other.type;
            this.index = other.index;
            this.mask = other.mask;
        }

        /// <summary>
        /// Splits at the first '.', parses the part before it with Parse, and replaces the full
        /// mask with a single component bit. "r3.y" gives index 3 and mask 2, while "r3.xy" throws
        /// because the suffix must be exactly one character.
        /// </summary>
        public static RegisterName ParseWithComponent(string name)
        {
            int comp = name.IndexOf('.');
            if(comp < 0) throw new ApplicationException("Expected '.'");
            string regString = name.Substring(0, comp);
            string comps = name.Substring(comp+1);
            // Parse runs before the suffix checks, so a bad register part throws from Parse before
            // the component is examined.
            RegisterName regName = Parse(regString);
            if(comps.Length != 1) throw new ApplicationException("Expected a single character component.");
            int index = "xyzw".IndexOf(comps[0]);
            if(index < 0) throw new ApplicationException("Expected a component xyzw");
            regName.mask = (byte)(1<<index);
            return regName;
        }

        public bool EqualRegister(RegisterName other)
        {
            return Type == other.Type && Index == other.Index;
        }

        /// <summary>
        /// Every result carries mask 15, meaning all components. Aliases are matched first, exactly
        /// and case-sensitively, whatever the shader type.
        /// </summary>
        public static RegisterName Parse(string name)
        {
            // parse output register aliases
            switch (name)
            {
                case "eA":
                    return new RegisterName(RegisterType.o, 32, 15);
                case "eM0":
                    return new RegisterName(RegisterType.o, 33, 15);
                case "eM1":
                    return new RegisterName(RegisterType.o, 34, 15);
                case "eM2":
                    return new RegisterName(RegisterType.o, 35, 15);
                case "eM3":
                    return new RegisterName(RegisterType.o, 36, 15);
                case "eM4":
                    return new RegisterName(RegisterType.o, 37, 15);

                case "oC0":
                    return new RegisterName(RegisterType.o, 0, 15);
                case "oC1":
                    return new RegisterName(RegisterType.o, 1, 15);
                case "oC2":
                    return new RegisterName(RegisterType.o, 2, 15);
                case "oC3":
                    return new RegisterName(RegisterType.o, 3, 15);
                case "oDepth":
                    return new RegisterName(RegisterType.o, 61, 15);
                case "oPos":
                    return new RegisterName(RegisterType.o, 62, 15);
                case "oPts":
                    return new RegisterName(RegisterType.o, 63, 15);
            }

            // Skips the non-digit prefix: "r12" gives prefix "r" and index 12, and "c" with no
            // digits keeps index 0.
            int i = 0;
            while (i < name.Length && !Char.IsNumber(name[i]))
                ++i;
            byte idx = 0;

            if (i < name.Length)
                idx = Byte.Parse(name.Substring(i), CultureInfo.InvariantCulture);
            string str = name.Substring(0, i);

            // Enum.Parse takes the prefix as a RegisterType member name and throws
            // ArgumentException if nothing matches, including the empty prefix of a name that
            // starts with a digit.
            return new RegisterName((RegisterType)Enum.Parse(typeof(RegisterType), str), idx, 15);
        }

        /// <summary>
        /// Are the given register of one of the constant register types?
        /// </summary>
        public static bool IsConstType(RegisterType type)
        {
            // Relies on RegisterType's declaration order: c and every member declared after it
            // count as constant types.
            return type >= RegisterType.c;
        }

        public bool IsConst
        {
            get
            {
                return IsConstType(type);
            }
        }

        // If multi-component, give the first one or -1 if none
        public int FirstComponent
        {
            get
            {
                // The lowest set bit wins: mask 6 (y and z) gives 1, and mask 0 gives -1.
                for(int i=0; i<4; ++i)
                {
                    if((mask & (1<<i)) != 0)
                        return i;
                }
                return -1;
            }
        }
        public char FirstComponentAsChar
        {
            get
            {
                int first = FirstComponent;
                // '?' marks a mask with no component bits.
                if(first < 0) return '?';
                return "xyzw"[first];
            }
        }
        // How to display this register
       
        public RegisterFormat Format
        {
            get
            {
                // Any type without its own case here falls to Vector4, so a type that needs
                // another layout must be listed.
                switch( type )
                {
                    case RegisterType.a:
                        return RegisterFormat.Scalar;
                    case RegisterType.b:
                        return RegisterFormat.Scalar;
                    case RegisterType.c:
                        return RegisterFormat.Vector4;
                    case RegisterType.cs:
                        return RegisterFormat.Vector4;
                    case RegisterType.csp:
                        return RegisterFormat.Scalar;
                    case RegisterType.gradh:
                        return RegisterFormat.Vector4;
                    case RegisterType.gradv:
                        return RegisterFormat.Vector4;
                    case RegisterType.i:
                        return RegisterFormat.Vector3;
                    case RegisterType.l:
                        return RegisterFormat.Scalar;
                    case RegisterType.lod:
                        return RegisterFormat.Scalar;
                    case RegisterType.ls:
                        return RegisterFormat.LoopCounter;
                    case RegisterType.lsp:
                        return RegisterFormat.Scalar;
                    case RegisterType.o:
                        return RegisterFormat.Vector4;
                    case RegisterType.p:
                        return RegisterFormat.Scalar; // DX9-docs say float2 but in the real world its more of a scalar (helpfull for desired precision control)
                    case RegisterType.pk:
                        return RegisterFormat.Scalar;
                    case RegisterType.prev:
                        return RegisterFormat.Scalar;
                    case RegisterType.r:
                        return RegisterFormat.Vector4;
                    case RegisterType.tf:
                        return RegisterFormat.Vector4;
                    case RegisterType.vf:
                        return RegisterFormat.Vector4;
                    default:
                        return RegisterFormat.Vector4;
                }
            }
        }
        public int Stride
        {
            get
            {
                return StrideFor( Format );
            }
        }
        /// <summary>
        /// Number of float slots a format spans: 1 for Scalar, 3 for Vector3 and LoopCounter, and 4
        /// otherwise, which never exceeds the four slots a Register holds.
        /// </summary>
        public static int StrideFor(RegisterFormat format)
        {
            switch( format )
            {
                case RegisterFormat.LoopCounter:
                    return 3;
                case RegisterFormat.Scalar:
                    return 1;
                case RegisterFormat.Vector3:
                    return 3;
                case RegisterFormat.Vector4:
                default:
                    return 4;
            }
        }

        public RegisterType Type
        {
            get
            {
                return type;
            }
        }
        public int Index
        {
            get
            {
                return index;
            }
        }
        public byte Mask
        {
            get
            {
                return mask;
            }
            // Mask plays no part in Equals, GetHashCode or CompareTo, so changing it does not move
            // the name in sorted or hashed collections.
            set
            {
                mask = value;
            }
        }

        #region IComparable<RegisterName> Members

        /// <summary>
        /// Orders by the type's underlying enum value, then by index; mask is ignored, so r1.x and
        /// r1.y compare as 0.
        /// </summary>
        public int CompareTo(RegisterName other)
        {
            if (this.type < other.type) return -1;
            if (this.type > other.type) return 1;

            if (this.index < other.index) return -1;
            if (this.index > other.index) return 1;

            return 0;
        }

        #endregion

        /// <summary>
        /// For type o, indices 32 to 37 always print as eA and eM0 to eM4. A pixel shader names 0
        /// to 3 and 61 as oC0 to oC3 and oDepth; otherwise 62 and 63 print as oPos and oPts.
        /// </summary>
        public string ToString(bool isPixelShader)
        {
            StringBuilder sb = new StringBuilder(10);

            // output register aliases
            if (this.type == RegisterType.o)
            {
                switch (this.index)
                {
                    case 32:
                        return "eA";
                    case 33:
                        return "eM0";
                    case 34:
                        return "eM1";
                    case 35:
                        return "eM2";
                    case 36:
                        return "eM3";
                    case 37:
                        return "eM4";

                    default:

                        if (isPixelShader) // PS: o0-3 => oC0-3, o61 => oDepth
                        {
                            switch (this.index)
                            {
                                case 0:
                                    return "oC0";
                                case 1:
                                    return "oC1";
                                case 2:
                                    return "oC2";
                                case 3:
                                    return "oC3";
                                case 61:
                                    return "oDepth";
                            }
                        }
                        else // VS: o62 => oPos, o63 => oPts
                        {
                            switch (this.index)
                            {
                                case 62:
                                    return "oPos";
                                case 63:
                                    return "oPts";
                            }
                        }

                        // o indices without an alias fall through to the generic "o" plus index
                        // form.
                        break;
                }
            }

            // all other register types/outputs (not in the alias list)
            sb.Append(this.type);
            // Appending the enum gives its member name, so type r with index 2 and mask 5 prints
            // "r2.xz".
            sb.Append(this.index.ToString(CultureInfo.InvariantCulture));

            // Masks 0 and 15 both print with no suffix, as a bare "r2".
            if (Mask != 0 && Mask != 15)
            {
                sb.Append('.');
                if ((Mask & 1) != 0) sb.Append('x');
                if ((Mask & 2) != 0) sb.Append('y');
                if ((Mask & 4) != 0) sb.Append('z');
                if ((Mask & 8) != 0) sb.Append('w');
            }

            return sb.ToString();
        }

        public override string ToString()
        {
            // Uses the non-pixel-shader naming, so o0 prints "o0" and o62 prints "oPos".
            return ToString(false);
        }

        #region IEquatable<RegisterName> Members

        public bool Equals(RegisterName other)
        {
            // Gives the same result as EqualRegister and agrees with GetHashCode, since neither
            // uses the mask.
            return this.type == other.type && this.index == other.index;
        }

        #endregion

        public override int GetHashCode()
        {
            // Index is a byte below 256, so distinct type and index pairs give distinct hashes for
            // non-negative type values; a type with value 3 and index 5 gives 773.
            return (int)(type) * 256 + index;
        }

        internal bool CallStackRelated()
        {
            return type == RegisterType.cs || type == RegisterType.csp;
        }

        /// <summary>
        /// Works like Parse but returns false with regName null instead of throwing. Type prefixes
        /// are recognized only through the names table. Every result carries mask 0, aliases
        /// included, where Parse gives 15.
        /// </summary>
        internal static bool TryParse(string regString, out RegisterName regName)
        {
            switch (regString)
            {
                case @"oC0":
                    regName = new RegisterName(RegisterType.o, 0);
                    return true;
                case @"oC1":
                    regName = new RegisterName(RegisterType.o, 1);
                    return true;
                case @"oC2":
                    regName = new RegisterName(RegisterType.o, 2);
                    return true;
                case @"oC3":
                    regName = new RegisterName(RegisterType.o, 3);
                    return true;
                case @"eA":
                    regName = new RegisterName(RegisterType.o, 32);
                    return true;
                case @"eM0":
                    regName = new RegisterName(RegisterType.o, 33);
                    return true;
                case @"eM1":
                    regName = new RegisterName(RegisterType.o, 34);
                    return true;
                case @"eM2":
                    regName = new RegisterName(RegisterType.o, 35);
                    return true;
                case @"eM3":
                    regName = new RegisterName(RegisterType.o, 36);
                    return true;
                case @"eM4":
                    regName = new RegisterName(RegisterType.o, 37);
                    return true;
                case @"oDepth":
                    regName = new RegisterName(RegisterType.o, 61);
                    return true;
                case @"oPos":
                    regName = new RegisterName(RegisterType.o, 62);
                    return true;
                case @"oPts":
                    regName = new RegisterName(RegisterType.o, 63);
                    return true;
                default:
                    // The prefix must be one or more non-digits, and any suffix must be all digits
                    // to the end: "r1a" does not match, and "r" alone matches with no index.
                    Regex r = new Regex(@"^(\D+)(\d+)?$");
                    Match m = r.Match(regString);

                    if (m.Success)
                    {
                        string rt = m.Groups[1].Captures[0].Value;
                        RegisterType registerType;

                        if (TryParseRegisterType(rt, out registerType))
                        {
                            int l = 0;

                            // Groups.Count counts every group in the pattern, so this holds even
                            // when the optional digits are absent. rn.Count then decides whether
                            // digits were captured; without them l stays 0.
                            if (m.Groups.Count > 1)
                            {
                                CaptureCollection rn = m.Groups[2].Captures;

                                if(rn.Count > 0)
                                {
                                    string strValue = rn[0].Value;

                                    // Fails for digit strings beyond the Int32 range. Values that
                                    // fit but exceed 255 keep only their low byte through the cast
                                    // below.
                                    if (!Int32.TryParse(strValue, out l))
                                    {
                                        regName = null;
                                        return false;
                                    }
                                }
                            }
                            regName = new RegisterName(registerType, (byte)l, 0);
                            return true;
                        }
                    }
     
                    break;
            }
            regName = null;
            return false;
        }

        private static bool TryParseRegisterType(string regType, out RegisterType registerType)
        {
            // The dictionary uses the default case-sensitive comparer, so "R1" fails.
            return names.TryGetValue(regType, out registerType);
        }

        private static Dictionary<string, RegisterType> InitializeNames()
        {
            // The nineteen prefixes TryParse accepts; Parse instead accepts any RegisterType
            // member name through Enum.Parse.
            return
                new Dictionary<string, RegisterType>
                {
                    {"r", RegisterType.r},				//dest
                    {"prev", RegisterType.prev},		//dest
                    {"gradh", RegisterType.gradh},		//dest, src
                    {"gradv", RegisterType.gradv},		//dest, src
                    {"lod", RegisterType.lod},			// source
                    {"a", RegisterType.a},				//dest,	src
                    {"l", RegisterType.l},				//dest, src
                    {"ls", RegisterType.ls},			//dest, src
                    {"p", RegisterType.p},				//dest,	src
                    {"pk", RegisterType.pk},			//dest,	src
                    {"o", RegisterType.o},				//dest
                    {"cs", RegisterType.cs},			// source, can be used as multiple things
                    {"lsp", RegisterType.lsp},			//dest, src
                    {"csp", RegisterType.csp},			// source, can be used as multiple things
                    {"c", RegisterType.c},				// source
                    {"i", RegisterType.i},				//dest, src
                    {"b", RegisterType.b},				//dest, src
                    {"tf", RegisterType.tf},			//dest, src
                    {"vf", RegisterType.vf},			//dest, src
                };
        }
        /// <summary>
        /// A static initializer fills the table once, before any static method can read it.
        /// </summary>
        static Dictionary<string, RegisterType> names = InitializeNames();
    }
}
