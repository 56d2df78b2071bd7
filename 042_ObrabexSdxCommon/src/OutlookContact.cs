/*
 * An Outlook-sourced contact adds an entry ID, a modification time and an Exchange flag to
 * SdxContact. The collection keys contacts by EntryID and offers filtered, lookup and in-place
 * replace operations.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace Obrabex.Sdx.Common
{
  [Serializable]
  public class OutlookContact : SdxContact
  {
    public string EntryID;

    public DateTime LastModificationTime;

    public bool InExchange;
  }

  [Serializable]
  public class OutlookContacts : KeyedCollection<string, OutlookContact>
  {
    public List<OutlookContact> GetContacts()
    {
      var retVal = new List<OutlookContact>();
      foreach (OutlookContact item in Items)
      {
        // Keeps only contacts not flagged InExchange whose primary address has a non-empty email.
        if (!item.InExchange && item.PrimaryAddress != null && !string.IsNullOrEmpty(item.PrimaryAddress.EmailAddress))
        {
          retVal.Add(item);
        }
      }
      return retVal;
    }

    public OutlookContact GetContact(string entryID)
    {
      // This is a linear scan over Items, returning null when no EntryID matches.
      foreach (OutlookContact item in Items)
      {
        if (item.EntryID == entryID)
        {
          return item;
        }
      }
      return null;
    }

    public void Update(OutlookContact contact)
    {
      // Replaces the first item with a matching EntryID through the indexer, which keeps the key
      // lookup current. With no match, nothing changes.
      for (var loop = 0; loop < Count; loop++)
      {
        if (this[loop].EntryID.Equals(contact.EntryID))
        {
          this[loop] = contact;
          break;
        }
      }
    }

    public bool Exists(string entryID)
    {
      foreach (OutlookContact item in Items)
      {
        if (item.EntryID == entryID)
        {
          return true;
        }
      }
      return false;
    }

    #region Override Methods

    /// <summary>
    /// Get the Unique key for current record.
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    protected override string GetKeyForItem(OutlookContact item)
    {
      return item.EntryID;
    }

    #endregion
  }


}
