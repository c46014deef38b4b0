// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook), which is not served
// here and whose Outlook cannot run here: it opens the .msg file with the MsgReader package and
// hands back its body text and its attachments by value. Only the members Form1 calls.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Storage = MsgReader.Outlook.Storage;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlAttachmentType
    {
        olByValue = 1
    }

    public enum OlInspectorClose
    {
        olDiscard = 1
    }

    public class Application
    {
        public NameSpace Session { get; } = new NameSpace();
    }

    public class NameSpace
    {
        public object OpenSharedItem(string path)
        {
            using (Storage.Message message = new Storage.Message(new MemoryStream(File.ReadAllBytes(path)), FileAccess.Read, false))
            {
                MailItem mailItem = new MailItem { Body = message.BodyText };
                mailItem.Attachments.AddRange(message.Attachments.OfType<Storage.Attachment>()
                    .Select(a => new Attachment { FileName = a.FileName, Type = OlAttachmentType.olByValue, Data = a.Data }));
                return mailItem;
            }
        }
    }

    public class MailItem
    {
        public string Body { get; set; }

        public List<Attachment> Attachments { get; } = new List<Attachment>();

        public void Close(OlInspectorClose saveMode)
        {
        }
    }

    public class Attachment
    {
        internal byte[] Data;

        public OlAttachmentType Type { get; set; }

        public string FileName { get; set; }

        public void SaveAsFile(string path)
        {
            File.WriteAllBytes(path, Data);
        }
    }
}
