// Stand-in for Redemption's SafeMailItem and Attachment (not served here): reads Body, HTMLBody and the attachment
// file names of the Outlook item it is given.
using System.Collections;
using System.Collections.Generic;

namespace Redemption
{
    public class SafeMailItem
    {
        public object Item { get; set; }

        public string Body => ComProps.Get(Item, "Body") as string;

        public string HTMLBody => ComProps.Get(Item, "HTMLBody") as string;

        public IEnumerable Attachments
        {
            get
            {
                var list = new List<Attachment>();
                if (ComProps.Get(Item, "Attachments") is IEnumerable attachments)
                {
                    foreach (var attachment in attachments)
                    {
                        list.Add(new Attachment { FileName = ComProps.Get(attachment, "FileName") as string });
                    }
                }

                return list;
            }
        }
    }

    public class Attachment
    {
        public string FileName { get; set; }
    }
}
