/*
 * Writes a file, byte array, image or text straight into the current ASP.NET response as a
 * download or page, then ends the request. WriteData picks a path by the runtime type of its
 * argument: byte arrays and file paths go through PrepareResponce and then a writer that adds
 * attachment headers, while a DownloadFileDescription is unpacked and passed back into WriteData.
 * Each public method clears the buffered response first and calls CompleteRequest last, so the
 * body holds only what the method writes.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using IxbeDor.Insight.DataDefs;

namespace WcfDataService.Code
{
  public static class HttpResponceHelprer
  {
    public static void WriteData(Object data, string contentType = null, String fileName = null)
    {
      var response = HttpContext.Current.Response;
      PrepareResponce(response, contentType);
      // Any other type, including null, gets the prepared headers and an empty body.
      if (data is byte[])
        WriteBinaryData(response, (byte[]) data, fileName);
      else if (data is string)
        WriteDataFromFile(response, (string) data);
      else if (data is DownloadFileDescription)
      {
        var downloadFileDescription = (DownloadFileDescription) data;
        // The nested call prepares the response again with the description's content type, so its
        // headers replace the outer ones; FileName "report" with FileExt "csv" gives "report.csv".
        WriteData(downloadFileDescription.Data, downloadFileDescription.ContentType,
          downloadFileDescription.FileName + "." + downloadFileDescription.FileExt);
      }

      // CompleteRequest skips the later pipeline events, so no other handler adds output after
      // this data.
      HttpContext.Current.ApplicationInstance.CompleteRequest();
    }

    private static void PrepareResponce(HttpResponse response, string contentType = null)
    {
      // Output is buffered so that Clear and ClearHeaders can still drop anything written earlier
      // in the request.
      response.BufferOutput = true;
      response.Clear();
      response.ClearHeaders();
      // With no content type given, the browser is sent a generic download type.
      response.ContentType = String.IsNullOrEmpty(contentType) ? "application/force-download" : contentType;
      response.ContentEncoding = Encoding.Unicode;
      response.AddHeader("X-Content-Type-Options", "nosniff");
      response.AddHeader("X-Download-Options", "noopen");
    }

    /// <summary>
    /// The string is taken as a path on the server: the header uses only its last segment, and the
    /// file contents fill the body.
    /// </summary>
    private static void WriteDataFromFile(HttpResponse response, String filePath)
    {
      response.AddHeader(
        "content-disposition", "attachment;filename=\"" + Path.GetFileName(filePath) + "\"");
      response.AddHeader("content-transfer-encoding", "binary");

      // A missing file still gets the attachment headers, so the client receives an empty
      // download.
      if (File.Exists(filePath))
      {
        response.WriteFile(filePath);
      }
    }

    private static void WriteBinaryData(HttpResponse response, Byte[] exportData, String fileName = null)
    {
      // A null or empty name falls back to a fixed file name.
      if (String.IsNullOrEmpty(fileName))
        fileName = String.Format("Project_Export.xml");
      response.AddHeader("content-disposition", "attachment;filename=\"" + fileName + "\"");
      response.AddHeader("content-transfer-encoding", "binary");
      if (exportData != null)
        response.BinaryWrite(exportData);
    }

    /// <summary>
    /// Unlike the other writers, this skips PrepareResponce, so it adds no attachment or extra
    /// headers and keeps the default encoding.
    /// </summary>
    public static void WriteImage(byte[] image)
    {
      var response = HttpContext.Current.Response;
      response.BufferOutput = true;
      response.Clear();
      response.ClearHeaders();
      response.ContentType = "image/png";
      if (image != null)
        response.BinaryWrite(image);
      HttpContext.Current.ApplicationInstance.CompleteRequest();
    }

    public static void WriteText(string documentation, bool html)
    {
      var response = HttpContext.Current.Response;
      PrepareResponce(response, html ? "text/html" : "text/xml");
      // This must follow PrepareResponce, which sets UTF-16; overriding it here makes the text go
      // out as UTF-8.
      response.ContentEncoding = Encoding.UTF8;
      response.Write(documentation);
      HttpContext.Current.ApplicationInstance.CompleteRequest();
    }
  }
}
