// Stands in for the real FolderSync server (the document store's FolderSync.asmx), which cannot be
// had here. It serves a folder of revisions: each file <ID><ext> there is a revision, and
// UpdateOCRResult stores its text as <ID>.ocr.txt beside it.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web.Services;

namespace FolderSync
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(Name = "FolderSyncSoap", ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class FolderSyncService : WebService
    {
        private const string ResultExtension = ".ocr.txt";
        private const int ChunkSize = 64 * 1024;

        private static string Folder
        {
            get { return Environment.GetEnvironmentVariable("FOLDERSYNC_DIR"); }
        }

        [WebMethod]
        public DataSet RevisionIDListForOCR()
        {
            DataTable table = new DataTable("Revisions");
            table.Columns.Add("ID", typeof(int));
            foreach (int id in Revisions().Keys.Where(id => !File.Exists(ResultPath(id))).OrderBy(id => id))
            {
                table.Rows.Add(id);
            }
            DataSet dataSet = new DataSet("RevisionIDList");
            dataSet.Tables.Add(table);
            return dataSet;
        }

        [WebMethod]
        public string GetRevisionFileExtention(int RevisionID)
        {
            return Path.GetExtension(Revisions()[RevisionID]);
        }

        [WebMethod]
        public byte[][] GetRevisionFileImage(int RevisionID)
        {
            byte[] bytes = File.ReadAllBytes(Revisions()[RevisionID]);
            List<byte[]> chunks = new List<byte[]>();
            for (int offset = 0; offset < bytes.Length; offset += ChunkSize)
            {
                byte[] chunk = new byte[Math.Min(ChunkSize, bytes.Length - offset)];
                Buffer.BlockCopy(bytes, offset, chunk, 0, chunk.Length);
                chunks.Add(chunk);
            }
            return chunks.ToArray();
        }

        [WebMethod]
        public int UpdateOCRResult(int RevisionID, string OCRResult)
        {
            File.WriteAllText(ResultPath(RevisionID), OCRResult);
            return RevisionID;
        }

        // Each file <ID><ext> of the folder, by its ID; results are not revisions.
        private static Dictionary<int, string> Revisions()
        {
            Dictionary<int, string> revisions = new Dictionary<int, string>();
            foreach (string path in Directory.GetFiles(Folder).Where(p => !p.EndsWith(ResultExtension)))
            {
                int id;
                if (int.TryParse(Path.GetFileNameWithoutExtension(path), out id))
                {
                    revisions[id] = path;
                }
            }
            return revisions;
        }

        private static string ResultPath(int id)
        {
            return Path.Combine(Folder, id + ResultExtension);
        }
    }
}
