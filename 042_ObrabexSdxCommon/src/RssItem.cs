/*
 * A feed entry with a read flag, identified by an integer ID. Only the ID drives IEquatable
 * equality and the hash code.
 */
using System;

namespace Obrabex.Sdx.Common
{
  [Serializable]
  public class RssItem : IEquatable<RssItem>
  {
    public DateTime Date { get; set; }

    public string Title { get; set; }

    public string Description { get; set; }

    public string Link { get; set; }

    public int ID { get; set; }

    public bool Read { get; set; }

    public RssItem()
    {
    }

    public RssItem(string title, string description, string link, DateTime date, int clientGuid)
    {
      Title = title;
      Description = description;
      Link = link;
      Date = date;
      // The last constructor argument becomes ID.
      ID = clientGuid;
    }

    public override string ToString()
    {
      // For ID 7, unread, titled News, this gives "[7] <short date> Read=False News <link>".
      return string.Format("[{4}] {0} Read={1} {2} <{3}>", Date.ToShortDateString(), Read, Title, Link, ID);
    }

    public override int GetHashCode()
    {
      return ID;
    }

    public bool Equals(RssItem other)
    {
      if (ReferenceEquals(other, null))
      {
        return false;
      }
      return ID.Equals(other.ID);
    }
  }
}
