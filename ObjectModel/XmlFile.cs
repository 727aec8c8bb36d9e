using System;
using System.IO;
using System.Xml.Serialization;

namespace Microsoft.StaticDriverVerifier.StaticDV.ObjectModel
{
    /// <summary>
    /// Reads and writes the object model's classes as plain XML files.
    /// </summary>
    internal static class XmlFile
    {
        /// <summary>
        /// read an object of the given type from a file; throws when the file is missing or unreadable
        /// </summary>
        public static object Read(Type type, String path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return new XmlSerializer(type).Deserialize(stream);
            }
        }

        /// <summary>
        /// read an object of the given type from a file, or null when the file is missing, partial or unreadable
        /// </summary>
        public static object TryRead(Type type, String path)
        {
            try
            {
                return Read(type, path);
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// write an object to a file, replacing it; false on an I/O error
        /// </summary>
        public static bool Write(object value, String path)
        {
            try
            {
                using (FileStream stream = File.Create(path))
                {
                    new XmlSerializer(value.GetType()).Serialize(stream, value);
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
