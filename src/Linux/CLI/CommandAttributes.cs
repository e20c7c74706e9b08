using System;

namespace Telmeria.Sysatia.Sync.Linux.CLI
{
	/// <summary>
	/// Marks a public method as a command of the program; the Description is a key of Translations.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class CommandActionAttribute : Attribute
	{
		public readonly string Name;

		public string Description { get; set; }

		public CommandActionAttribute(string name)
		{
			Name = name;
		}
	}

	public enum ParamKind
	{
		/// <summary>
		/// A flag: the boolean parameter is true when "--name" is given.
		/// </summary>
		NoValue
	}

	/// <summary>
	/// Describes a parameter of a command, given on the command line as "--" and its name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public class CommandParameterAttribute : Attribute
	{
		public string Description { get; set; }

		public ParamKind Kind { get; set; }
	}
}
