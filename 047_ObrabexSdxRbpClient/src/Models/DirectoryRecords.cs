using System;

namespace Obrabex.Sdx.Rbp.Client.Models
{
    /// <summary>
    /// Encapsulated record of a directory image
    /// </summary>
    [Serializable]
    public class RbpDirectoryImage
    {
        /// <summary>
        /// Every field of the image is always written, because this class has no ShouldSerialize
        /// methods.
        /// </summary>
        public string Id { get; set; }
        public string Email { get; set; }
        public string Etag { get; set; }
        /// <summary>
        /// Raw image bytes. Their media type can be found with TryDetectMediaType.
        /// </summary>
        public byte[] Content { get; set; }

        /// <summary>
        /// Uses the file header and magic numbers of the content to try and detect a content type
        /// </summary>
        /// <returns>A content type e.g. 'image/jpeg' if it could be detected, or null if not</returns>
        public static string TryDetectMediaType(byte[] image)
        {
            // Only arrays longer than four bytes are inspected. A null array, or one of four bytes
            // or fewer, returns null.
            if (image != null && image.Length > 4)
            {
                // JPEG is recognised from the first two bytes alone.
                if (image[0] == 0xff && image[1] == 0xd8)
                {
                    return "image/jpeg";
                }

                if (image[0] == 0x89 &&
                    image[1] == 0x50 && // P
                    image[2] == 0x4e && // N
                    image[3] == 0x47) // G
                {
                    return "image/png";
                }

                // Packs the first four bytes big-endian into one int, so they can be compared
                // against a single constant.
                var bytes4x3 = image[0] << 24 | image[1] << 16 | image[2] << 8 | image[3];
                if (bytes4x3 == 0x47494638)
                {
                    return "image/gif";
                }
            }
            // Unrecognised formats also return null, not a generic type.
            return null;
        }
    }

    /// <summary>
    /// Every reference field is written only when not null, so a sparse record sends only the
    /// attributes it knows.
    /// </summary>
    [Serializable]
    public class RbpDirectoryRecord
    {
        /// <summary>
        /// Unique identity of a person, group or device
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Sets person, group or device
        /// </summary>
        public RbpDirectoryRecordType Type { get; set; }
        /// <summary>
        /// Nullable value types such as IsEnabled and Created are left out when null, so false and
        /// an unknown value stay distinct.
        /// </summary>
        public string GivenName { get; set; }
        public string Surname { get; set; }

        /// <summary>
        /// The primary text that is used to describe a directory entry, this could be a person's
        /// firstname/lastname or denote specific meaning, e.g. a device name
        /// </summary>
        public string Display { get; set; }
        public string Upn { get; set; }
        public bool? IsEnabled { get; set; }
        public DateTime? Created { get; set; }
        public DateTime? PasswordLastChanged { get; set; }
        
        /// <summary>
        /// Email addresses, space delimited on LDAP
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Exchange DN formatted address
        /// </summary>
        public string Ex { get; set; }
        /// <summary>
        /// A null array is left out, but an empty array is still written.
        /// </summary>
        public string[] Proxies { get; set; }
        public string JobTitle { get; set; }
        public string Department { get; set; }

        /// <summary>
        /// Managers are directory records themselves
        /// </summary>
        public string ManagerId { get; set; }

        /// <summary>
        /// Text that describes the manager, e.g. a cached last known 'Display' value
        /// </summary>
        public string ManagerDisplay { get; set; }

        /// <summary>
        /// A cached last-known email address
        /// </summary>
        public string ManagerEmail { get; set; }
        public string EmployeeId { get; set; }

        /// <summary>
        /// Telephone contact information for the user.
        /// </summary>
        public string[] BusinessPhones { get; set; }

        /// <summary>
        /// The mobile phone number.
        /// </summary>
        public string[] MobilePhones { get; set; }
        public string UsageLocation { get; set; }
        public string Country { get; set; }
        public string City { get; set; }

        /// <summary>
        /// Set if the user has any licenses to use the RBP tenant
        /// </summary>
        public bool? HasLicenses { get; set; }
        public string Language { get; set; }

        public bool ShouldSerializeId()
        {
            return Id != null;
        }

        public bool ShouldSerializeGivenName()
        {
            return GivenName != null;
        }

        public bool ShouldSerializeSurname()
        {
            return Surname != null;
        }

        public bool ShouldSerializeDisplay()
        {
            return Display != null;
        }

        public bool ShouldSerializeUpn()
        {
            return Upn != null;
        }

        /// <summary>
        /// Decides whether the "Kind" property is written; the Type property matches no other
        /// method here. It returns true for every type except Person.
        /// </summary>
        public bool ShouldSerializeKind()
        {
            return Type != RbpDirectoryRecordType.Person;
        }

        public bool ShouldSerializeIsEnabled()
        {
            return IsEnabled != null;
        }

        public bool ShouldSerializeEmail()
        {
            return Email != null;
        }

        public bool ShouldSerializeEx()
        {
            return Ex != null;
        }

        public bool ShouldSerializeProxies()
        {
            return Proxies != null;
        }

        public bool ShouldSerializeJobTitle()
        {
            return JobTitle != null;
        }

        public bool ShouldSerializeDepartment()
        {
            return Department != null;
        }

        public bool ShouldSerializeManagerId()
        {
            return ManagerId != null;
        }

        public bool ShouldSerializeEmployeeId()
        {
            return EmployeeId != null;
        }

        public bool ShouldSerializeBusinessPhones()
        {
            return BusinessPhones != null;
        }

        public bool ShouldSerializeMobilePhones()
        {
            return MobilePhones != null;
        }

        public bool ShouldSerializeUsageLocation()
        {
            return UsageLocation != null;
        }

        public bool ShouldSerializeCountry()
        {
            return Country != null;
        }

        public bool ShouldSerializeCity()
        {
            return City != null;
        }

        public bool ShouldSerializeHasLicenses()
        {
            return HasLicenses != null;
        }

        public bool ShouldSerializeCreated()
        {
            return Created != null;
        }

        public bool ShouldSerializePasswordLastChanged()
        {
            return PasswordLastChanged != null;
        }

        public bool ShouldSerializeLanguage()
        {
            return Language != null;
        }

        public bool ShouldSerializeManagerDisplay()
        {
            return ManagerDisplay != null;
        }

        public bool ShouldSerializeManagerEmail()
        {
            return ManagerEmail != null;
        }
    }
}
