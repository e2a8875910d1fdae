/*
 * Parses message text made of whitespace-separated symbols, some joined as name=value pairs, back
 * into strings or into an object's public fields. One StringReader is the shared cursor:
 * ReadSymbol, ReadOperator and SkipWhiteSpace each consume from it, so reads must follow the order
 * of the text. ReadFields drives them in a loop of name, operator and value. ParseValue then
 * converts each value symbol to the field's type, turning '^' back into the spaces that
 * MessageWriter encodes.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace Valvabex.Communication
{
    public class MessageReader
    {
        /// <summary>
        /// Kept so that ToString returns the whole text wherever the cursor stands.
        /// </summary>
        private string readerData;
        private StringReader reader;

        public MessageReader(string data)
        {
            this.readerData = data;
            this.reader = new StringReader(data);
        }

        public bool DataAvailable
        {
            get
            {
                // Peek returns -1 once the text is used up.
                return this.reader.Peek() >= 0;
            }
        }

        public string ReadSymbol()
        {
            StringBuilder sb = new StringBuilder();
            while (IsSymbolChar(reader.Peek()))
                sb.Append((char)reader.Read());
            // Trailing whitespace is consumed here, but never after an operator, so a value must
            // follow '=' directly.
            SkipWhiteSpace();
            return sb.ToString();
        }

        public string ReadOperator()
        {
            StringBuilder sb = new StringBuilder();
            // Consecutive '=' characters are read together, so "==" comes back whole and
            // ReadFields rejects it.
            while (IsOperatorChar(reader.Peek()))
                sb.Append((char)reader.Read());
            return sb.ToString();
        }

        public void SkipWhiteSpace()
        {
            while (char.IsWhiteSpace((char)reader.Peek()))
                reader.Read();
        }

        public string ReadName()
        {
            return ReadSymbol();
        }

        public string[] ReadNames()
        {
            ArrayList names = new ArrayList();
            while (DataAvailable)
            {
                names.Add(ReadName());
                // A non-symbol character between names, such as '=', is dropped so the loop always
                // advances.
                if (DataAvailable && !IsSymbolChar(reader.Peek()))
                    reader.Read();
            }
            return (string[])names.ToArray(typeof(string));
        }

        public object ReadValue(System.Type type)
        {
            string text = ReadSymbol();
            return ParseValue(text, type);
        }

        public void ReadFields(object instance)
        {
            Type type = instance.GetType();
            
            while (DataAvailable) 
            {
                string name = ReadName();
                string op = ReadOperator();

                // A name with no '=' after it is taken as a bare symbol, and the loop moves on.
                if(false == string.IsNullOrWhiteSpace(op))
                {
                    if ("=" != op)
                        throw new FormatException(string.Format("Missing '=' operator, operator read '{0}' instead.", op));

                    // Only public instance fields are matched, by exact name.
                    FieldInfo fi = type.GetField(name, BindingFlags.Instance | BindingFlags.Public);
                    if (fi != null)
                    {
                        // A value that fails to convert is ignored, and the field keeps its
                        // earlier value. Example: "x=1 y=a^b" sets an int x to 1 and a string y to
                        // "a b".
                        try
                        {
                            object val = ReadValue(fi.FieldType);
                            fi.SetValue(instance, val);
                        }
                        catch
                        {
                            //Any parsing error at this level could result from malform messages (mix of result and processing event for example)
                        }
                    }
                    else
                    {
                        //Skip any and all
                        this.ReadSymbol();
                    }
                }
                else if (DataAvailable && !IsSymbolChar(reader.Peek()))
                {
                    // A stray control character is dropped.
                    reader.Read();
                }
            }
        }

        public override string ToString()
        {
            return readerData;
        }

        #region Value Parsing

        /// <summary>
        /// Parses a value input string for both quoted and unquoted value types.
        /// </summary>
        protected object ParseValue(string text, Type type)
        {
            TypeCode code = Type.GetTypeCode(type);

            // Strings only have '^' turned back into spaces. Other types go through
            // Convert.ChangeType with the invariant culture, so "1.5" parses the same on any
            // machine.
            if( TypeCode.String == code )
                return text.Replace('^', ' ');
            else
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Helpers

        protected bool IsSymbolChar(int c)
        {
            // The c > 0 test stops symbol reads at end of text, where Peek gives -1.
            return c > 0 && !IsOperatorChar(c) &&
              !char.IsControl((char)c) && !char.IsWhiteSpace((char)c);
        }

        protected bool IsOperatorChar(int c)
        {
            return c == (int)'=';
        }

        #endregion
    }
}
