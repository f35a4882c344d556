using System;
using System.Collections.Generic;

using Sollemex.UtilsBase;

namespace Sollemex.Utils
{
    /// <summary>
    /// Keeps names and ids unique within a list.
    /// </summary>
    public static class Identify
    {
        /// <summary>
        /// The name itself when no item has it, else the name with the first free number added,
        /// for example "Bell 2".
        /// </summary>
        public static string NameGetUnique<T>(string name, List<T> list) where T : IIdentify
        {
            string candidate = name;
            int number = 2;

            while (list.Exists(item => item.Name == candidate))
            {
                candidate = name + " " + number.ToString();
                number++;
            }
            return candidate;
        }

        /// <summary>
        /// A standard id that no item of the list has.
        /// </summary>
        public static int Id2GetUnique<T>(List<T> list) where T : IIdentify
        {
            int id;
            do
            {
                id = SSUtils.GetStandardIdInt();
            } while (list.Exists(item => item.Id2 == id));
            return id;
        }
    }
}
