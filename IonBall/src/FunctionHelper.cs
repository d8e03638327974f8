/*
 * Uses reflection to return the member names of an enum type, in the order reflection lists its
 * fields. Names can optionally be split into words at each capital letter. Other code pairs the
 * name at index i with enum value i when building asset paths.
 */
namespace IonBall
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    public static class FunctionHelper
    {
        public static List<string> GetNames(Type enumType)
        {
            return GetNames(enumType, false);
        }

        public static List<string> GetNames(Type enumType, bool separateByCase)
        {
            // Throws InvalidOperationException for a type that isn't an enum.
            if (!enumType.IsEnum) { throw new System.InvalidOperationException("Not an enum type"); }

            List<string> strings = new List<string>();
            FieldInfo[] fields = enumType.GetFields();
            foreach (FieldInfo field in fields)
            {
                // GetFields also returns the enum's instance field that holds the underlying
                // integer. That field's type isn't an enum, so the check keeps only the members.
                if (field.FieldType.IsEnum)
                {
                    string name = field.Name;

                    if (separateByCase)
                    {
                        string original = name;
                        int inserted = 0;
                        // Starts at 1 so no leading space is added. inserted shifts the insert
                        // position past earlier spaces, so "ShopDigitsRed" becomes "Shop Digits
                        // Red".
                        for (int i = 1; i < original.Length; i++)
                        {
                            if (Char.IsUpper(original, i))
                            {
                                name = name.Insert(i + inserted, " ");
                                inserted++;
                            }
                        }
                    }
                    strings.Add(name);
                }
            }
            return strings;
        }
    }
}
