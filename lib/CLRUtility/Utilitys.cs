/*
 * Returns a new random GUID as text in the default hyphenated form.
 */
using System;

namespace CLRUtility
{
    public class Utilitys
    {
        public static string GenerateGUID()
        {
            return Guid.NewGuid().ToString();
        }
    }
}
