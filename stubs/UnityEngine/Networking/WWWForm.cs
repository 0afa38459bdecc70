// Stand-in for UnityEngine.WWWForm (Unity engine), written for this project: builds the form body
// for real, multipart with the binary data it holds (empty, url-encoded, when it holds none).
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<string> m_Names = new List<string>();
        private readonly List<byte[]> m_Values = new List<byte[]>();
        private readonly List<string> m_FileNames = new List<string>();
        private readonly List<string> m_Types = new List<string>();
        private readonly string m_Boundary;
        private bool m_Multipart;

        public WWWForm()
        {
            m_Boundary = "----UnityFormBoundary" + System.Guid.NewGuid().ToString("N").Substring(0, 16);
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_Multipart = true;
            m_Names.Add(fieldName);
            m_Values.Add(contents ?? new byte[0]);
            m_FileNames.Add(fileName ?? fieldName + ".dat");
            m_Types.Add(mimeType ?? "application/octet-stream");
        }

        /// <summary>
        /// Internal here, as is data; both are public on Unity's WWWForm.
        /// </summary>
        internal Dictionary<string, string> headers
        {
            get
            {
                Dictionary<string, string> h = new Dictionary<string, string>();
                h["Content-Type"] = m_Multipart ? "multipart/form-data; boundary=\"" + m_Boundary + "\"" : "application/x-www-form-urlencoded";
                return h;
            }
        }

        /// <summary>
        /// This stub has only binary fields, so a form without them gives an empty body, never
        /// url-encoded fields.
        /// </summary>
        internal byte[] data
        {
            get
            {
                using (MemoryStream s = new MemoryStream())
                {
                    if (m_Multipart)
                    {
                        for (int i = 0; i < m_Names.Count; i++)
                        {
                            string head = "--" + m_Boundary + "\r\nContent-Type: " + m_Types[i] + "\r\nContent-disposition: form-data; name=\"" + m_Names[i] + "\"";
                            if (m_FileNames[i] != null) head += "; filename=\"" + m_FileNames[i] + "\"";
                            head += "\r\n\r\n";
                            Write(s, head);
                            s.Write(m_Values[i], 0, m_Values[i].Length);
                            Write(s, "\r\n");
                        }
                        Write(s, "--" + m_Boundary + "--");
                    }
                    return s.ToArray();
                }
            }
        }

        private static void Write(Stream s, string text)
        {
            byte[] b = Encoding.UTF8.GetBytes(text);
            s.Write(b, 0, b.Length);
        }
    }
}
