/*
 * Derives a package id as a lowercase 32-character hex MD5 of the category GUID bytes, followed by
 * the ASCII bytes of the lowercased platform, arch and coerced version.
 * `PackageRefExtension.GetPackageId` feeds it the fields of a package reference.
 */
using PelreLin.EvlaRia.Package.Model;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace PelreLin.EvlaRia.Package.Model
{
    public static class PackageIdGenerator
    {
        public static string Generate(Guid categoryId, string platform, string arch, Version version)
        {
            version = version.Coerce();
            List<byte> keyBytes = new List<byte>();

            // category id
            keyBytes.AddRange(categoryId.ToByteArray());

            // platform, lower ignore case
            keyBytes.AddRange(Encoding.ASCII.GetBytes(platform?.ToLowerInvariant()));

            // arch, lower ignore case
            keyBytes.AddRange(Encoding.ASCII.GetBytes(arch?.ToLowerInvariant()));

            // version, lower ignore case
            keyBytes.AddRange(Encoding.ASCII.GetBytes(version?.ToString().ToLowerInvariant()));

            // To string
            StringBuilder sb = new StringBuilder();

            // MD5
            using (MD5 md5 = MD5.Create())
            {
                byte[] result = md5.ComputeHash(keyBytes.ToArray());
                foreach (byte b in result)
                {
                    // "X2" writes each of the 16 hash bytes as two uppercase hex digits. These are
                    // lowercased on return.
                    sb.Append(b.ToString("X2"));
                }
            }

            return sb.ToString().ToLowerInvariant();
        }
    }
}
