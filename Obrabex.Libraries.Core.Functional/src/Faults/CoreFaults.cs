/*
 * Defines the core library's fault codes and three Fault kinds built on them: one carrying a
 * caught exception's message, one carrying a validation message, and one joining several faults
 * into a single value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obrabex.Libraries.Core.Attributes;

namespace Obrabex.Libraries.Core
{
    [FaultCodesIndex(nameof(LibId))]
    public sealed class CoreFaultCodes
    {
        public const uint LibId = 0xE0000000;

        /// <summary>
        /// Each code ORs a small index into the library id's high bits, so 0xE0000000 | 0x3 gives
        /// 0xE0000003 for AggregateFault.
        /// </summary>
        public const uint BoundaryFault = LibId | 0x1;

        public const uint ValidationFault = LibId | 0x2;

        public const uint AggregateFault = LibId | 0x3;
    }

    /// <summary>An exception caught where outside code is called, turned into a fault.</summary>
    public sealed class BoundaryFault : Fault
    {
        public BoundaryFault(FaultSource source, Exception exception)
            : base(CoreFaultCodes.BoundaryFault, exception.Message, source)
        {
        }
    }

    public sealed class ValidationFault : Fault
    {
        public ValidationFault(FaultSource source, string message)
            : base(CoreFaultCodes.ValidationFault, message, source)
        {
        }
    }

    /// <summary>Several faults joined into one (see FaultExtensions.Reduce).</summary>
    public sealed class AggregateFault : Fault
    {
        /// <summary>
        /// The problem text is every inner fault's Problem joined by single spaces, so "a" and "b"
        /// give "a b"; the list reference itself is stored in Faults.
        /// </summary>
        public AggregateFault(FaultSource source, IReadOnlyList<Fault> faults)
            : base(CoreFaultCodes.AggregateFault, string.Join(" ", faults.Select(f => f.Problem)), source)
        {
            Faults = faults;
        }

        public IReadOnlyList<Fault> Faults { get; }
    }
}
