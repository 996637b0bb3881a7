// Stand-in for the automation engine's core (host): evaluating a property's expression, the
// script's variables and session variables, the working folder and the encryption helper. The
// real engine compiles C# expressions; this one knows a variable's name, a string literal and a
// whole number.
using RenlaTo.Core.Enums;
using RenlaTo.Core.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace RenlaTo.Core.Utilities.CommonUtilities
{
    public static class VariableMethods
    {
        /// <summary>
        /// Null or empty gives null; a variable's name gives its value; "..." or @"..." gives the
        /// string; a whole number gives an int; anything else is an error naming the expression.
        /// </summary>
        public static Task<object> EvaluateCode(this string code, IAutomationEngineInstance engine)
        {
            if (string.IsNullOrEmpty(code))
                return Task.FromResult<object>(null);
            code = code.Trim();
            if (engine.Variables.TryGetValue(code, out var value))
                return Task.FromResult(value);
            if (Regex.IsMatch(code, "^@\"(?:[^\"]|\"\")*\"$"))
                return Task.FromResult<object>(code.Substring(2, code.Length - 3).Replace("\"\"", "\""));
            if (Regex.IsMatch(code, "^\"(?:[^\"\\\\]|\\\\.)*\"$"))
                return Task.FromResult<object>(Regex.Unescape(code.Substring(1, code.Length - 2)));
            if (int.TryParse(code, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var number))
                return Task.FromResult<object>(number);
            throw new ArgumentException($"'{code}' is not a variable, a string literal or a whole number");
        }

        /// <summary>A single value becomes a one-item list; a list is converted.</summary>
        public static async Task<List<T>> EvaluateListCode<T>(this string code, IAutomationEngineInstance engine)
        {
            var value = await code.EvaluateCode(engine);
            if (value is IEnumerable list && !(value is string))
                return list.Cast<T>().ToList();
            return new List<T> { (T)value };
        }

        public static Task SetVariableValue(this object value, IAutomationEngineInstance engine, string variableName)
        {
            engine.Variables[variableName] = value;
            return Task.CompletedTask;
        }
    }

    public static class SessionVariableMethods<T>
    {
        public static T GetSessionVariable(IAutomationEngineInstance engine, SessionVariable variable) =>
            engine.SessionVariables.TryGetValue(variable, out var value) ? (T)value : default;

        /// <summary>Adds the value to the dictionary (a new one when null) and stores the dictionary.</summary>
        public static void SetDictSessionVariable(IAutomationEngineInstance engine, string key, T value, Dictionary<string, T> dictionary, SessionVariable variable)
        {
            dictionary = dictionary ?? new Dictionary<string, T>();
            dictionary[key] = value;
            engine.SessionVariables[variable] = dictionary;
        }
    }

    public static class CommonMethods
    {
        public static void InitializeDefaultWebProtocol() =>
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
    }
}

namespace RenlaTo.Core.Utilities.CommandUtilities
{
    public static class EncryptionHelper
    {
        /// <summary>
        /// "AES": AES-256 with the SHA-256 of the key, the random IV ahead of the ciphertext;
        /// "RSA": RSA with OAEP padding from the parameters. Returns Base64 text.
        /// </summary>
        public static string EncryptData(string algorithm, byte[] data, string key, RSAParameters? rsaParameters)
        {
            if (algorithm == "RSA")
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.ImportParameters(rsaParameters ?? throw new ArgumentException("RSA parameters are required for RSA encryption"));
                    return Convert.ToBase64String(rsa.Encrypt(data, true));
                }
            if (algorithm != "AES")
                throw new NotSupportedException($"Encryption algorithm '{algorithm}' is not supported");
            using (var aes = Aes.Create())
            using (var sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                using (var encryptor = aes.CreateEncryptor())
                    return Convert.ToBase64String(aes.IV.Concat(encryptor.TransformFinalBlock(data, 0, data.Length)).ToArray());
            }
        }
    }
}

namespace RenlaTo.Core.IO
{
    public static class Folders
    {
        /// <summary>The folder's path, under the system's temporary folder; created when asked.</summary>
        public static string GetFolder(FolderType folderType, bool create)
        {
            var path = Path.Combine(Path.GetTempPath(), "RenlaTo", folderType.ToString());
            if (create)
                Directory.CreateDirectory(path);
            return path;
        }
    }
}
