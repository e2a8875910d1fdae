/*
 * Parses command-line tokens at construction into two lists: switches are tokens starting with '-'
 * or '/', each with an optional following value, and values are the remaining tokens, split on '='
 * into name and value. Callers then register rules with SetRootCommands and AddSyntaxCheck and
 * call CheckSyntax, which tests only the switch list and stops at the first broken rule. The
 * indexer, IsSet, IsSetWithValue and GetDelimitedValues also read only switches, keyed by the full
 * token including its prefix, while Values exposes the other list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

/// <summary>
/// Command Line Argument Infrastructure
/// </summary>
namespace Valvabex.Generics
{
	/// <summary>
	/// Command Line Argument handling
	/// </summary>
	public class Args
	{
		private ParameterList m_Switches = new ParameterList();
		private ParameterList m_Values = new ParameterList();
		private List<ParameterSyntax> m_Syntax = new List<ParameterSyntax>();
		/// <summary>
		/// When non-empty, at least one of these names must appear among the switches.
		/// </summary>
		private List<string> m_RootCommands = new List<string>();

		/// <summary>
		/// Construct our arguments object
		/// </summary>
		/// <param name="args">We need to pass in the same args so we can parse them</param>
		public Args(string[] args)
		{
			for (int i = 0; i < args.Length; i++)
			{
				// The first character picks the kind, so a token such as '-a' or '/a' is a switch
				// and may consume the next token as its value by advancing i through ref.
				if (args[i][0] == '-' || args[i][0] == '/')
				{
					// This is a switch
					this.ParseSwitch(ref args, ref i);
				}
				else
				{
					// this is a value
					this.ParseValue(ref args, ref i);
				}
			}
		}

		/// <summary>
		/// Flag bits for a rule: a Required and a Missing bit for the switch and for its value. The
		/// named combinations below reuse these bit values, so HasFlag cannot tell apart names that
		/// share a value.
		/// </summary>
		[Flags]
		public enum Syntax : uint
		{
			None = 0,
			SwitchRequired = 1,
			SwitchMissing = 2,
			ValueRequired = 4,
			ValueMissing = 8,

			// Other names callers give the same checks
			Mandatory = SwitchRequired | ValueRequired,
			Present = SwitchRequired,
			Forbidden = SwitchMissing,
			Ambiguous = SwitchMissing,
			Optional = None,
			Conditional = None,
			Empty = None,
			Ignored = None,
			Unique = None,
			Requires = SwitchRequired,
			NotAllowed = SwitchMissing,
			ParametersRequired = SwitchRequired | ValueRequired,
			ParametersOptional = None,
			NoParameters = ValueMissing,
			ParametersNoValue = SwitchMissing
		};

		public void SetRootCommands(params string[] root_commands)
		{
			m_RootCommands.Clear();

			if (root_commands != null && root_commands.Length > 0)
				m_RootCommands.AddRange(root_commands);
		}

		/// <summary>
		/// One rule: a switch name with presence and value expectations, plus an optional dependent
		/// switch. A null DependencyName makes it a standalone rule, and a null bool? leaves that
		/// aspect unchecked.
		/// </summary>
		class ParameterSyntax
		{
			public string Name;
			public bool MustExist = true;
			public bool? ValueShouldExist = false;

			public string DependencyName;
			public bool? DependencyMustExist;
			public bool? DependencyValueShouldExist;

			public ParameterSyntax(
				string main_switch, bool must_exist, bool? value_should_exist,
				string dep_switch, bool? dep_must_exist, bool? dep_value_should_exist)
			{
				this.Name = main_switch;
				this.MustExist = must_exist;
				this.ValueShouldExist = value_should_exist;

				this.DependencyName = dep_switch;
				this.DependencyMustExist = dep_must_exist;
				this.DependencyValueShouldExist = dep_value_should_exist;
			}

			public ParameterSyntax(string main_switch, bool must_exist, bool value_must_exist)
			{
				this.Name = main_switch;
				this.MustExist = must_exist;
				this.ValueShouldExist = value_must_exist;
			}
		}

		/// <summary>
		/// Standalone rule: the switch must exist only when SwitchRequired is set without
		/// SwitchMissing, and it must carry a value only when ValueRequired is set without
		/// ValueMissing.
		/// </summary>
		public void AddSyntaxCheck(string main_switch, Syntax flags)
		{
			m_Syntax.Add(new ParameterSyntax(main_switch,
				flags.HasFlag(Syntax.SwitchRequired) && !flags.HasFlag(Syntax.SwitchMissing),
				flags.HasFlag(Syntax.ValueRequired) && !flags.HasFlag(Syntax.ValueMissing)));
		}

		/// <summary>
		/// Each nullable setting is true when only its Required bit is set, false when only its
		/// Missing bit is set, and null (unchecked) when both or neither are set. The main switch's
		/// MustExist is true unless SwitchMissing is set, so the rule normally fires when the main
		/// switch is present. Example: AddSyntaxCheck("-out", Syntax.ValueRequired, "-in",
		/// Syntax.SwitchRequired) makes '-out' given with a value require '-in' to be present.
		/// </summary>
		public void AddSyntaxCheck(string main_switch, Syntax main_flags, string dep_switch, Syntax dep_flags)
		{
			bool? 
				syntax_value_should_exist = null,
				syntax_dependency_must_exist = null,
				syntax_dependency_value_should_exist = null;

			{
				if (main_flags.HasFlag(Syntax.ValueRequired) && !main_flags.HasFlag(Syntax.ValueMissing))
					syntax_value_should_exist = true;
				else if (!main_flags.HasFlag(Syntax.ValueRequired) && main_flags.HasFlag(Syntax.ValueMissing))
					syntax_value_should_exist = false;

				if (dep_flags.HasFlag(Syntax.SwitchRequired) && !dep_flags.HasFlag(Syntax.SwitchMissing))
					syntax_dependency_must_exist = true;
				else if (!dep_flags.HasFlag(Syntax.SwitchRequired) && dep_flags.HasFlag(Syntax.SwitchMissing))
					syntax_dependency_must_exist = false;

				if (dep_flags.HasFlag(Syntax.ValueRequired) && !dep_flags.HasFlag(Syntax.ValueMissing))
					syntax_dependency_value_should_exist = true;
				else if (!dep_flags.HasFlag(Syntax.ValueRequired) && dep_flags.HasFlag(Syntax.ValueMissing))
					syntax_dependency_value_should_exist = false;
			}

			m_Syntax.Add(new ParameterSyntax(
				main_switch, main_flags.HasFlag(Syntax.SwitchMissing) == false, syntax_value_should_exist,
				dep_switch, syntax_dependency_must_exist, syntax_dependency_value_should_exist));
		}

		/// <summary>
		/// Returns true when no rule fails. If root commands are set and none was given, that error
		/// replaces all other checks; otherwise rules run in registration order and the first
		/// failure's message is kept. With print_to_console the message is written in red and the
		/// previous console color restored.
		/// </summary>
		public virtual bool CheckSyntax(bool print_to_console = false)
		{
			var switches = m_Switches.Keys.ToArray();

			// look for a switch specified in the root commands
			var root_command = switches.FirstOrDefault(s => m_RootCommands.Contains(s));

			string message_syntax_error = null;

			if (m_RootCommands.Count > 0 && root_command == null)
			{
				message_syntax_error = "You must supply at least one of the following commands: ";
				for (int i = 0; i < m_RootCommands.Count; i++)
				{
					if (i > 0)
						message_syntax_error += ", ";

					message_syntax_error += m_RootCommands[i];
				}
			}
			else
			{
				foreach (var item in m_Syntax)
				{
					bool found_in_dict = switches.Contains(item.Name);
					bool value_in_dict = IsSetWithValue(item.Name);

					if (item.DependencyName == null)
					{
						if (found_in_dict)
						{
							// For a standalone rule on a present switch, only a required value is
							// checked.
							if (item.ValueShouldExist != null && item.ValueShouldExist.Value == true)
							{
								// switch exists, check for value
								if (value_in_dict == false)
								{
									message_syntax_error = "The '" + item.Name + "' parameter must also supply a value.";
									break;
								}
							}
						}
						else
						{
							// there's no dependency, so this is a straight compare that the switch exists
							if (item.MustExist == true)
							{
								message_syntax_error = "The '" + item.Name + "' parameter must exist.";
								break;
							}
						}
					}
					else
					{
						// A dependency rule applies only when the main switch's presence matches
						// MustExist and, if a value expectation is set, its value's presence
						// matches too; otherwise the rule is skipped without error.
						if (found_in_dict == item.MustExist)
						{
							if (item.ValueShouldExist == null || item.ValueShouldExist == value_in_dict)
							{
								string fragment = "";

								if (found_in_dict == true)
								{
									if (item.ValueShouldExist != null)
										fragment = item.ValueShouldExist.Value ? "(with a value) " : "(without a value) ";
								}

								bool dependency_found = switches.Contains(item.DependencyName);
								bool dependency_value_found = IsSetWithValue(item.DependencyName);

								if (item.DependencyMustExist != null)
								{
									if (dependency_found != item.DependencyMustExist)
									{
										message_syntax_error =
											"The " + (found_in_dict ? "" : "absence of the ") + "'" + item.Name + "' parameter " + fragment + "requires that the '" + item.DependencyName + "' parameter " + (item.DependencyMustExist.Value ? "exists" : "does not exist") + ".";
										break;
									}
								}

								// The dependency's value is checked only when the dependency
								// itself is present.
								if (dependency_found == true)
								{
									if (item.DependencyValueShouldExist != null)
									{
										// did we find the dependency, but is the value exist flag mismatched?
										if (item.DependencyValueShouldExist != dependency_value_found)
										{
											message_syntax_error = "The " + (found_in_dict ? "" : "absence of the ") + "'" + item.Name + "' parameter " + fragment + "requires that the '" + item.DependencyName + "' parameter is " + (item.DependencyValueShouldExist.Value ? "" : "not") + " supplied with a value.";
											break;
										}
									}
								}
							}
						}
					}
				}
			}

			if (print_to_console && !String.IsNullOrWhiteSpace(message_syntax_error))
			{
				var clr = Console.ForegroundColor;
				Console.ForegroundColor = ConsoleColor.Red;
				Console.WriteLine("! " + message_syntax_error);
				Console.ForegroundColor = clr;
			}

			return message_syntax_error == null;
		}

		/// <summary>
		/// Store switch and value in the collection
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public virtual void StoreValue(string name, string value)
		{
			m_Values.AddOrReplace(new Parameter { Name = name, Value = value });
		}

		public virtual void StoreSwitch(string name, string value)
		{
			m_Switches.AddOrReplace(new Parameter { Name = name, Value = value });
		}

		/// <summary>
		/// A bare switch stores the bool true, which IsSetWithValue uses to tell it apart from a
		/// switch given a value.
		/// </summary>
		public virtual void StoreSwitch(string name)
		{
			m_Switches.AddOrReplace(new Parameter { Name = name, Value = true });
		}

		/// <summary>
		/// Determine if the argument is a switch and store it
		/// </summary>
		/// <param name="args"></param>
		/// <param name="index"></param>
		protected virtual void ParseSwitch(ref string[] args, ref int index)
		{
			// Look at the next parameter to see if it has a value
			// Ex.
			// hasvalue.exe -a value1      : -a has a value of value1
			// hasvalue.exe -b -c          : -b and -c are both independent switches and have no values
			if (args.Length > index + 1)
			{
				// if the next key is not a switch
				if (args[index + 1].Length == 0 || (args[index + 1][0] != '/' && args[index + 1][0] != '-'))
				{
					// The next token becomes this switch's value when it is empty or lacks a '-'
					// or '/' prefix, so '-a value1 -b' stores '-a' with 'value1' and '-b' bare.
					StoreSwitch(args[index], args[index + 1]);

					// increment the iterator
					index++;
					return;
				}
			}

			// we fell through to here, so we must store the switch w/o a value
			StoreSwitch(args[index]);
		}

		protected virtual void ParseValue(ref string[] args, ref int index)
		{
			// Splitting into at most two parts keeps later '=' characters in the value, so 'a=b=c'
			// gives name 'a' and value 'b=c'; without any '=' the whole token becomes both name
			// and value.
			string[] split = args[index].Split(new[] { '=' }, 2);

			if (split.Length == 2)
			{
				string name = split[0];

				string value = split[1];

				// A leading '*' replaces the value with the named file's bytes in this library's
				// Base64 form, and '>' with the file's text; 'cfg=>in.txt' stores the contents of
				// in.txt under 'cfg'. TrimStart removes every leading copy of the prefix
				// character.
				char prefix = value.Length > 0 ? value[0] : '\0';
				switch (prefix)
				{
					case '*':
						{
							value = value.TrimStart(value[0]);

							value = Base64.Encode(System.IO.File.ReadAllBytes(value));
						}
						break;

					case '>':
						{
							value = value.TrimStart(value[0]);
							value = System.IO.File.ReadAllText(value);
						}
						break;
				}

				StoreValue(name, value);
			}
			else
				StoreValue(args[index], args[index]);
		}

		public virtual IParameters Values
		{
			get
			{
   				 return m_Values;
			}
		}

		public virtual string this[string name]
		{
			get
			{
				// Names stored through StoreValue are not found here; an unknown switch yields
				// null.
				return m_Switches.ContainsKey(name)
					? m_Switches[name].AsString
					: null;
			}
		}

		public virtual IList<TType> GetDelimitedValues<TType>(string name, char[] delimiters = null)
		{
			// Returns null unless the switch carries a real value. Each piece goes through
			// Convert.ChangeType, which throws if a piece does not convert: for int, '1,2,3' gives
			// [1, 2, 3] while '1,2,x' throws.
			if (!IsSetWithValue(name))
				return null;

			if (delimiters == null)
				delimiters = new char[] { ',' };

			List<TType> values = new List<TType>();
			
			string[] strings = this[name].Trim().Split(delimiters);
			foreach (string s in strings)
				values.Add((TType)Convert.ChangeType(s, typeof(TType)));

			return values;
		}

		public virtual bool IsSet(string name)
		{
			return m_Switches.ContainsKey(name);
		}

		public virtual bool IsSetWithValue(string name)
		{
			IParameter value;
			// False for an absent switch, a blank value, or a bare switch whose stored value is
			// the bool true.
			if (m_Switches.TryGetValue(name, out value) == false)
				return false;

			if (string.IsNullOrWhiteSpace(value.AsString))
				return false;

			return value.Value.GetType() != typeof(bool);
		}

		public override string ToString()
		{
			return string.Format("Switches: [{0}], Values: [{1}]", m_Switches, m_Values);
		}
	}
}
