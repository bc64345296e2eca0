/*
 * Saves any object as indented JSON text and loads it back into a given type. The text can
 * optionally pass through the string form of EncryptUtils, with DefaultSeed as the key. Both
 * directions use Encoding.Default, and a file must be loaded with the same flag it was saved with.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace VelteRex
{
    public class JsonUtils
    {
        private const int DefaultSeed = 1464615246;

        public static void SaveToFile(string path, object data, bool encrypt)
        {
            string folder = Path.GetDirectoryName(path);
            // An empty directory name means a bare file name, which is written relative to the
            // current directory.
            if (folder.Length > 0)
            {
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
            }

            string output = null;
            string jsonString = JsonConvert.SerializeObject(data, Formatting.Indented);
            if (encrypt)
            {
                output = EncryptUtils.Encrypt(jsonString, DefaultSeed);
            }
            else
            {
                output = jsonString;
            }

            // Passing false overwrites any existing file.
            using (var writer = new StreamWriter(path, false, Encoding.Default))
            {
                writer.Write(output);
            }
        }

        public static object LoadFromFile(string path, Type type, bool decrypt)
        {
            object data = null;
            // A missing file returns null rather than throwing.
            if (File.Exists(path))
            {
                // get data json
                string fileContent = null;
                using (var reader = new StreamReader(path, Encoding.Default))
                {
                    fileContent = reader.ReadToEnd();
                }

                string jsonString = null;
                if (decrypt)
                {
                    jsonString = EncryptUtils.Decrypt(fileContent, DefaultSeed);
                }
                else
                {
                    jsonString = fileContent;
                }

                data = JsonConvert.DeserializeObject(jsonString, type);
            }

            return data;
        }
    }
}
