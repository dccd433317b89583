/*
 * Loads and saves a list of ACE server entries as XML. The last loaded list is kept in a static
 * field, which GetServers hands back. On load, version-0 entries are upgraded and the file is
 * written back. Two separate string ciphers sit beside this: a TripleDES pair whose decrypt
 * swallows errors, and an AES pair whose key is derived with PBKDF2 and whose decrypt lets errors
 * escape. Each cipher call builds its own provider, so no crypto state is shared between calls.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Security.Cryptography;

namespace TorraTra.Helper
{
    public class ACEServers
    {
        private static ctreeACEServers servers;
        public static ctreeACEServers Load(string filename)
        {
            XmlSerializer SerializerObj = new XmlSerializer(typeof(ctreeACEServers));

            // Any failure, such as a missing file or malformed XML, leaves a new empty list in
            // place of an exception from deserialization.
            try
            {
                using (XmlReader reader = XmlReader.Create(filename))
                    servers = (ctreeACEServers)SerializerObj.Deserialize(reader);
            }
            catch
            {
                servers = new ctreeACEServers();
            }
            bool needUpgrade = false;
            foreach (ACEServer item in servers.Items)
            {
                // The password is read while Version is still 0 and assigned back after Version
                // becomes 1. Any upgraded entry causes the whole list to be saved over the same
                // file.
                if (item.Version == 0)
                {
                    string password = item.UserPassword;
                    item.Version = 1;
                    item.UserPassword = password;
                    needUpgrade = true;
                }
            }
            if (needUpgrade)
                Save(servers, filename);
            return servers;
        }
        public static void Save(ctreeACEServers servers, string filename)
        {
            XmlSerializer SerializerObj = new XmlSerializer(typeof(ctreeACEServers));
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            // Mapping an empty prefix to an empty namespace keeps the serializer from adding the
            // xsi and xsd namespace declarations to the root element.
            namespaces.Add("", "");
            XmlWriterSettings settings = new XmlWriterSettings();

            settings.OmitXmlDeclaration = false;
            settings.Indent = true;
            settings.Encoding = Encoding.ASCII;

            XmlWriter writer = XmlWriter.Create(filename, settings);
            SerializerObj.Serialize(writer, servers, namespaces);
            writer.Close();
        }
        /// <summary>
        /// Returns whatever the most recent Load stored, and null until Load has run.
        /// </summary>
        public static ctreeACEServers GetServers()
        {
            return servers;
        }
        private static readonly string IV = "TRIPLEDES_IV_PLACEHOLDER";
        private static readonly string Key = "TRIPLEDES_KEY_PLACEHOLDER";
        public static string GetEncryptedValue(string inputValue)
        {
            TripleDESCryptoServiceProvider provider = GetCryptoProvider();

            MemoryStream memstream = new MemoryStream();
            CryptoStream crystream = new CryptoStream(memstream, provider.CreateEncryptor(), CryptoStreamMode.Write);
            byte[] buffer = (new UTF8Encoding()).GetBytes(inputValue);
            crystream.Write(buffer, 0, buffer.Length);
            // FlushFinalBlock pads and emits the last block, so the memory stream holds the full
            // ciphertext before ToArray reads it.
            crystream.FlushFinalBlock();
            byte[] cipherbytes = memstream.ToArray();
            crystream.Close();
            memstream.Close();
            return Convert.ToBase64String(cipherbytes);
        }
        private static TripleDESCryptoServiceProvider GetCryptoProvider()
        {
            // Key and IV are Base64-decoded on every call, and the provider keeps its default CBC
            // mode and PKCS7 padding.
            return new TripleDESCryptoServiceProvider()
            {
                IV = Convert.FromBase64String(IV),
                Key = Convert.FromBase64String(Key),
            };
        }
        /// <summary>
        /// Reverses GetEncryptedValue. Any failure, such as non-Base64 input or bad padding,
        /// returns an empty string, which callers cannot tell apart from an encrypted empty string.
        /// </summary>
        public static string GetDecryptedValue(string inputValue)
        {
            try
            {
                TripleDESCryptoServiceProvider provider = GetCryptoProvider();

                byte[] cipherbytes = Convert.FromBase64String(inputValue);
                MemoryStream memstream = new MemoryStream();
                CryptoStream crystream = new CryptoStream(memstream, provider.CreateDecryptor(), CryptoStreamMode.Write);
                crystream.Write(cipherbytes, 0, cipherbytes.Length);
                crystream.FlushFinalBlock();
                crystream.Close();
                return (new UTF8Encoding()).GetString(memstream.ToArray());
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Encrypt a string with AES. Return the encrypted cipher as a Base64 string.
        /// </summary>
        /// <param name="raw">String to be encrypted</param>
        /// <returns></returns>
        public static string Encrypt(string raw)
        {
            using (var csp = new AesCryptoServiceProvider())
            {
                ICryptoTransform e = GetCryptoTransform(csp, true);
                byte[] inputBuffer = System.Text.Encoding.UTF8.GetBytes(raw);
                return Convert.ToBase64String(e.TransformFinalBlock(inputBuffer, 0, inputBuffer.Length));
            }
        }

        /// <summary>
        /// Decrypt a Base64 string encrypted with AES. Return the clear string.
        /// </summary>
        /// <param name="encrypted">encrypted string</param>
        /// <returns></returns>
        public static string Decrypt(string encrypted)
        {
            // Unlike GetDecryptedValue, bad Base64 or padding errors propagate as exceptions here.
            using (var csp = new AesCryptoServiceProvider())
            {
                ICryptoTransform e = GetCryptoTransform(csp, false);

                byte[] cipherbytes = Convert.FromBase64String(encrypted);
                byte[] resultArray = e.TransformFinalBlock(cipherbytes, 0, cipherbytes.Length);
                return Encoding.UTF8.GetString(resultArray);
            }
        }

        private static ICryptoTransform GetCryptoTransform(AesCryptoServiceProvider csp, bool encrypting)
        {
            csp.Mode = CipherMode.CBC;
            csp.Padding = PaddingMode.PKCS7;

            // See http://msdn.microsoft.com/en-us/library/system.security.cryptography.rfc2898derivebytes.getbytes.aspx
            string passphrase = "PASSPHRASE_PLACEHOLDER";
            string salt = "SALT_PLACEHOLDER";
            string iv = "AES_IV_PLACEHOLDER";

            // PBKDF2 with 65536 iterations runs on every Encrypt or Decrypt call, and taking 16
            // bytes gives an AES-128 key.
            var spec = new Rfc2898DeriveBytes(System.Text.Encoding.UTF8.GetBytes(passphrase), System.Text.Encoding.UTF8.GetBytes(salt), 65536);
            var key = spec.GetBytes(16);

            // The UTF-8 bytes of the IV string must be exactly 16 bytes, the AES block size, or
            // the IV setter throws.
            csp.IV = System.Text.Encoding.UTF8.GetBytes(iv);
            csp.Key = key;
            if (encrypting)
            {
                return csp.CreateEncryptor();
            }
            return csp.CreateDecryptor();
        }

    }
}
