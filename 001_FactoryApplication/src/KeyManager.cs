/*
 * Checks whether this machine is registered, using values kept under the current user's registry.
 * A registry value named by REGISTRY_KEY holds JSON with a password and a Base64 message.
 * CheckRegistry decrypts that message with the stored password and compares the result with the
 * processor ID and disk model read through WMI. Encrypt and Decrypt share one byte layout: salt,
 * then IV, then AES ciphertext, with the key derived from the password by PBKDF2.
 */
namespace FactoryApplication
{
    using System.Management;
    using System.Security.Cryptography;
    using Microsoft.AspNetCore.Cryptography.KeyDerivation;
    using Microsoft.Win32;

    // 机器序列号以及DiskID
    internal class KeyManager
    {
        // 定义部分
        public static readonly string REGISTRY_KEY = "REGISTRY_KEY";
        /// <summary>
        /// Every registry read and write goes under HKEY_CURRENT_USER at this path.
        /// </summary>
        private static readonly string SubKey = "SOFTWARE\\UpperComputer";

        // 实体定义
        public class RegistryEntity
        {
            /// <summary>
            /// Stored next to the ciphertext so that CheckRegistry can decrypt it without any other
            /// input.
            /// </summary>
            public required string Password { get; set; }

            public required string RegistryMessage { get; set; }
        }

        // 获取机器序号
        public static string GetCpuID()
        {
            try
            {
                string cpuInfo = string.Empty;
                ManagementClass cimobject = new ManagementClass("Win32_Processor");
                ManagementObjectCollection moc = cimobject.GetInstances();
                // When there are several processors, each one overwrites cpuInfo, so only the last
                // instance's ID is returned.
                foreach (ManagementObject mo in moc)
                {
                    cpuInfo = mo.Properties["ProcessorId"].Value.ToString();
                }

                moc = null;
                cimobject = null;
                return cpuInfo;
            }
            catch
            {
                // Any failure, including a null ProcessorId, gives "unknown", which can never
                // equal a stored ID that was read successfully.
                return "unknown";
            }
        }

        // 获取磁盘型号
        public static string GetDiskID()
        {
            try
            {
                string hDid = string.Empty;
                ManagementClass cimobject = new ManagementClass("Win32_DiskDrive");
                ManagementObjectCollection moc = cimobject.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    // As with the CPU, the model of the last drive listed is the one kept.
                    hDid = mo.Properties["Model"].Value.ToString();
                }

                moc = null;
                cimobject = null;
                return hDid;
            }
            catch
            {
                return "unknown";
            }
        }

        // 加密
        public static string Encrypt(string plainText, string password, byte[] salt)
        {
            using (var aes = Aes.Create())
            {
                // PBKDF2 with HMAC-SHA256 over 10000 iterations yields 32 bytes, so AES runs with
                // a 256-bit key.
                var key = KeyDerivation.Pbkdf2(password, salt, KeyDerivationPrf.HMACSHA256, 10000, 32);
                aes.Key = key;
                // A fresh random IV on each call means the same plaintext encrypts differently
                // every time.
                aes.GenerateIV();

                using (var ms = new MemoryStream())
                {
                    // The salt and IV are written before the ciphertext so that Decrypt can read
                    // them back. Decrypt reads exactly 16 salt bytes, so the salt passed in must
                    // be 16 bytes long.
                    ms.Write(salt, 0, salt.Length);
                    ms.Write(aes.IV, 0, aes.IV.Length);

                    using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        using (var writer = new StreamWriter(cs))
                        {
                            writer.Write(plainText);
                        }
                    }

                    // The array is taken only after the writer and the crypto stream are disposed,
                    // which writes the final padded block. MemoryStream.ToArray still works after
                    // the stream has been closed.
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        // 解密
        public static string Decrypt(string cipherText, string password)
        {
            var fullCipher = Convert.FromBase64String(cipherText);

            using (var aes = Aes.Create())
            {
                using (var ms = new MemoryStream(fullCipher))
                {
                    // The layout is 16 bytes of salt, then 16 bytes of IV, then the ciphertext. A
                    // truncated input fails here, before any key is derived.
                    var salt = new byte[16];
                    if (ms.Read(salt, 0, salt.Length) != salt.Length)
                    {
                        throw new CryptographicException("无效的密文：盐值缺失");
                    }

                    var key = KeyDerivation.Pbkdf2(password, salt, KeyDerivationPrf.HMACSHA256, 10000, 32);
                    aes.Key = key;

                    // AES has a 128-bit block, so this is 16 bytes.
                    var iv = new byte[aes.BlockSize / 8];
                    if (ms.Read(iv, 0, iv.Length) != iv.Length)
                    {
                        throw new CryptographicException("无效的密文：IV 缺失");
                    }

                    aes.IV = iv;

                    using (var decryptor = aes.CreateDecryptor())
                    {
                        // The crypto stream reads on from the current position of ms, which is now
                        // just past the salt and IV.
                        using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                        {
                            using (var reader = new StreamReader(cs))
                            {
                                return reader.ReadToEnd();
                            }
                        }
                    }
                }
            }
        }

        // 保存注册表
        public static bool SaveToRegistry(string keyName, string value)
        {
            try
            {
                // CreateSubKey opens the key, or creates it if it is missing. Errors are logged
                // and turned into false rather than thrown.
                using (RegistryKey? key = Registry.CurrentUser.CreateSubKey(SubKey))
                {
                    if (key != null)
                    {
                        key.SetValue(keyName, value);
                        Console.WriteLine("Value saved successfully.");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("Failed to create registry key.");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in SaveToRegistry: " + ex.Message);
                return false;
            }
        }

        // 读取注册表
        public static string ReadFromRegistry(string keyName)
        {
            using (RegistryKey? key = Registry.CurrentUser.OpenSubKey(SubKey))
            {
                if (key != null)
                {
                    var result = key.GetValue(keyName);
                    // A missing value and a missing key both give an empty string, which
                    // CheckRegistry treats as not registered.
                    return result?.ToString() ?? string.Empty;
                }
                else
                {
                    Console.WriteLine("Registry key not found.");
                    return string.Empty;
                }
            }
        }

        // 核对注册表信息
        public static bool CheckRegistry()
        {
            string RegistryInfo = ReadFromRegistry(REGISTRY_KEY);
            string CPUID = GetCpuID();
            string DISKID = GetDiskID();

            if (!string.IsNullOrEmpty(RegistryInfo))
            {
                RegistryEntity entity = JsonTool.DeserializeJSON<RegistryEntity>(RegistryInfo);
                // Exceptions from decryption, such as a bad password or corrupt data, are not
                // caught here and reach the caller.
                string plaintext = Decrypt(entity.RegistryMessage, entity.Password);   // 读的时候密码取决定因素一定得保存

                if (string.IsNullOrEmpty(plaintext))
                {
                    Console.WriteLine("注册信息为空");
                    return false;
                }

                // The plaintext is expected to be "CPUID+DISKID". For example, "ABC+XYZ" splits
                // into ["ABC", "XYZ"], and any parts after the second are ignored.
                string[] IDs = plaintext.Split("+");
                // Both IDs must match exactly; comparison is case-sensitive and ordinal.
                if (IDs.Length < 2 || !IDs[0].Equals(CPUID) || !IDs[1].Equals(DISKID))
                {
                    Console.WriteLine("CpuID或DiskID错误", CPUID, DISKID);
                    return false;
                }

                return true;
            }
            else
            {
                Console.WriteLine("注册信息为空");
                return false;
            }
        }
    }
}
