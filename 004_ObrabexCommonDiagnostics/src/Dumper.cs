/*
 * Renders an object graph as an indented text tree by reflection, for diagnostic output. Every
 * public DumpObject overload fills in defaults (an empty name, level 0, public members only) and
 * passes to the five-argument overload. That overload creates the StringBuilder and the
 * visited-object table and hands both to the recursive dump. Each call of dump writes one node:
 * null, strings, primitives, enums and DateTime are written as leaves, while rank-1 arrays, other
 * enumerables and plain objects are written inside braces with their children one level deeper.
 * IsXML only helps dump decide whether a byte array is shown as text or as hex.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Reflection;
using System.Collections;

namespace Obrabex.Common.Diagnostics
{
    [Obsolete("Dumper class is obsolete. Please use Dump instead.")]
    public static class Dumper
    {
        public static string DumpObject<T>(T o, int nLevel)
        {
            return DumpObject<T>(string.Empty, o, nLevel);
        }

        public static string DumpObject<T>(T o)
        {
            return DumpObject<T>(string.Empty, o);
        }

        /// <summary>
        /// The static type T, not the runtime type of o, picks how the root is dumped. For example,
        /// DumpObject&lt;object&gt;(x) finds no instance members on object and prints only "[" plus
        /// x.ToString() plus "]".
        /// </summary>
        public static string DumpObject<T>(string name, T o, int nLevel)
        {
            return DumpObject(typeof(T), name, o, nLevel);
        }

        public static string DumpObject<T>(string name, T o)
        {
            return DumpObject(typeof(T), name, o, 0);
        }

        public static string DumpObject(Type type, object o)
        {
            return DumpObject(type, string.Empty, o, 0);
        }

        public static string DumpObject(Type type, string name, object o)
        {
            return DumpObject(type, name, o, 0);
        }

        public static string DumpObject(Type type, string name, object o, int nLevel)
        {
            return DumpObject(type, name, o, nLevel, false);
        }

        /// <summary>
        /// Any exception that escapes the walk discards the partial text and returns "threw " plus
        /// its message. The visited table exists only for this one call.
        /// </summary>
        public static string DumpObject(Type type, string name, object o, int nLevel, bool dumpPrivate)
        {
            try
            {
                StringBuilder sb = new StringBuilder(1000);
                Dictionary<object, bool> used = new Dictionary<object, bool>();
                dump(sb, name, type, o, used, nLevel, dumpPrivate);
                return sb.ToString();
            }
            catch (Exception e)
            {
                return "threw " + e.Message;
            }
        }

        ////
        static bool IsXML(byte[] b)
        {
            // Returns true for a "<?xml" start, with or without the UTF-8 byte order mark.
            // Otherwise it returns true only if the first byte is '<' and none of the first 200
            // bytes is above 127 or is a control byte other than tab, CR or LF. For example,
            // "<a>ok</a>" passes, but "<a>" followed by a UTF-8 accented letter fails on that
            // letter's lead byte.
            if (b == null)
                return false;

            // standard UTF8 XML header
            if (b.Length > 5 && b[0] == (byte)'<' && b[1] == (byte)'?' && b[2] == (byte)'x' && b[3] == (byte)'m' && b[4] == (byte)'l')
                return true;

            // standard BOM UTF8 XML header
            if (b.Length > 8 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF && b[3] == (byte)'<' && b[4] == (byte)'?' && b[5] == (byte)'x' && b[6] == (byte)'m' && b[7] == (byte)'l')
                return true;

            // A bare five-byte "<?xml" fails both header tests because of their strict length
            // checks, but it still passes the scan below.
            if (b.Length < 1)
                return false;

            if (b[0] != '<')
                return false;

            // assume file is XML and do some simple whitelist checking
            bool bIsXML = true;
            for (int i = 0; i < Math.Min(b.Length, 200); ++i)
            {
                byte c = b[i];
                if (c > 127 || ((c < 32) && (c != 9) && (c != 0xD) && (c != 0xA)))
                {
                    bIsXML = false;
                    break;
                }
            }

            return bIsXML;
        }

        ////
        private static void dump(StringBuilder s, string name, Type t, object o, Dictionary<object, bool> used, int nLevel, bool dumpprivate)
        {
            string tname = t.Name; // gets the actual name of the value type before we change the type
            // A declared Nullable<T> is unwrapped to its underlying value and type, and the label
            // becomes, for example, "Int32?", so the later branches never see Nullable itself.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(System.Nullable<>))
            {
                if (o == null || o.Equals(null))
                {
                    o = null;
                }
                else
                {
                    o = t.GetProperty("Value").GetValue(o, null);
                }
                Type[] tvargs = t.GetGenericArguments();
                tname = tvargs[0].Name + "?";
                t = tvargs[0];
            }

            // The label "[TypeName] name = " is written only when a name is given, so an unnamed
            // root shows just its value.
            s.Append(new string(' ', nLevel * 2));
            if (!string.IsNullOrEmpty(name))
            {
                s.AppendFormat("[{0}] {1} = ", tname, name);
            }

            if (o == null)
            {
                s.Append("<null>");
                return;
            }

            // Strings are handled before reflection so that their members are not expanded, and CR
            // and LF are escaped to keep the value on one line.
            if (t == typeof(string))
            {
                s.AppendFormat("\"{0}\"", o.ToString().Replace("\r", "\\r").Replace("\n", "\\n"));
                return;
            }

            var flags = BindingFlags.Instance | BindingFlags.FlattenHierarchy;
            if (!dumpprivate)
            {
                flags |= BindingFlags.Public;
            }
            else
            {
                flags |= BindingFlags.Public | BindingFlags.NonPublic;
            }

            var properties = t.GetProperties(flags | BindingFlags.GetProperty);
            var fields = t.GetFields(flags);

            // Types with no reflected members, DateTime, primitives and enums are printed in one
            // piece. For example, an int of 255 gives " 255 (0xff)", and an enum gives its name in
            // brackets.
            if ((properties.Length == 0 && fields.Length == 0) || (t == typeof(DateTime)
                || t.IsPrimitive || t.IsEnum)) // for primitives we want to enter the if statement so that we dump the values.
            {
                if (t == typeof(int) || t == typeof(byte) || t == typeof(uint) || t == typeof(long) || t == typeof(ulong))
                {
                    s.AppendFormat(" {0} (0x{1:x})", o, o);
                    return;
                }
                if (t == typeof(DateTime) || t == typeof(DateTime?))
                {
                    s.AppendFormat("[{0:o}]", o);
                    return;
                }
                s.AppendFormat("[{0}]", o);
                return;
            }

            // Only reference types are tracked, and entries are never removed. As a result, any
            // object met a second time anywhere in the walk, not only as an ancestor, prints
            // "<circular reference>". The table compares entries with the object's own Equals and
            // GetHashCode.
            if (t.IsClass)
            {
                if (used.ContainsKey(o))
                {
                    s.Append("<circular reference>");
                    return;
                }

                used[o] = true;
                s.Append(o.GetType().Name + " ");
            }

            // we need to cast to an array explicitly because we wish for the most derived type 
            // whilst iterating, but still wish to know the element type at runtime (e.g. if this 
            // is an array of nullables).
            if (t.IsArray && (o as Array).Rank == 1)
            {
                var array = t.IsArray ? (Array)o : t.GetMethod("ToArray").Invoke(o, new object[] { }) as Array;

                Type elementType = t.GetElementType();
                if (elementType == typeof(byte))
                {
                    byte[] b = (byte[])(object)array;
                    if (IsXML(b))
                    {
                        s.AppendFormat(" XML {0} bytes {{\n", array.Length);
                        s.Append(new string(' ', 2 * (nLevel + 1)));
                        // we know it's UTF-8 so chop off the [...] on the outside and condense it to a single line
                        string str = Encoding.UTF8.GetString(b);
                        // Tabs, CR and LF are dropped but still counted, so at most 401 characters
                        // are examined before "...skipped..." is written.
                        int nChars = 0;
                        foreach (char c in str)
                        {
                            if (nChars++ > 400)
                            {
                                s.Append("...skipped...");
                                break;
                            }

                            if (c != '\t' && c != '\n' && c != '\r')
                                s.Append(c);
                        }
                        s.Append("\n");
                        s.Append(new string(' ', nLevel * 2));
                        s.Append("}");
                        return;
                    }
                    // The check runs after each byte is written, so at most 202 bytes (indices 0
                    // to 201) are shown. For example, the bytes {1, 2, 255} print as " 3 bytes [
                    // 01 02 ff ]".
                    s.AppendFormat(" {0} bytes [ ", array.Length);
                    for (int i = 0; i < b.Length; i++)
                    {
                        if (i != 0)
                            s.Append(' ');
                        s.Append(b[i].ToString("x2"));
                        if (i > 200)
                        {
                            s.Append("...skipped...");
                            break;
                        }
                    }
                    s.Append(" ]");
                    return;
                }
                else
                {
                    // The check runs after each element is written, so at most 32 elements
                    // (indices 0 to 31) are listed. Each element is dumped under the label "[i]".
                    s.AppendFormat(" array of {0} elements {{\n", array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        dump(s, "[" + i + "]", elementType, array.GetValue(i), used, nLevel + 1, dumpprivate);
                        s.Append("\n");
                        if (i > 30)
                        {
                            s.AppendLine("...skipped...");
                            break;
                        }
                    }
                }
            }
            else if (o is IEnumerable)
            {
                // jump through hoops to call the enumerator because we don't know the concrete type
                s.AppendFormat("{{\n");

                // Lists, dictionaries, multi-dimensional arrays and other enumerables arrive here.
                // Only their items are shown, not their own properties. An item's label type is
                // its runtime type, or object when the item is null, and the post-increment check
                // again limits the output to 32 items.
                int i = 0;
                Type elementType = null;
                foreach (object elem in (o as IEnumerable))
                {
                    if (elem == null)
                    {
                        elementType = typeof(object);
                    }
                    else
                    {
                        elementType = elem.GetType();
                    }
                    dump(s, "[" + i + "]", elementType, elem, used, nLevel + 1, dumpprivate);
                    s.Append("\n");
                    if (i++ > 30)
                    {
                        s.AppendLine("...skipped...");
                        break;
                    }
                }
            }
            else
            {
                s.Append("{\n");
                foreach (PropertyInfo p in properties)
                {
                    // A read that throws, such as an indexer read without arguments, leaves the
                    // placeholder "???". That placeholder is then dumped under the member's
                    // declared type.
                    object value = "???";
                    try
                    {
                        value = p.GetValue(o, null);
                    }
                    catch (Exception)
                    {
                    }
                    dump(s, p.Name, p.PropertyType, value, used, nLevel + 1, dumpprivate);
                    s.Append("\n");
                }
                foreach (FieldInfo f in fields)
                {
                    object value = "???";
                    try
                    {
                        value = f.GetValue(o);
                    }
                    catch (Exception)
                    {
                    }
                    dump(s, f.Name, f.FieldType, value, used, nLevel + 1, dumpprivate);
                    s.Append("\n");
                }
            }
            // Every branch that opened a brace is closed here, indented to this node's own level.
            s.Append(new string(' ', nLevel * 2));
            s.Append("}");
        }
    }
}
