/*
 * Parses a string into enum T with Enum.Parse and returns defaultValue whenever parsing throws,
 * such as for null or an unknown name.
 */
namespace System

{

    public static class TypeExtensions
    {
        public static T ToEnum<T>(this string enumName, T defaultValue = default)

        {

            try

            {

                return (T)Enum.Parse(typeof(T), enumName);

            }

            catch (Exception)

            {

                return defaultValue;

            }

        }
    }

}
