/*
 * Holds the file path and encoding shared by the readers and writers; the encoding is UTF-8 unless
 * changed through the property.
 */
using System.Text;

namespace VRHands
{
    public class JsonUtilBase
    {
        protected string m_FilePath;
        protected Encoding m_Encoding = Encoding.UTF8;

        public JsonUtilBase(string fullPath)
        {
            m_FilePath = fullPath;
        }

        public Encoding Encoding { get => m_Encoding; set => m_Encoding = value; }
    }
}
