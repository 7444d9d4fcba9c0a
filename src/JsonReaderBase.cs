/*
 * Reads the whole file at the stored path with the chosen encoding; on failure it logs the message
 * and returns an empty string.
 */
using System;
using System.IO;
using UnityEngine;

namespace VRHands
{
    public class JsonReaderBase : JsonUtilBase
    {
        public JsonReaderBase(string fullPath) : base(fullPath)
        {
        }
        protected virtual string ReadJsonStr()
        {
            string tmp=string.Empty;
            try
            {
                StreamReader sr = new StreamReader(m_FilePath, m_Encoding);
                tmp = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            return tmp;
        }
    }
}
