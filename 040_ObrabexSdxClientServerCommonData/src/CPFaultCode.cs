/*
 * Represents fault codes as values compared by their Code string, not by reference. Equality,
 * inequality and hashing all go through Code, so any new instance with the same string matches the
 * shared static ones.
 */
using System;

namespace Obrabex.Sdx.ClientServer.CommonData
{
	[Serializable()]
	public class CPFaultCode
	{
		public static readonly CPFaultCode Authentication      = new CPFaultCode("Authentication");
		public static readonly CPFaultCode AccessDenied        = new CPFaultCode("AccessDenied");
		/// <summary>
		/// The stored code differs from the field name, so ToString on this instance returns
		/// "ParameterError".
		/// </summary>
		public static readonly CPFaultCode InvalidParameter    = new CPFaultCode("ParameterError");
		public static readonly CPFaultCode InternalError       = new CPFaultCode("InternalError");

		public string Code { get; private set;}

		public static bool operator ==(CPFaultCode block1, CPFaultCode block2)
		{
			// The casts to object make these reference checks, so they do not call this operator
			// again.
			bool null1 = (object)block1 == null;
			bool null2 = (object)block2 == null;
			
			if (null1 && null2)
				return true;
			else if (null1 || null2)
				return false;
			else
				return block1.Equals(block2);

		}

		public static bool operator !=(CPFaultCode block1, CPFaultCode block2)
		{
			return !(block1 == block2);
		}
		public override bool Equals(object obj)
		{
			CPFaultCode block2 = obj as CPFaultCode;
			
			// This uses the overloaded == above, which handles a null right side.
			if (block2 == (CPFaultCode)null)
				return false;
			
			return Code == block2.Code;
		}

		public override int GetHashCode()
		{
			return Code.GetHashCode();
		}
		
		public CPFaultCode(string code) 
		{
			this.Code = code;
		}

		/// <summary>
		/// Method to override the ToString method to return the name of the fault code
		/// </summary>
		/// <returns>The name of the fault code</returns>
		public override string ToString()
		{
			return Code;
		}
	}
}
