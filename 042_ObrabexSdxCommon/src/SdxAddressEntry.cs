/*
 * One email address of a contact, with a display name and an address type. Each new entry gets a
 * fresh EntryId.
 */
using System;
using System.Xml.Serialization;

namespace Obrabex.Sdx.Common
{
  [Serializable]
  [XmlRoot("AddressEntry")]
  public class SdxAddressEntry
  {
    public string EmailAddress { get; set; }
    public string DisplayAs { get; set; }
    public AddressType Type { get; set; }

    public Guid EntryId { get; set; }

    public SdxAddressEntry()
    {
      //generate GUID
      EntryId = Guid.NewGuid();
    }

    public override string ToString()
    {
      // A null or empty DisplayAs falls back to EmailAddress, which may itself be null.
      if (string.IsNullOrEmpty(DisplayAs))
      {
        return EmailAddress;
      }
      else
      {
        return DisplayAs;
      }
    }
  }
}
