using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.ComponentModel;
using UltraViewEVP.Configuration.Registry;
using UltraViewEVP.Tools;

namespace UltraViewEVP.Vos
{
    /// <summary>
    /// Reference to a video plugin configuration file. Equality and hash cover FileName and
    /// Revision only.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class VideoProcessingConfiguration : RequiredFile
    {
        private RequiredFileType fileType = RequiredFileType.VideoPluginConfiguration;

        /// <summary>
        /// Writes nothing when FileName is null or empty. Revision, size and hash are read from the
        /// file itself.
        /// </summary>
        public override void SerializeRegistry(VWRegistryNode inRegistryNode)
        {
            if (String.IsNullOrEmpty(FileName))
                return;
            
            // The configuration export only exports the filename, but the registry
            // requires extra details like revision, size and md5 hash. In order
            // to provide these extra data, I must search the Data folder for the
            // expect file. In particular, the revision is in the filename so it's
            // not provided explicitly.
            FileInfo fileInfo = null;

            //Get the full path of the file as "C:\configuration name\UltraViewEVP\UltraViewEVP.Surveillance.Common\VideoStorageProcessing\VideoProcessing.xml"
            foreach(ExternalFile file in ((VwConfiguration)Parent.Parent.Parent.Parent).FileList)
            {
                // There is no break, so the last matching entry wins. A listed file missing on
                // disk returns before any node is written. A name absent from FileList still gets
                // the empty type node below.
                if (file.Filename == this.FileName)
                {
                    string fullFilename = Path.GetFullPath(Path.Combine(file.DirectoryPath,file.Filename));
                    if (!File.Exists(fullFilename))
                        return;
                    fileInfo = new FileInfo(fullFilename);
                }
            }

            // The node name is the string value of the file type enum.
            VWRegistryNode fileNode = inRegistryNode.AddSubNode(EnumDescription.GetValue(this.fileType));
            if (fileInfo != null)
            {
                VWRegistryNode subNode = fileNode.AddSubNode(fileInfo.Name);
                subNode.AddSubKey("Revision", Revision);
                subNode.AddSubKey("Size", (int)fileInfo.Length);
                using FileStream fs = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read);
                using StreamReader reader = new StreamReader(fs);
                string fileContent = reader.ReadToEnd();
                // The hash covers the text after it is decoded and then re-encoded with
                // Encoding.Default, not the raw bytes on disk.
                subNode.AddSubKey("MD5Hash", GetMd5Hash(fileContent));
            }
        }

        /// <summary>
        /// "Config" holds the file name. Revision is read from "Required
        /// Files/PluginsConfig/&lt;FileName&gt;" two levels up, so that node must already exist.
        /// </summary>
        public override void DeserializeRegistry(VWRegistryNode inRegistryNode)
        {
            FileName = inRegistryNode.SubKeys["Config"].KeyValueStr;

            VWRegistryNode fileNode = inRegistryNode.SuperNode.SuperNode.SubNodes["Required Files"].SubNodes["PluginsConfig"].SubNodes[this.FileName];
            Revision = fileNode.SubKeys["Revision"].KeyValueInt;
        }

        /// <summary>
        /// Returns lowercase hex, two digits per byte, e.g. 0x0A gives "0a", which makes 32
        /// characters for the 16 MD5 bytes.
        /// </summary>
        static string GetMd5Hash(string input)
        {
            // Create a new instance of the MD5CryptoServiceProvider object.
            MD5 md5 = new MD5CryptoServiceProvider();

            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5.ComputeHash(Encoding.Default.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }
    }
}
