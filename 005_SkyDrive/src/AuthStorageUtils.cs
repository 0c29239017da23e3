/*
 * Keeps a list of token strings in a per-user file, encrypted with ProtectedData under the current
 * user's scope, with the caller's key string as extra entropy. SaveTokens joins the strings with
 * CRLF and encrypts them. LoadTokens decrypts the file and splits it on the same separator, so
 * both calls must use the same storage name and key.
 */
using System;
using System.IO;
using System.Configuration;
using System.Text;
using System.Security.Cryptography;

namespace SkyDrive
{
  class AuthStorageUtils
  {
    const string EOL="\r\n";

    static string GetStoragePath(string fileName)
    {
      var config=ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
      // Goes two directory levels above the per-user config file, and creates that folder if
      // needed before the ".auth" file is placed in it.
      var storageDir=Path.GetDirectoryName(Path.GetDirectoryName(config.FilePath));
      if (!Directory.Exists(storageDir))
        Directory.CreateDirectory(storageDir);
      return Path.Combine(storageDir, fileName);
    }

    public static string[] LoadTokens(string storageName, string key)
    {
      Diagnostics2.Func(storageName);
      var path=GetStoragePath(storageName+".auth");
      // A missing file gives null rather than an exception, and Prepare treats that as not signed
      // in.
      var encryptedTokens=File.Exists(path) ? File.ReadAllBytes(path) : null;
      if (encryptedTokens==null)
        return null;
      var keyByte=Encoding.Unicode.GetBytes(key);
      // Throws if the key differs from the one used when saving, or if the file was written by
      // another user.
      var tokenData=ProtectedData.Unprotect(encryptedTokens, keyByte, DataProtectionScope.CurrentUser);
      var tokenString=Encoding.Unicode.GetString(tokenData);
      var tokens=tokenString.Split(new string[] { EOL }, StringSplitOptions.None);
      return tokens;
    }

    public static void SaveTokens(string storageName, string key, string[] tokens)
    {
      Diagnostics2.Func(storageName);
      var sb=new StringBuilder();
      for (int i=0; i<tokens.Length; i++)
      {
        sb.Append(tokens[i]);
        // No separator follows the last token, so loading gives back exactly tokens.Length
        // entries. A token that itself contains CRLF would come back as two.
        if (i!=tokens.Length-1)
          sb.Append(EOL);
      }
      var tokenString=sb.ToString();
      var keyByte=Encoding.Unicode.GetBytes(key);
      var encryptedTokens=ProtectedData.Protect(Encoding.Unicode.GetBytes(tokenString), keyByte, DataProtectionScope.CurrentUser);
      var path=GetStoragePath(storageName+".auth");
      File.WriteAllBytes(path, encryptedTokens);
    }

    public static void DeleteTokens(string storageName)
    {
      Diagnostics2.Func(storageName);
      var path=GetStoragePath(storageName+".auth");
      File.Delete(path);
    }
  }
}
