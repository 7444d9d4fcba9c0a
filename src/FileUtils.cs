/*
 * Static helpers that read or write a whole file, as bytes or as UTF-8 text, logging any exception
 * to the Unity console instead of throwing it.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace VRHands
{
    public static class FileUtils
    {
        public static void WriteToFile(byte[] content, string filePath)
        {
            try
            {
                // A null array writes an empty file rather than failing.
                File.WriteAllBytes(filePath, content ?? new byte[0]);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        public static void WriteToFile(string content, string filePath)
        {
            try
            {
                // The argument false overwrites any existing file rather than appending to it.
                using var sw = new StreamWriter(filePath, false, Encoding.UTF8);
                sw.Write(content);
                sw.Close();
                sw.Dispose();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        public static string ReadFromFile(string filePath)
        {
            // Stays empty when the read fails, so a caller cannot tell a failed read from an empty
            // file.
            var str=string.Empty;
            try
            {
                var sr = new StreamReader(filePath, Encoding.UTF8);
                str = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            return str;
        }

        public static byte[] ReadBytesFromFile(string filePath)
        {
            // Returned as null when the read fails.
            byte[] buffer = null;

            try
            {
                buffer = File.ReadAllBytes(filePath);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            return buffer;
        }
    }
}
