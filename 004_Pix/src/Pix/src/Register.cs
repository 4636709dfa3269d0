/*
 * Holds one register value as four nullable float slots, where a null slot is an undefined
 * component and prints as "_". The ToString overloads take the number of slots and their layout
 * from a RegisterFormat, for the whole register or for one component. Equals treats two slots as
 * equal only when both are null or both hold the same number.
 */
using System;
using System.Linq;
using System.Text;

namespace Pix
{
	public class Register : IEquatable<Register>
	{
		/// <summary>
		/// Always four slots, all null at start, so a Register made with the parameterless
		/// constructor reports IsUndefined true.
		/// </summary>
		Nullable<float> [] data = 
			new Nullable<float>[4];

		public Register()
		{
		}
		public Register(Register other)
		{
			for(int i=0; i<4; ++i)
			{
				data[i] = other.data[i];
			}
		}
		public Register(float? x, float? y, float? z, float? w)
		{
			data[0] = x;
			data[1] = y;
			data[2] = z;
			data[3] = w;
		}
		override public string ToString()
		{
			return ToString(Debugger.FloatFormatEnum.Default, RegisterFormat.Vector4);
		}

        public float? this[int index] {
            get { return data[index]; }
            set { data[index] = value; }
        }

        #region IEquatable<Register> Members

		public bool Equals(Register other)
		{
			for(int i=0; i<4; ++i)
			{
				// Checking HasValue first means a null slot never equals a defined one, even one
				// holding 0.
				if(data[i].HasValue != other.data[i].HasValue)
					return false;
				if(data[i].HasValue && data[i].Value != other.data[i].Value)
					return false;
			}
			return true;
		}

		internal bool IsUndefined
		{
			get
			{
				return !data[0].HasValue
					&& !data[1].HasValue
					&& !data[2].HasValue
					&& !data[3].HasValue;
			}
		}

		#endregion

		public static void FormatScalar(
			StringBuilder sb, 
			float? v, 
			Debugger.FloatFormatEnum floatFormatEnum)
		{
			if(v != null)
				sb.Append(FormatUtil.ToString(v.Value, (int)floatFormatEnum));
			else
				sb.Append("_");
		}

		internal string ToString(Debugger.FloatFormatEnum floatFormatEnum, RegisterFormat registerFormat)
		{
			StringBuilder sb = new StringBuilder(20);
			switch(registerFormat)
			{
			case RegisterFormat.Scalar:
				FormatScalar(sb, data[0], floatFormatEnum);
				break;
			case RegisterFormat.LoopCounter:
				sb.Append("aL: ");
				// Loop counter parts always use the default float format, whatever format was
				// requested.
				FormatScalar(sb, data[0], Debugger.FloatFormatEnum.Default);
				sb.Append(", i: ");
				FormatScalar(sb, data[1], Debugger.FloatFormatEnum.Default);
				// The third slot acts as a flag: any defined non-zero value adds " [Repeat]",
				// giving text like "aL: 4, i: 1 [Repeat]".
				if(data[2].HasValue && data[2].Value != 0)
				{
					sb.Append(" [Repeat]");
				}
				break;
			case RegisterFormat.Vector3:
				sb.Append("(");
				for(int i=0; i<3; ++i)
				{
					FormatScalar(sb, data[i], floatFormatEnum);
					if(i < 2)
					sb.Append(", ");
				}
				sb.Append(")");
				break;
			default:
				sb.Append("(");
				for(int i=0; i<4; ++i)
				{
					FormatScalar(sb, data[i], floatFormatEnum);
					if(i < 3)
					sb.Append(", ");
				}
				sb.Append(")");
				break;
			}
			return sb.ToString();
		}

		/// <summary>
		/// Renders one slot for column-wise display. For LoopCounter, component 2 yields an empty
		/// string and component 3 carries the repeat flag stored in data[2]. Scalar and Vector3
		/// return an empty string for components they do not show, while the default case throws
		/// IndexOutOfRangeException outside 0..3.
		/// </summary>
		public string ToString(int component, Debugger.FloatFormatEnum floatFormatEnum, RegisterFormat registerFormat)
		{
			StringBuilder sb = new StringBuilder(20);
			switch(registerFormat)
			{
			case RegisterFormat.Scalar:
				if(component == 0) FormatScalar(sb, data[0], floatFormatEnum);
				break;
			case RegisterFormat.LoopCounter:
				if(component == 0)
				{
					sb.Append("aL: ");
					FormatScalar(sb, data[0], Debugger.FloatFormatEnum.Default);
				}
				else if (component == 1)
				{
					sb.Append(", i: ");
					FormatScalar(sb, data[1], Debugger.FloatFormatEnum.Default);
				}
				else if (component == 3)
				{
					if(data[2].HasValue && data[2].Value != 0)
					{
						sb.Append(" [Repeat]");
					}
				}
				break;
			case RegisterFormat.Vector3:
				if(component < 3)
				{
					FormatScalar(sb, data[component], floatFormatEnum);
				}
				break;
			default:
				FormatScalar(sb, data[component], floatFormatEnum);
				break;
			}
			return sb.ToString();
		}

	}
}
