/*
 * Wraps an UploadLocation as a locally defined upload target with its own description and publish
 * flag, and gives it a fresh id when constructed.
 */
using System;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Sdx.Common
{
    [Serializable]
    public class LocalUploadLocation
    {
        public LocalUploadLocation()
        {
            UploadLocation = new UploadLocation
                                 {
                                     CanChooseUploadDirectory = true,
                                     PackageFilenameTemplate = "[[label]]-[[sguid]].switch",
                                     IsLocalServer = true,
                                 };

            // Runs after UploadLocation is created, because the ID setter writes through to
            // UploadLocation.Id.
            ID = Guid.NewGuid();
        }
        public UploadLocation UploadLocation { get; set; }

        /// <summary>
        /// Has no storage of its own: replacing UploadLocation also changes ID, and a null
        /// UploadLocation makes it throw.
        /// </summary>
        public Guid ID { get { return UploadLocation.Id; } set { UploadLocation.Id = value; } }

        public string Description { get; set; }

        public bool Publish { get; set; }

        /// <summary>
        /// Hashes by ID, which lives inside UploadLocation.
        /// </summary>
        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }
    }
}
