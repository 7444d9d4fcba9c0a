/*
 * Writes a string to the stored path with the chosen encoding, overwriting any existing file; on
 * failure it logs the message.
 */
using System;
using System.IO;
using UnityEngine;

namespace VRHands
{
    public class JsonWriterBase : JsonUtilBase
    {
        public JsonWriterBase(string fullPath) : base(fullPath)
        {
        }
        protected virtual void WriteToFile(string json)
        {
            try
            {
                using StreamWriter sw = new StreamWriter(m_FilePath, false, m_Encoding);
                sw.Write(json);
                sw.Close();
                sw.Dispose();
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

    }
}
