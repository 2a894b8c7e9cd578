/*
 * Builds a multipart/form-data request body as bytes. Text fields from the NameValueCollection
 * come first, then each stream from the files dictionary; a boundary delimiter opens each part and
 * the closing delimiter ends the body. Both writers share firstLoop, so only the very first part,
 * whichever kind it is, gets the delimiter without a leading CRLF.
 */
using System.Collections.Generic;
using System.IO;
using System.Collections.Specialized;
using System.Text;
using ElbeTor.VelvoDor.WinInterop;

namespace ElbeTor.VelvoDor.InternetHelper
{
  internal class MultipartFormData
  {
    public MultipartFormData(string boundary, NameValueCollection inputs, Dictionary<string, Stream> files)
    {
      _boundary = boundary;
      _inputs = inputs;
      _files = files;

      // With boundary "b" these give "\r\n--b\r\n" between parts, "--b\r\n" before the first part
      // and "\r\n--b--\r\n" at the end; the leading CRLF ends the previous part's content.
      boundarybytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
      boundarybytesF = Encoding.ASCII.GetBytes("--" + boundary + "\r\n");
      boundarybytesL = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
    }


    #region Private Fields

    private const string FILE_CONTENT_TYPE = "application/octet-stream";

    private string _boundary;

    private NameValueCollection _inputs;

    private Dictionary<string, Stream> _files;

    private byte[] boundarybytes;
    private byte[] boundarybytesF;
    private byte[] boundarybytesL;

    /// <summary>
    /// Never reset, so it carries across WriteInputs, WriteFiles and any later GetHtmlBody call on
    /// the same instance.
    /// </summary>
    private bool firstLoop = true;

    #endregion

    #region Public Methods
    /// <summary>
    /// With no inputs and no files, the body is only the closing delimiter.
    /// </summary>
    public byte[] GetHtmlBody()
    {
      var htmlBody = new MemoryStream();
      if (_inputs != null)
      {
        WriteInputs(htmlBody);
      }

      if (_files != null)
      {
        WriteFiles(htmlBody);
      }
      //Write Ending Boundary
      htmlBody.Write(boundarybytesL, 0, boundarybytesL.Length);

      return StreamHelper.ConvertToArray(htmlBody, true);
    }
    #endregion

    #region Private Methods
    private void WriteInputs(Stream htmlBody)
    {
      //Write Forms
      string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";

      foreach (string key in _inputs.Keys)
      {
        if (firstLoop)
        {
                    htmlBody.Write(boundarybytesF, 0, boundarybytesF.Length);
          firstLoop = false;
        }
        else
        {
                    htmlBody.Write(boundarybytes, 0, boundarybytes.Length);
        }

        // The value follows the blank line directly with no trailing CRLF; the next delimiter
        // supplies it.
        string formItem = string.Format(headerTemplate, key, _inputs[key]);
        byte[] formItemBytes = Encoding.UTF8.GetBytes(formItem);
                htmlBody.Write(formItemBytes, 0, formItemBytes.Length);
      }
    }

    private void WriteFiles(Stream htmlBody)
    {
      string headerTemplate =
                "Content-Disposition: form-data; name=\"fileupload[{0}]\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";

      foreach (KeyValuePair<string, Stream> fileUp in _files)
      {
        if (firstLoop)
        {
                    htmlBody.Write(boundarybytesF, 0, boundarybytesF.Length);
          firstLoop = false;
        }
        else
        {
                    htmlBody.Write(boundarybytes, 0, boundarybytes.Length);
        }


        // The index placeholder is filled with an empty string, so every file part is named
        // "fileupload[]"; the dictionary key becomes the filename.
        string headerItem = string.Format(headerTemplate, string.Empty , fileUp.Key, FILE_CONTENT_TYPE);
        byte[] headerBytes = Encoding.UTF8.GetBytes(headerItem);
                htmlBody.Write(headerBytes, 0, headerBytes.Length);

        // Each stream must be seekable: its Length sizes the buffer, and it is rewound before
        // reading, so its current position is ignored.
        var buffer = new byte[fileUp.Value.Length];
        fileUp.Value.Seek(0, SeekOrigin.Begin);
        // One Read may return less than asked, so read until the buffer is full or the stream ends.
        int read = 0, count;
        while (read < buffer.Length && (count = fileUp.Value.Read(buffer, read, buffer.Length - read)) > 0)
        {
          read += count;
        }

                htmlBody.Write(buffer, 0, read);
      }
    }
    #endregion
  }
}
