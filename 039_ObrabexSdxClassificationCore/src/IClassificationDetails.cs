namespace Obrabex.Sdx.ClassificationCore
{
    using System.Collections.Generic;

    /// <summary>
    /// Information about the classification of an item.
    /// </summary>
    public interface IClassificationDetails
    {
        /// <summary>
        /// A value indicating the empty classification - i.e. one where <see cref="Sensitivity"/> is 0 and <see cref="Tags"/> is empty.
        /// </summary>
        bool IsEmpty { get; }

        #region This data likely duplicates the classification pack for the stamp's setup.

        /// <summary>
        /// The sensitivity level of the item.
        /// <para/>
        /// This value is likely also available in the classification pack for the setup used to apply this stamp.
        /// </summary>
        int Sensitivity { get; }

        /// <summary>
        /// The id of each of the tags applied to the item.
        /// <para/>
        /// These id values are also available in the classification pack for the setup used to apply this stamp.
        /// </summary>
        IReadOnlyList<string> Tags { get; }

        /// <summary>
        /// The id of the classification represented by the details.
        /// </summary>
        /// <remarks>
        /// <para>
        /// If the setup from which the stamp was created has a single classification then this id will be blank since the
        /// details apply to that setup and its only classification. If the setup has multiple classifications then the id
        /// will identify the classification that produced the details.
        /// </para>
        /// <para>
        /// This id value is likely also available in the classification pack for the setup used to apply this stamp.
        /// If this stamp is in a chain that originated from a shared classification the id value will have the format
        /// "{shared-classification-id}--{setup-classification-id}".
        /// </para>
        /// </remarks>
        string ClassificationId { get; }

        /// <summary>
        /// The human readable name of the classification represented by the details.
        /// </summary>
        /// <remarks>
        /// <para>
        /// If the setup from which the stamp was created has a single classification then this name will be blank.
        /// If the setup has multiple classifications then the name will describe the classification that produced the details.
        /// If this stamp is in a chain that originated from a shared classification the name value will have the
        /// format "{shared-classification-name} » {setup-classification-name}".
        /// </para>
        /// </remarks>
        string ClassificationName { get; }

        #endregion
    }
}
