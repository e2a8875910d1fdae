/*
 * Builds message text as name=value pairs separated by single spaces, filling it from an object's
 * public fields by reflection. Every write appends to one StringWriter, and the needDelimiter flag
 * places the spaces. A symbol sets the flag, so the next symbol gets a leading space; an operator
 * clears it, so the value follows '=' directly. FormatValue encodes spaces in strings as '^', the
 * form MessageReader undoes, and ToString returns all text written so far.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

using Valvabex.Communication.Structures;

namespace Valvabex.Communication
{
    public class MessageWriter
    {
      private StringWriter writer = new StringWriter(CultureInfo.InvariantCulture);
      private bool needDelimiter;
      
      public MessageWriter()
      {
      }

      protected void WriteSymbol(string symbol)
      {
        if (needDelimiter)
          WriteWhiteSpace();

        writer.Write(symbol);
        needDelimiter = true;
      }

      protected void WriteOperator(string op)
      {
        writer.Write(op);
        needDelimiter = false;
      }

      protected void WriteWhiteSpace()
      {
        writer.Write(' ');
        needDelimiter = false;
      }

      internal void WriteName(string name)
      {
        this.WriteSymbol(name);
      }

      internal void WriteNames(IList names)
      {
        foreach (string name in names) 
          this.WriteName(name);
      }

      internal void WriteFields(object instance)
      {
        foreach (FieldInfo fi in instance.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
          this.WriteField(instance, fi);
      }

      
      /// <summary>
      /// Fields are written in the order of names, and a name with no matching public instance
      /// field is skipped without error.
      /// </summary>
      internal void WriteFields(object instance, IList names)
      {
        Type type = instance.GetType();

        foreach (string name in names)
        {
          FieldInfo fi = type.GetField(name, BindingFlags.Instance | BindingFlags.Public);
          if (fi != null)
            this.WriteField(instance, fi);
        }
      }

      /// <summary>
      /// Output the object as a string.
      /// </summary>
      /// <returns></returns>
      public override string ToString()
      {
        return writer.ToString();
      }

      protected void WriteField(object instance, FieldInfo field)
      {
        string name = field.Name;
        string text = FormatValue(field.GetValue(instance), field);
        int max_len = MaxLengthAttribute.GetMaxLength(field);

        // Text over the limit throws before any part of this field is written, but fields written
        // earlier stay in the output.
        if (text.Length > max_len)
          throw new ArgumentOutOfRangeException(
            string.Format("Field '{0}' out of its formatted range ({1} vs {2} maximum)", name, text.Length, max_len), 
            name);

        this.WriteName(name);
        this.WriteOperator("=");
        this.WriteSymbol(text);
      }

      protected string FormatValue(object data, FieldInfo field)
      {
        //If not value (null) just return that
        if (data == null)
          return string.Empty;

        switch (Type.GetTypeCode(data.GetType()))
        {
          case TypeCode.Single:
            // "R" gives round-trip text in the invariant culture, so the reader's
            // Convert.ChangeType restores the same Single.
            return ((Single)data).ToString("R", CultureInfo.InvariantCulture);

          case TypeCode.String:
            //There are instences where the string may be string.Empty but null is _not_ valid for filling a fixed-length
            //field.

            //NOTE: We want to ensure that no '^' symbol makes its way in
            if (((String)data).IndexOf('^') >= 0)
              throw new ArgumentException("Invalid '^' character in string.");

            StringBuilder sb = new StringBuilder((string)data);
            sb.Replace(' ', '^');
            return sb.ToString();

          //This type is purely non-simple (aka User), so just use its ToString()
          default:
            //Parsed Types
            break;
        }

        // Any other type is written with its own ToString().
        return data.ToString();
      }
    }
}
