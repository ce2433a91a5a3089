/*
 * Sends a payload as the whole body of the current ASP.NET response: raw bytes, a server file
 * named by path, a download description, image or font bytes, or text. Each public method takes
 * the response from HttpContext.Current, clears buffered output and headers, sets the content
 * type, writes the body and calls CompleteRequest. WriteData and WriteText share PrepareResponce,
 * which also adds the nosniff and noopen headers, while WriteBinary sets up the response itself
 * without them.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Web;
using IxbeDor.Insight.DataDefs;

namespace WcfDataService.Code
{
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public static class HttpResponceHelprer
    {
        /// <summary>
        /// Writes data to browser
        /// </summary>
        /// <param name="data">data to write</param>
        public static void WriteData(object data, string contentType = null, string fileName = null)
        {
	        var Response = HttpContext.Current.Response;
	        PrepareResponce(Response, contentType);

			// A string is taken as a server file path, not as text to send; any other type leaves
			// headers only and an empty body.
			if (data is byte[])
				WriteBinaryFileData(Response, (byte[])data, fileName);
			else if (data is string)
				WriteDataFromFile(Response, (string)data);
			else if (data is DownloadFileDescription)
			{
				DownloadFileDescription AData = (DownloadFileDescription)data;
				// Recursing sends the description's Data through the same byte[] or string
				// dispatch; "report" and "xlsx" give the name "report.xlsx".
				WriteData(AData.Data, AData.ContentType, AData.FileName + "." + AData.FileExt);
			}
			HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

		private static void PrepareResponce(HttpResponse response, string contentType = null)
        {
			response.BufferOutput = true;
			response.Clear();
			response.ClearHeaders();
			// A null or empty content type falls back to a generic download type.
			response.ContentType = string.IsNullOrEmpty(contentType) ? "application/force-download" : contentType;
            // Callers needing another encoding must set it after this call, as WriteText does.
            response.ContentEncoding = Encoding.Unicode;
            //Disable MIME-type sniffing on IE
            response.AddHeader("X-Content-Type-Options", "nosniff");
            response.AddHeader("X-Download-Options", "noopen");
        }


		private static void WriteDataFromFile(HttpResponse response, string filePath)
        {
			response.AddHeader("content-disposition", $"attachment;filename=\"{Path.GetFileName(filePath)}\"");
			response.AddHeader("content-transfer-encoding", "binary");
			// A missing file raises nothing: the attachment headers still go out with an empty
			// body.
			if (File.Exists(filePath))
				response.WriteFile(filePath);
		}

		private static void WriteBinaryFileData(HttpResponse response, byte[] exportData, string fileName = null)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = $"{"Project"}_Export{".xml"}";
            }

            // Spaces and similar characters are escaped, so "my file.xml" becomes "my%20file.xml"
            // in both filename parameters.
            fileName = HttpUtility.UrlPathEncode(fileName);

			response.AddHeader("content-disposition", $"attachment;filename=\"{fileName}\"; filename*=UTF-8''\"{fileName}");
			response.AddHeader("content-transfer-encoding", "binary");
			if (exportData != null)
                response.BinaryWrite(exportData);
        }

        /// <summary>
        /// Writes png image data to browser
        /// </summary>
        /// <param name="image">image data</param>
        public static void WriteImage(byte[] image)
        {
            WriteBinary(image, "image/png");
        }

        /// <summary>
        /// Writes font data to browser
        /// </summary>
        /// <param name="font">font data</param>
        public static void WriteFont(byte[] font)
        {
			WriteBinary(font, "application/octet-stream");
		}

		private static void WriteBinary(byte[] data, string contentType)
        {
	        var Response = HttpContext.Current.Response;
	        
            // Image and font responses get no disposition, encoding or nosniff headers, since
            // PrepareResponce is not used here.
            Response.BufferOutput = true;
            Response.Clear();
            Response.ClearHeaders();
            Response.ContentType = contentType;
            if (data != null)
                Response.BinaryWrite(data);
			HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Writes html text or the text of WCF SOAP service to browser
        /// </summary>
        /// <param name="documentation">A documentation on the REST, SOAP service</param>
        public static void WriteText(string documentation, bool html)
        {
	        var Response = HttpContext.Current.Response;
	        
	        PrepareResponce(Response, html ? "text/html" : "text/xml");
	        // Must come after PrepareResponce, which sets UTF-16, so the text goes out as UTF-8.
	        Response.ContentEncoding = Encoding.UTF8;
            Response.Write(documentation);
	        HttpContext.Current.ApplicationInstance.CompleteRequest();
        }
    }
}
