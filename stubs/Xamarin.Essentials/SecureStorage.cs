// Stand-in for Xamarin.Essentials' SecureStorage on Android: values are kept AES-encrypted in
// SecureStorage.json in the app's data folder (APP_DATA_DIR, set by the host). The key, which the phone's
// Android Keystore holds on a device, is kept in the host's keystore file beside that folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static readonly object Lock = new object();

        static string DataFolder => Path.GetFullPath(Environment.GetEnvironmentVariable("APP_DATA_DIR") ?? Path.Combine(".run", "app-data"));

        static string ValuesPath => Path.Combine(DataFolder, "SecureStorage.json");

        public static Task<string> GetAsync(string key)
        {
            lock (Lock)
            {
                if (!Load().TryGetValue(key, out var stored))
                    return Task.FromResult<string>(null);
                var bytes = Convert.FromBase64String(stored);
                using (var aes = NewAes(bytes.Take(16).ToArray()))
                using (var decryptor = aes.CreateDecryptor())
                    return Task.FromResult(Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 16, bytes.Length - 16)));
            }
        }

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            lock (Lock)
            {
                var values = Load();
                using (var aes = NewAes(RandomNumberGenerator.GetBytes(16)))
                using (var encryptor = aes.CreateEncryptor())
                {
                    var plain = Encoding.UTF8.GetBytes(value);
                    var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    values[key] = Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
                }
                Directory.CreateDirectory(DataFolder);
                File.WriteAllText(ValuesPath, JsonSerializer.Serialize(values));
                return Task.CompletedTask;
            }
        }

        static Dictionary<string, string> Load() => File.Exists(ValuesPath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(ValuesPath))
            : new Dictionary<string, string>();

        /// <summary>AES with the phone's key (made on first use) and the given IV.</summary>
        static Aes NewAes(byte[] iv)
        {
            var keyPath = Path.Combine(Path.GetDirectoryName(DataFolder), "keystore");
            if (!File.Exists(keyPath))
                File.WriteAllBytes(keyPath, RandomNumberGenerator.GetBytes(32));
            var aes = Aes.Create();
            aes.Key = File.ReadAllBytes(keyPath);
            aes.IV = iv;
            return aes;
        }
    }
}
