/*
 * Runs the command named by the first argument. Each public method declared by a type of this
 * assembly and marked with CommandActionAttribute is a command, and each "--name" option sets its
 * parameter of that name to true. No argument, an unknown command or an unknown option prints the
 * usage instead.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Telmeria.Sysatia.Sync.Linux.CLI
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			// DeclaredOnly keeps inherited methods out, so each command is found once, on its
			// declaring type.
			var commands = typeof(Program).Assembly.GetTypes()
				.SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly))
				.Where(m => m.GetCustomAttribute<CommandActionAttribute>() != null)
				.ToList();
			// When two commands share a Name, only the first found runs.
			var method = args.Length == 0 ? null : commands.FirstOrDefault(m => m.GetCustomAttribute<CommandActionAttribute>().Name == args[0]);
			object[] values = method == null ? null : ParseParameters(method, args.Skip(1).ToArray());
			if (values == null) {
				PrintUsage(commands);
				// No argument shows the help and succeeds; an unknown command or option exits with
				// 1.
				return args.Length == 0 ? 0 : 1;
			}
			try {
				// An instance command runs on a new object of its type, made with its
				// parameterless constructor.
				method.Invoke(method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType), values);
			} catch (TargetInvocationException ex) {
				// Rethrows the command's own exception, with its stack trace, rather than the
				// reflection wrapper.
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
			}
			return 0;
		}

		/// <summary>
		/// Returns the arguments of the call, or null when an option is unknown.
		/// </summary>
		static object[] ParseParameters(MethodInfo method, string[] options)
		{
			var parameters = method.GetParameters();
			// Every parameter starts false: for (bool a, bool b), "--b" gives {false, true}.
			var values = parameters.Select(p => (object)false).ToArray();
			foreach (var option in options) {
				int index = Array.FindIndex(parameters, p => "--" + p.Name == option);
				if (index < 0) {
					Console.Error.WriteLine("Unknown option: {0}", option);
					return null;
				}
				values[index] = true;
			}
			return values;
		}

		static void PrintUsage(System.Collections.Generic.IEnumerable<MethodInfo> commands)
		{
			Console.WriteLine(Translations.CLI_HEADER, typeof(Program).Assembly.GetName().Version);
			Console.WriteLine();
			foreach (var method in commands) {
				var action = method.GetCustomAttribute<CommandActionAttribute>();
				Console.WriteLine("  {0,-20}{1}", action.Name, Translations.ResourceManager.GetString(action.Description));
				foreach (var p in method.GetParameters()) {
					var param = p.GetCustomAttribute<CommandParameterAttribute>();
					Console.WriteLine("    --{0,-16}{1}", p.Name, param == null ? string.Empty : Translations.ResourceManager.GetString(param.Description));
				}
			}
			Console.WriteLine();
			Console.WriteLine(Translations.CLI_FOOTER);
		}
	}
}
