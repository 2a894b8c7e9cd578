/*
 * Builds a multipart/form-data request body in memory from a boundary string, optional text fields
 * and optional named streams. BuildBody writes the fields first and the files second, then writes
 * the closing boundary. Both helpers share the isFirstPart flag. The first part is preceded by
 * "--boundary\r\n", and every later part by "\r\n--boundary\r\n". With boundary "b" and one field
 * x=1, the body is "--b\r\nContent-Disposition: form-data; name=\"x\"\r\n\r\n1\r\n--b--".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Collections.Specialized;

namespace App
{
    //#######################################################################
    //#
    //#
    //#                         Post 数据
    //#
    //#
    //#######################################################################
    class MultipartFormContent
    {
        private const string CONTENT_OCTET_STREAM = "application/octet-stream";
        private string Boundary;
        private NameValueCollection FormData;
        private Dictionary<string, Stream> Files;
        private byte[] ContentPartFirstBoundary;
        private byte[] ContentPartBoundary;
        private byte[] ContentPartLastBoundary;
        /// <summary>
        /// Set only in the constructor and never reset, so a second BuildBody call begins with the
        /// CRLF-prefixed boundary instead of the first-part one.
        /// </summary>
        private bool isFirstPart;

        public MultipartFormContent(string Boundary, NameValueCollection FormData, Dictionary<string, Stream> Files)
        {
            isFirstPart = true;
            this.Boundary = Boundary;
            this.FormData = FormData;
            this.Files = Files;
            // The three delimiters are encoded once here and reused for every part.
            ContentPartFirstBoundary = System.Text.Encoding.UTF8.GetBytes("--" + Boundary + "\r\n");
            ContentPartBoundary = System.Text.Encoding.UTF8.GetBytes("\r\n--" + Boundary + "\r\n");
            ContentPartLastBoundary = System.Text.Encoding.UTF8.GetBytes("\r\n--" + Boundary + "--");
        }
        /// <summary>
        /// 组装 MultipartContentHelper
        /// </summary>
        public byte[] BuildBody()
        {
            MemoryStream stream = new MemoryStream();
            //#### 1、添加 FormData ####//
            if (this.FormData != null)
            {
                this.AddFormDataToMultipart(stream);
            }
            //#### 2、添加 Files ####//
            if (this.Files != null)
            {
                this.AddFilesToMultipart(stream);
            }
            // Always written, so with no fields and no files the body is just "\r\n--" plus the
            // boundary plus "--".
            stream.Write(ContentPartLastBoundary, 0, ContentPartLastBoundary.Length);
            return stream.ToArray(); //将MemoryStream对象写入byte数组。
        }
        private void AddFormDataToMultipart(Stream stream)
        {
            String format = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
            // Enumerating a NameValueCollection yields its keys, and the indexer returns the
            // values of a repeated key joined by commas.
            foreach (string key in FormData)
            {
                string extraInfo = String.Format(format, key, FormData[key]);
                if (this.isFirstPart)
                {
                    stream.Write(ContentPartFirstBoundary, 0, ContentPartFirstBoundary.Length);
                    this.isFirstPart = false;
                }
                else
                {
                    stream.Write(ContentPartBoundary, 0, ContentPartBoundary.Length);
                }
                // The part text is UTF-8 encoded, so non-ASCII names and values go out as
                // multi-byte sequences.
                byte[] parameterBytes = Encoding.UTF8.GetBytes(extraInfo);
                stream.Write(parameterBytes, 0, parameterBytes.Length);
            }
        }

        private void AddFilesToMultipart(Stream stream)
        {
            string filePartHeader = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n";
            foreach (KeyValuePair<string, Stream> file in this.Files)
            {
                if (this.isFirstPart)
                {
                    stream.Write(ContentPartFirstBoundary, 0, ContentPartFirstBoundary.Length);
                    this.isFirstPart = false;
                }
                else //不是第一项数据的话 就只有Boundary
                {
                    stream.Write(ContentPartBoundary, 0, ContentPartBoundary.Length);
                }

                // The name placeholder receives string.Empty and the filename receives the
                // dictionary key. The third argument has no placeholder and is ignored, because
                // the content type is fixed in the template.
                string header = String.Format(filePartHeader, string.Empty, file.Key, CONTENT_OCTET_STREAM);
                byte[] headerbytes = Encoding.UTF8.GetBytes(header);
                stream.Write(headerbytes, 0, headerbytes.Length);
                // Requires a stream that reports Length and can seek. A length above int.MaxValue
                // throws OverflowException because of the checked cast.
                byte[] bytes = new byte[checked((int)file.Value.Length)];
                //add the file body  
                file.Value.Seek(0, SeekOrigin.Begin);
                // A single Read may return fewer bytes than requested, so reading goes on until
                // the buffer is full or the stream ends, and only the bytes read are written.
                int bytesRead = 0, count;
                while (bytesRead < bytes.Length && (count = file.Value.Read(bytes, bytesRead, bytes.Length - bytesRead)) > 0)
                {
                    bytesRead += count;
                }
                stream.Write(bytes, 0, bytesRead);
            }
        }

    }
}
