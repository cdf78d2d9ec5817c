using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NationalInstruments.VisionCommon
{
    /// <summary>
    /// Contains methods for serializing ImageControl properties
    /// </summary>
    public static class Serialize
    {
        /// <summary>
        /// Serializes a custom palette array to a string.
        /// </summary>
        /// <param name="userDefPal">The user defined palette array to serialize.</param> 
        /// <returns></returns>
        public static string SerializeUserDefinedPalette(RGB[] userDefPal)
        {
            // A null palette and an empty palette both give "", and that string deserializes to an
            // empty array.
            if (userDefPal == null || userDefPal.Length == 0)
            {
                return "";
            }

            // The capacity of 7 characters per colour is only a starting size. A full entry such
            // as "255;255;255:" takes 12 characters.
            StringBuilder sb = new StringBuilder(userDefPal.Length * 7);

            for (int i = 0; i < userDefPal.Length; i++)
            {
                sb.Append(userDefPal[i].Red.ToString() + ";");
                sb.Append(userDefPal[i].Green.ToString() + ";");
                // Colours are separated by ':' and channels by ';'. For example, {1,2,3} followed
                // by {4,5,6} gives "1;2;3:4;5;6" once the final ':' is removed.
                sb.Append(userDefPal[i].Blue.ToString() + ":");
            }

            //delete the last ':'
            sb.Length = sb.Length - 1;

            return sb.ToString();
        }

        /// <summary>
        /// Deserializes a string to a user defined palette.
        /// </summary>
        /// <param name="serializedUserDefinedPalette">The serialized user defined palette.</param>
        public static RGB[] DeserializeUserDefinedPalette(string serializedUserDefinedPalette)
        {
            List<RGB> lutCollection = new List<RGB>();
            // RGB is a struct, so each Add stores a copy and reusing lutData does not change
            // earlier entries.
            RGB lutData = new RGB();

            string[] palettes = (serializedUserDefinedPalette ?? String.Empty).Split(new char[] { ':' });

            if (!String.IsNullOrEmpty(serializedUserDefinedPalette))
            {
                for (int i = 0; i < palettes.Length; i++)
                {
                    // Split always returns at least one element, so the length test never skips an
                    // entry. An entry with fewer than three channels throws
                    // IndexOutOfRangeException. A value that is not a number, or that is above
                    // 255, throws from byte.Parse.
                    string[] lutValues = palettes[i].Split(new char[] { ';' });
                    if (lutValues.Length != 0)
                    {
                        //we have everything we need to continue building a proper LUT
                        lutData.Red = byte.Parse(lutValues[0]);
                        lutData.Green = byte.Parse(lutValues[1]);
                        lutData.Blue = byte.Parse(lutValues[2]);

                        lutCollection.Add(lutData);
                    }
                }
            }

            return lutCollection.ToArray();
        }
    }
}
