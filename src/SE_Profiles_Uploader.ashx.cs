/*
 * Accepts an upload of exactly one non-empty file and writes its bytes to a randomly named .xml
 * file in the profiles folder. It then checks whether the same bytes parse as XML. If they do, the
 * response is the saved file's full server path; if not, the response is "error" and the file is
 * deleted. Any other request gets "error" and writes nothing to disk.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using System.Xml;

namespace com.calsabex.plugins.external.kaseya.Webpages.SOLVEREN
{
    public class SE_Profiles_Uploader : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            HttpFileCollection fileCollection = context.Request.Files;

            if (fileCollection.Count == 1 && fileCollection[0].ContentLength >= 1)
            {
                // Save File to Directory
                String filename = Path.GetRandomFileName() + ".xml";
                // One buffer holds the upload for both the disk write and the XML check.
                Byte[] document = new Byte[fileCollection[0].InputStream.Length];
                fileCollection[0].InputStream.Read(document, 0, (int)fileCollection[0].InputStream.Length);

                String filePath = context.Server.MapPath("~/SOLVEREN/profiles/") + filename;
                using (FileStream fs = new FileStream(filePath, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite))
                {
                    fs.Write(document, 0, document.Length);
                }

                context.Response.ContentType = "text/plain";

                XmlDocument xmlDoc = new XmlDocument();
                // A null resolver keeps Load from fetching external DTDs or entities.
                xmlDoc.XmlResolver = null;
                bool success = false;
                try
                {
                    using (MemoryStream ms = new MemoryStream(document))
                    {
                        xmlDoc.Load(ms);
                    }
                    // Any exception from Load skips this line, leaving success false.
                    success = true;
                }
                catch
                { }

                if (success)
                {
                    context.Response.ContentType = "text/plain";
                    context.Response.Write(filePath);
                }
                else
                {
                    context.Response.ContentType = "text/plain";
                    context.Response.Write("error");
                    // The file was saved before parsing, so this removes an upload that did not
                    // parse.
                    File.Delete(filePath);
                }
            }
            else
            {
                context.Response.ContentType = "text/plain";
                context.Response.Write("error");
            }
        }

        public bool IsReusable
        {
            get
            {
                // False makes ASP.NET use a fresh handler instance for every request.
                return false;
            }
        }
    }
}
